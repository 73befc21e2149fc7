namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the way the virtual terminal performs line wrapping.
	/// </summary>
	public enum AutoWrapMode
	{
		/// <summary>
		/// Line wrapping is disabled. Characters placed at the end of line are simply overwritten.
		/// </summary>
		Off = 0,
		/// <summary>
		/// Line wrapping is enabled. When a character is placed at the end of line, the cursor is moved
		/// to the beginning of the next line and terminal then performs linefeed.
		/// </summary>
		On = 1,
		/// <summary>
		/// Line-wrapping is enabled. When a character is placed at the end of a line, the cursor gets
		/// moved to the beginning of that line and terminal then performs linefeed.
		/// </summary>
		Dos = 2
	}
}

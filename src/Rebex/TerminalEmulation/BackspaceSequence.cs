namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the character sent when the Backspace key is pressed.
	/// </summary>
	public enum BackspaceSequence
	{
		/// <summary>
		/// Backspace character sequence. ASCII 8.
		/// </summary>
		Backspace,
		/// <summary>
		/// Delete character sequence. ASCII 127.
		/// </summary>
		Del
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines text selection mode.
	/// </summary>
	public enum TextSelectionMode
	{
    /// <summary>
    /// Text is selected in a normal way (as in other window text editors, e.g. Notepad), i.e. in
    /// lines.
    /// </summary>
		Standard,
    /// <summary>
    /// Text is selected in blocks.
    /// </summary>
		Block
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Identifies type of the remote terminal.
	/// </summary>
	public enum TerminalType
	{
    /// <summary>
    /// ANSI standard terminal.
    /// </summary>
		Ansi,
    /// <summary>
    /// WYSE 60 terminal.
    /// </summary>
		Wyse60
	}
}

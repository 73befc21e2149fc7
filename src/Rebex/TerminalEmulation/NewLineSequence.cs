namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the character sequence sent when Enter key is pressed.
	/// </summary>
	public enum NewLineSequence
	{
		/// <summary>
		/// Carriage return. ASCII 13.
		/// </summary>
		CR,
		/// <summary>
		/// Carriage return and line feed. ASCII 13 followed by ASCII 10.
		/// </summary>
		CRLF
	}
}

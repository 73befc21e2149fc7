namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the break sequence.
	/// </summary>
	public enum BreakSequence
	{
		/// <summary>
		/// No sequence is sent on break signal.
		/// </summary>
		Default,
		/// <summary>
		/// Sends telnet &lt;IAC, BREAK&gt; sequence on break signal.
		/// </summary>
		TelnetBreakCommand,
		/// <summary>
		/// Sends telnet break code (ASCII 243) on break signal.
		/// </summary>
		TelnetBreakCode,
		/// <summary>
		/// Sends secure shell "Break" command on break signal.
		/// </summary>
		SshBreakCommand,
		/// <summary>
		/// Sends Ctrl+C character (ASCII 3) on break signal.
		/// </summary>
		ControlC,
		/// <summary>
		/// Sends Ctrl+X character (ASCII 24) on break signal.
		/// </summary>
		ControlX,
		/// <summary>
		/// Sends Ctrl+Z character (ASCII 26) on break signal.
		/// </summary>
		ControlZ
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines login mode.
	/// </summary>
	public enum ShellMode
	{
		/// <summary>
		/// Login is performed using prompt.
		/// </summary>
		Prompt,
		/// <summary>
		/// Remote host provides well-known shell.
		/// </summary>
		WellKnownShell
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Represents ShellChannel factory.
	/// </summary>
	public interface IShellChannelFactory
	{
		/// <summary>
		/// Creates shell channel (telnet or ssh).
		/// </summary>
		/// <param name="options">The terminal options.</param>
		/// <param name="columns">The number of columns of remote terminal window.</param>
		/// <param name="rows">The number of rows of remote terminal window.</param>
		/// <returns>A <see cref="ShellChannel" /> instance.</returns>
		ShellChannel CreateShellChannel(TerminalOptions options, int columns, int rows);
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// State of the shell channel.
	/// </summary>
	public enum ShellChannelState
	{
		/// <summary>
		/// Connection has not been established, or connection has been closed.
		/// </summary>
		NotConnected,
		/// <summary>
		/// Connection has been established or data are yet to be send/received.
		/// </summary>
		Connected
	}
}

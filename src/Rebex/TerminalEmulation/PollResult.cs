namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Some possible results returned by Poll methods.
	/// </summary>
	public enum PollResult
	{
		/// <summary>
		/// No data can be read.
		/// </summary>
		NoData,
		/// <summary>
		/// Data can be read, connection remains open.
		/// </summary>
		DataAvailable,
		/// <summary>
		/// No data are available and the connection is closed. The <see cref="ShellChannel">channel</see> is assumed to be disconnected.
		/// </summary>
		Closed
	}
}

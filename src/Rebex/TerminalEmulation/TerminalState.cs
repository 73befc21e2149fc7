namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Terminal state after the processing.
	/// </summary>
	public enum TerminalState
	{
    /// <summary>
    /// Indicates data arrived.
    /// </summary>
		DataReceived,
    /// <summary>
    /// Indicates no data are arriving.
    /// </summary>
		NoDataAvailable,
    /// <summary>
    /// Indicates the remote endpoint closed the connection.
    /// </summary>
		Disconnected
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Specifies the processing mode under which the <see cref="VirtualTerminal" />
	/// works.
	/// </summary>
	public enum TerminaProcessingMode
	{
		/// <summary>
		/// VirtualTerminal's <see cref="VirtualTerminal.Process()" /> method
		/// must be called periodically to retrieve incoming data.
		/// </summary>
		None,
		/// <summary>
		/// Incoming data are processed in a background thread in a fully asynchronous manner.
		/// </summary>
		Automatic
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Represents the method that will handle the <see cref="VirtualTerminal.DataReceived" />
	/// event of a <see cref="VirtualTerminal" />.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="DataReceivedEventArgs" /> instance containing the event data.</param>
	public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
}

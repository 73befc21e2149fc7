namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Represents the method that will handle the <see cref="VirtualTerminal.RemoteResize"/>
	/// event of a <see cref="VirtualTerminal"/>.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="RemoteResizeEventArgs" /> instance containing the event data.</param>
	public delegate void RemoteResizeEventHandler(object sender, RemoteResizeEventArgs e);
}

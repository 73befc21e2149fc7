namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Represents the method that will handle the <see cref="ITerminal.Error" />
	/// event of a <see cref="ITerminal" />.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="ErrorEventArgs" /> instance containing the event data.</param>
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}

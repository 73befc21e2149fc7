/*
 * The example: a window with a terminal bound to a local shell; it closes when the shell exits.
 */
using System;
using System.Windows.Forms;
using Rebex.TerminalEmulation;
using Stubs;

namespace Example
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Form form = new Form();
			form.Text = "Terminal";
			TerminalControl terminal = new TerminalControl();
			terminal.Dock = DockStyle.Fill;
			form.Controls.Add(terminal);
			form.ClientSize = terminal.GetControlSize(80, 25);
			terminal.Disconnected += delegate { form.Close(); };
			terminal.Bind(new LocalShellChannelFactory());
			Application.Run(form);
		}
	}
}

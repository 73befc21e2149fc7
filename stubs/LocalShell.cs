/*
 * Stands in for the classes of the full library that create a Shell for their connection: a
 * Shell over a given channel that, in ShellMode.WellKnownShell, detects the shell on the way in.
 */
using Rebex.TerminalEmulation;

namespace Stubs
{
	/// <summary>
	/// A shell over a channel.
	/// </summary>
	public class LocalShell : Shell
	{
		/// <summary>
		/// Takes the channel; in <see cref="ShellMode.WellKnownShell"/> mode detects the shell.
		/// </summary>
		public LocalShell(ShellChannel channel, ShellMode mode) : base(channel)
		{
			if (mode == ShellMode.WellKnownShell)
				DetectKnownShell();
		}
	}
}

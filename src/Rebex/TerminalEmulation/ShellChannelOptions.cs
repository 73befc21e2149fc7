using System;

namespace Rebex.TerminalEmulation
{

	/// <summary>
	/// Specifies additional options when connecting to the server.
	/// </summary>
	[Flags]
	public enum ShellChannelOptions
	{
		/// <summary>
		/// Requests a shell for the communication.
		/// </summary>
		Shell = 1,
		/// <summary>
		/// Requests a terminal for the communication.
		/// </summary>
		Terminal = 2,
		/// <summary>
		/// Closes the connection right after the execution.
		/// </summary>
		RemoteExecute = 4,
		/// <summary>
		/// Waits for the server to give a prompt.
		/// </summary>
		AwaitingPrompt = 8
	}
}

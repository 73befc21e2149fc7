using System;
using System.Drawing;
using System.IO;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Common members of the <see cref="VirtualTerminal" /> and the <see cref="TerminalControl" />.
	/// </summary>
	public interface ITerminal
	{
		/// <summary>Occurs when the remote side asks for a new screen size.</summary>
		event RemoteResizeEventHandler RemoteResize;

		/// <summary>Occurs when data is received.</summary>
		event DataReceivedEventHandler DataReceived;

		/// <summary>Gets a value indicating whether the terminal is disposed.</summary>
		bool IsDisposed { get; }

		/// <summary>Gets the size of a single character cell.</summary>
		Size CellSize { get; }

		/// <summary>Gets the terminal screen.</summary>
		TerminalScreen Screen { get; }

		/// <summary>Gets or sets the terminal font.</summary>
		TerminalFont TerminalFont { get; set; }

		/// <summary>Gets or sets the terminal palette.</summary>
		TerminalPalette Palette { get; set; }

		/// <summary>Gets or sets the terminal options.</summary>
		TerminalOptions Options { get; set; }

		/// <summary>Gets or sets the session recorder.</summary>
		TextWriter Recorder { get; set; }

		/// <summary>Sets the screen size.</summary>
		void SetScreenSize(int columns, int rows);

		/// <summary>Binds the terminal to a shell channel.</summary>
		void Bind(IShellChannelFactory factory);

		/// <summary>Unbinds the terminal from its shell channel.</summary>
		void Unbind();

		/// <summary>Waits for the given response.</summary>
		bool Expect(string response, int maximumWaitTime);

		/// <summary>Processes received data.</summary>
		TerminalState Process(int maximumWaitTime);

		/// <summary>Processes received data.</summary>
		TerminalState Process(TimeSpan maximumWaitTime);

		/// <summary>Processes received data.</summary>
		TerminalState Process();

		/// <summary>Sends a key.</summary>
		void SendToServer(ConsoleKeyInfo key);

		/// <summary>Sends a function key with modifiers.</summary>
		void SendToServer(FunctionKey key, ConsoleModifiers modifiers);

		/// <summary>Sends a function key.</summary>
		void SendToServer(FunctionKey key);

		/// <summary>Sends text.</summary>
		void SendToServer(string text);

		/// <summary>Sends bytes as they are.</summary>
		void SendToServer(byte[] data, int offset, int count);

		/// <summary>Sends a break signal.</summary>
		void SendBreak(int breakLength);

		/// <summary>Saves the screen.</summary>
		void Save(Stream output, TerminalCaptureFormat format, TerminalCaptureOptions options);

		/// <summary>Saves the screen to a file.</summary>
		void Save(string path, TerminalCaptureFormat format, TerminalCaptureOptions options);

		/// <summary>Saves the screen.</summary>
		void Save(Stream output, TerminalCaptureFormat format);

		/// <summary>Saves the screen to a file.</summary>
		void Save(string path, TerminalCaptureFormat format);
	}
}

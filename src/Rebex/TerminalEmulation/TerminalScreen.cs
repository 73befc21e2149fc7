using System.Text;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// The screen of a terminal: its text, and a way to write to it as if the text was received.
	/// </summary>
	public sealed class TerminalScreen
	{
		private readonly cYRlxwZ.TerminalConsole _console;
		private readonly cYRlxwZ.TerminalProcessor _processor;

		internal TerminalScreen(cYRlxwZ.TerminalConsole console, cYRlxwZ.TerminalProcessor processor)
		{
			_console = console;
			_processor = processor;
		}

		/// <summary>
		/// Writes text to the terminal screen. Escape sequences in the text are decoded as if they
		/// were received from the remote side.
		/// </summary>
		/// <param name="text">The text to write.</param>
		public void WriteToTerminal(string text)
		{
			_processor.Decode(new StringBuilder(text));
		}

		/// <summary>
		/// Writes text followed by a new line to the terminal screen.
		/// </summary>
		/// <param name="text">The text to write.</param>
		public void WriteLine(string text)
		{
			WriteToTerminal(text + "\r\n");
		}

		/// <summary>
		/// Returns the text of the visible screen, one line per row.
		/// </summary>
		public override string ToString()
		{
			return _console.ToString();
		}
	}
}

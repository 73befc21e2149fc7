using System.Text;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	/// <summary>
	/// Interface for parsing escape sequences and exposing the resulting keyboard and mouse state.
	/// </summary>
	internal interface ITerminalDecoder
	{
    /// <summary>
    /// Gets or sets the virtual terminal options.
    /// </summary>
    /// <value>The virtual terminal options.</value>
    TerminalOptions Options { get; set; }


		/// <summary>
		/// Gets the mouse tracking mode.
		/// </summary>
		MouseMode MouseMode { get; }

		/// <summary>
		/// Gets a value indicating whether the decoder is inside an unfinished escape sequence.
		/// </summary>
		/// <value><c>true</c> if an escape sequence has begun and not ended; otherwise, <c>false</c>.</value>
		bool InEscapeSequence { get; }

		/// <summary>
		/// Gets the sequences that bring a replaying terminal to the current screen size.
		/// </summary>
		/// <value>The columns and rows sequences, as recorded on a resize.</value>
		string SizeSequences { get; }

    /// <summary>
    /// Parses escape sequence from string buffer.
    /// </summary>
    /// <param name="message">The buffer where escape sequence is stored. This buffer is cleared before use.</param>
    void Decode(StringBuilder message);
	}
}

using System;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	/// <summary>
	/// Interface for converting keys and text into escape sequences.
	/// </summary>
	internal interface IInputConverter
	{
    /// <summary>
    /// Gets or sets the virtual terminal options.
    /// </summary>
    /// <value>The virtual terminal options.</value>
    TerminalOptions Options { get; set; }

		/// <summary>
		/// Converts given key to escape sequence.
		/// </summary>
		/// <param name="key">The key.</param>
    /// <returns>Converted string.</returns>
    string InsertKey(ConsoleKeyInfo key);


    /// <summary>
    /// Converts some control characters into escape sequences according to settings.
    /// </summary>
    /// <param name="text">The text to convert.</param>
    /// <returns>The converted string.</returns>
    string InsertText(string text);
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Provides a list of color names defined in the color scheme.
	/// </summary>
	public enum SchemeColorName
	{
		/// <summary>
		/// Color of remote terminal background is extracted from the scheme.
		/// </summary>
		Background,
		/// <summary>
		/// Color of remote terminal foreground is extracted from the scheme.
		/// </summary>
		Foreground,
		/// <summary>
		/// Color of symbols with enhanced brightness is extracted from the scheme.
		/// </summary>
		Bold,
		/// <summary>
		/// Color of symbols with reduced brightness is extracted from the scheme.
		/// </summary>
		Faint,
		/// <summary>
		/// Color of italic text is extracted from the scheme.
		/// </summary>
		Italic,
		/// <summary>
		/// Color of single underlined text is extracted from the scheme.
		/// </summary>
		SingleUnderline,
		/// <summary>
		/// Color of double underlined text is extracted from the scheme.
		/// </summary>
		DoubleUnderline
	}
}

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the virtual terminal color scheme.
	/// </summary>
	public enum ColorScheme
	{
		/// <summary>
		/// White foreground, navy background, cyan bold foreground, yellow faint foreground.
		/// </summary>
		Color,
		/// <summary>
		/// White foreground, black background, black bold foreground on white background,
		/// gray faint foreground on white background.
		/// </summary>
		Monochrome,
		/// <summary>
		/// Custom colors are used.
		/// </summary>
		Custom
	}
}

using System.Drawing;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// The colors of a terminal: the 16 ANSI colors and the colors of a <see cref="ColorScheme" />.
	/// </summary>
	public class TerminalPalette
	{
		private static readonly Color[] AnsiColors = new Color[]
		{
			Color.FromArgb(0, 0, 0), Color.FromArgb(170, 0, 0), Color.FromArgb(0, 170, 0), Color.FromArgb(170, 85, 0),
			Color.FromArgb(0, 0, 170), Color.FromArgb(170, 0, 170), Color.FromArgb(0, 170, 170), Color.FromArgb(170, 170, 170),
			Color.FromArgb(85, 85, 85), Color.FromArgb(255, 85, 85), Color.FromArgb(85, 255, 85), Color.FromArgb(255, 255, 85),
			Color.FromArgb(85, 85, 255), Color.FromArgb(255, 85, 255), Color.FromArgb(85, 255, 255), Color.FromArgb(255, 255, 255)
		};

		private readonly Color[] _colors = (Color[])AnsiColors.Clone();
		private readonly Color[] _schemeColors = new Color[7];
		private ColorScheme _scheme;

		/// <summary>
		/// Initializes a new palette with the <c>ColorScheme.Color</c> scheme.
		/// </summary>
		public TerminalPalette()
		{
			ColorScheme = ColorScheme.Color;
		}

		/// <summary>
		/// Gets or sets the color scheme. Setting <c>ColorScheme.Color</c> or
		/// <c>ColorScheme.Monochrome</c> loads the scheme colors;
		/// <c>ColorScheme.Custom</c> keeps the current ones.
		/// </summary>
		public ColorScheme ColorScheme
		{
			get { return _scheme; }
			set
			{
				switch (value)
				{
					case ColorScheme.Color:
						SetScheme(Color.White, Color.Navy, Color.Cyan, Color.Yellow);
						break;
					case ColorScheme.Monochrome:
						SetScheme(Color.White, Color.Black, Color.Black, Color.Gray);
						break;
				}
				_scheme = value;
			}
		}

		private void SetScheme(Color foreground, Color background, Color bold, Color faint)
		{
			_schemeColors[(int)SchemeColorName.Background] = background;
			_schemeColors[(int)SchemeColorName.Foreground] = foreground;
			_schemeColors[(int)SchemeColorName.Bold] = bold;
			_schemeColors[(int)SchemeColorName.Faint] = faint;
			_schemeColors[(int)SchemeColorName.Italic] = foreground;
			_schemeColors[(int)SchemeColorName.SingleUnderline] = foreground;
			_schemeColors[(int)SchemeColorName.DoubleUnderline] = foreground;
		}

		/// <summary>
		/// Gets or sets one of the 16 ANSI colors (0 to 7 normal, 8 to 15 bright).
		/// </summary>
		/// <param name="index">The color index, 0 to 15.</param>
		public Color this[int index]
		{
			get { return _colors[index]; }
			set { _colors[index] = value; }
		}

		/// <summary>
		/// Gets or sets a color of the color scheme. Setting one makes the scheme
		/// <c>ColorScheme.Custom</c>.
		/// </summary>
		/// <param name="name">The scheme color name.</param>
		public Color this[SchemeColorName name]
		{
			get { return _schemeColors[(int)name]; }
			set
			{
				_schemeColors[(int)name] = value;
				_scheme = ColorScheme.Custom;
			}
		}
	}
}

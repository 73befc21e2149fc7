using System;
using System.Drawing;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// A monospaced font of a terminal and the size of its character cell.
	/// </summary>
	public sealed class TerminalFont
	{
		private static TerminalFont _default;

		private readonly Font _font;
		private readonly int _width;
		private readonly int _height;

		/// <summary>
		/// Initializes a new instance of the <see cref="TerminalFont" /> class.
		/// </summary>
		/// <param name="font">A monospaced font.</param>
		public TerminalFont(Font font)
		{
			_font = font;
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				SizeF size = g.MeasureString("MMMMMMMMMM", font, PointF.Empty, StringFormat.GenericTypographic);
				_width = Math.Max(1, (int)Math.Round(size.Width / 10));
			}
			_height = Math.Max(1, font.Height);
		}

		/// <summary>
		/// Gets the width of a character cell in pixels.
		/// </summary>
		public int Width
		{
			get { return _width; }
		}

		/// <summary>
		/// Gets the height of a character cell in pixels.
		/// </summary>
		public int Height
		{
			get { return _height; }
		}

		// the font
		internal Font Font
		{
			get { return _font; }
		}

		// the default monospaced font
		internal static TerminalFont Default
		{
			get
			{
				if (_default == null)
					_default = new TerminalFont(new Font(FontFamily.GenericMonospace, 10f));
				return _default;
			}
		}
	}
}

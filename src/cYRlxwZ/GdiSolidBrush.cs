/*
 * Creates a native solid brush from a Color and keeps the COLORREF it used.
 */
using System;
using System.Drawing;

namespace cYRlxwZ
{
	class GdiSolidBrush : GdiBrush
	{
		private int _colorRef;

		static int ToColorRef(Color color)
		{
			// Red goes in the low byte, green next, blue third, and alpha is dropped: blue (0, 0,
			// 255) gives 0xFF0000.
			return (color.R + (color.G<<8) + (color.B<<16));
		}

		public int ColorRef
		{
			get { return _colorRef; }
		}

		public GdiSolidBrush(Color color)
		{
			_colorRef = ToColorRef(color);
			SetBrush(NativeMethods.CreateSolidBrush(_colorRef));
		}
	}
}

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

		static int ToColorRef(Color e)
		{
			// Red goes in the low byte, green next, blue third, and alpha is dropped: blue (0, 0,
			// 255) gives 0xFF0000.
			return (e.R + (e.G<<8) + (e.B<<16));
		}

		public int ColorRef
		{
			get { return _colorRef; }
		}

		public GdiSolidBrush(Color color)
		{
			_colorRef = ToColorRef(color);
			IntPtr hbrush = NativeMethods.CreateSolidBrush(_colorRef);
			SetBrush(hbrush);
		}
	}
}

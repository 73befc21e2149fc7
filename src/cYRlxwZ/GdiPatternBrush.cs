/*
 * Builds a monochrome pattern brush: a one-plane, one-bit-per-pixel bitmap from bits, then a brush
 * from it.
 */
using System;

namespace cYRlxwZ
{
	class GdiPatternBrush : GdiBrush
	{
		IntPtr _bitmap;

		public GdiPatternBrush(int width, int height, byte[] bits)
		{
			_bitmap = NativeMethods.CreateBitmap(width, height, 1, 1, bits);
			SetBrush(NativeMethods.CreatePatternBrush(_bitmap));
		}

		protected override void Dispose(bool disposing)
		{
			// The brush is deleted first, then its bitmap; zeroing makes repeated disposal do
			// nothing.
			base.Dispose(disposing);

			if (_bitmap != IntPtr.Zero)
			{
				NativeMethods.DeleteObject(_bitmap);
				_bitmap = IntPtr.Zero;
			}
		}
	}
}

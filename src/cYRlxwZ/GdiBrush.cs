/*
 * Owns one native brush handle and deletes it once, on Dispose or from the finalizer; derived
 * classes create the handle and store it with SetBrush.
 */
using System;

namespace cYRlxwZ
{
	class GdiBrush : IDisposable
	{
		private IntPtr _brush;
		public IntPtr Handle
		{
			get { return _brush; }
		}

		protected void SetBrush(IntPtr brush)
		{
			_brush = brush;
		}

		~GdiBrush()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases the native brush.
		/// </summary>
		/// <param name="disposing"><b>true</b> when called from <see cref="Dispose()"/>.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Zeroing the handle makes a repeated Dispose or a later finalizer skip DeleteObject.
			if (_brush != IntPtr.Zero)
			{
				NativeMethods.DeleteObject(_brush);
				_brush = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

}

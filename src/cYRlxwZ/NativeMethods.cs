/*
 * Declares the user32 and gdi32 calls and constants used to scroll, paint, fill and draw text on a
 * window directly, plus a RECT layout passed by reference. GDI objects these calls create stay
 * allocated until DeleteObject releases them, which the brush classes and the control's update
 * region do on disposal.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace cYRlxwZ
{
	class NativeMethods
	{
		/// <summary>
		/// One notch of the mouse wheel reports a delta of this size.
		/// </summary>
		public const int WHEEL_DELTA = 120;
		/// <summary>
		/// WM_USER is the first message number free for private use, e.g. for messages sent with
		/// PostMessage.
		/// </summary>
		public const int WM_PAINT = 0x000F;
		public const int WM_ERASEBKGND = 0x0014;
		public const int WM_USER = 0x0400;

		/// <summary>
		/// Return codes of GetUpdateRgn; NULLREGION means nothing needs painting.
		/// </summary>
		public const int ERROR = 0;
		public const int NULLREGION = 1;
		public const int SIMPLEREGION = 2;
		public const int COMPLEXREGION = 3;

		/// <summary>
		/// SetBkMode values: TRANSPARENT leaves the background behind text untouched, OPAQUE fills
		/// it with the SetBkColor color.
		/// </summary>
		public const int TRANSPARENT = 1;
		public const int OPAQUE = 2;

		/// <summary>
		/// ExtTextOutW flags: ETO_OPAQUE fills the clipping rectangle with the background color,
		/// ETO_CLIPPED cuts text to it; they combine with |.
		/// </summary>
		public const int ETO_OPAQUE = 0x0002;
		public const int ETO_CLIPPED = 0x0004;

		/// <summary>
		/// SetTextAlign takes one horizontal and one vertical value combined with |, e.g. TA_LEFT |
		/// TA_BASELINE.
		/// </summary>
		public const int TA_LEFT = 0;
		public const int TA_RIGHT = 2;
		public const int TA_CENTER = 6;

		public const int TA_TOP = 0;
		public const int TA_BOTTOM = 8;
		public const int TA_BASELINE = 24;

		private NativeMethods()
		{
		}

		[DllImport("user32.dll")]
		public static extern int ScrollWindowEx(IntPtr hWnd, int dx, int dy, IntPtr scroll, ref RECT clip, IntPtr update, IntPtr updateRect, uint flags);

		[DllImport("user32.dll")]
		public static extern int FillRect(IntPtr hdc, ref RECT rect, IntPtr hbr);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		/// <summary>
		/// Accepts any GDI object handle; GdiBrush passes brushes and bitmaps here, TerminalControl its update region.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern int DeleteObject(IntPtr hObject);

		/// <summary>
		/// text is passed by reference to one char, so callers give the first element of a char
		/// array plus its length; SetLastError lets Marshal.GetLastWin32Error report failures.
		/// </summary>
		[DllImport("gdi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int ExtTextOutW(IntPtr hdc, int x, int y, int options, ref RECT clipping, ref char text, int length, IntPtr spacing);

		/// <summary>
		/// The CreatePatternBrush function creates a logical brush with the specified bitmap pattern. 
		/// The bitmap can be a DIB section bitmap, which is created by the CreateDIBSection function, 
		/// or it can be a device-dependent bitmap. 
		/// </summary>
		/// 
		/// Parameters
		/// hbmp
		///		[in] Handle to the bitmap from which the brush is created.
		/// Return Value
		///		If the function succeeds, the return value is the handle to a logical brush. 
		///		If the function fails, the return value is NULL.
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreatePatternBrush(IntPtr hbmp);

		/// <summary>
		/// The CreateBitmap function creates a bitmap with the specified width, 
		/// height, and color format (color planes and bits-per-pixel). 
		///	To specify a monochrome or color bitmap, specify 1 for cPlanes and 
		/// the number of bits required to identify the color for each pixel in the bitmap for cBitsPerPel. 
		/// To specify an application-defined bitmap, specify the width, 
		/// height, and format of the bitmap; set the lpvBits parameter to point to the 
		/// application-defined color data; and set cPlanes and cBitsPerPel to the format and number of color planes and bits per pixel in the application-defined data.
		/// The bitmap returned by CreateBitmap is an uninitialized bitmap.
		/// Its content has not been set to any value.
		///</summary>
		/// 
		/// Parameters
		/// nWidth
		///		[in] Bitmap width, in pixels.
		///	nHeight
		///		[in] Bitmap height, in pixels.
		///	cPlanes 
		///		[in] Number of color planes used by device.
		///	cBitsPerPel
		///		[in] Number of bits required to indicate the color of a pixel.
		///	lpvBits 
		///		[in] Pointer to an array of color data used to set the colors in a rectangle of pixels. 
		///		Each scan line in the rectangle must be word aligned (scan lines that are 
		///		not word aligned must be padded with zeros). If NULL, the new bitmap contains random data.
		/// Return Value
		/// If the function succeeds, the return value is a handle to a bitmap.
		/// If the function fails, the return value is NULL. To get extended error information, call GetLastError. 
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateBitmap(int nWidth, int nHeight, int cPlanes, int cBitsPerPel, byte[] lpvBits);

		/// <summary>
		/// Colors are COLORREF integers such as GdiSolidBrush.ColorRef; the previous color is
		/// returned.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern int SetTextColor(IntPtr hdc, int crColor);

		[DllImport("gdi32.dll")]
		public static extern int SetBkColor(IntPtr hdc, int crColor);

		[DllImport("gdi32.dll")]
		public static extern int SetBkMode(IntPtr hdc, int iBkMode);

		[DllImport("gdi32.dll")]
		public static extern int SetTextAlign(IntPtr hdc, int fMode);

		/// <summary>
		/// The CreateSolidBrush function creates a logical brush that has the specified solid color.
		/// </summary>
		/// <param name="color">Color reference value.</param>
		/// <returns>If the function succeeds, the return value identifies a logical brush.
		/// If the function fails, the return value is NULL.</returns>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateSolidBrush(int color);

		/// <summary>
		/// Copies the window's pending update region into an existing region, such as one from
		/// CreateRectRgn, and returns one of the region codes above.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int GetUpdateRgn(IntPtr hWnd, IntPtr hRgn, [MarshalAs(UnmanagedType.Bool)] bool bErase);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateRectRgn(int x1, int y1, int x2, int y2);

		/// <summary>
		/// The RECT structure contains the coordinates of the upper-left and lower-right corners of a rectangle.
		/// </summary>
		public struct RECT
		{
			/// <summary>
			/// The order left, top, right, bottom matches the Win32 RECT read by reference.
			/// </summary>
			int _left;
			int _top;
			int _right;
			int _bottom;

			/// <summary>
			/// Takes a size, not a second corner: RECT(10, 20, 30, 40) stores left 10, top 20,
			/// right 40, bottom 60.
			/// </summary>
			public RECT(int x, int y, int width, int height)
			{
				_left = x;
				_top = y;
				_right = x + width;
				_bottom = y + height;
			}

			public RECT(Rectangle rectangle) : this(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height) { }

			public void Offset(int x, int y)
			{
				_left += x;
				_top += y;
				_right += x;
				_bottom += y;
			}
		};

		/// <summary>
		/// Queues the message and returns without waiting for it to be handled.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

	}}

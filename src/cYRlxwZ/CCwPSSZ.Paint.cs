/*
 * Painting and saving of the console: cells drawn with System.Drawing in the palette's colours,
 * and the screen written as text, ANSI, HTML or an image.
 */
using System;
using System.Drawing;
using System.IO;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	internal partial class CCwPSSZ
	{
		// paints the given cells of the view
		public void DaDvz(Graphics g, TerminalFont font, int x, int y, int width, int height)
		{
			throw new NotImplementedException();
		}

		// saves the screen
		public void CeZLgNZ(Stream output, TerminalCaptureFormat format, TerminalCaptureOptions options, TerminalFont font, bBvoEXZ buffer)
		{
			throw new NotImplementedException();
		}
	}
}

/*
 * Saves VirtualTerminal screens as text, ANSI, HTML and images into a MemoryStream and checks the
 * result. Text formats are decoded as UTF-8. Images are loaded back as Bitmaps and sampled at cell
 * centres, so expected colours can be compared as ARGB values.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Rebex.TerminalEmulation;
using Xunit;

public class SaveTests
{
	/// <summary>
	/// Mixes colours and attributes with characters that HTML must escape, and ends both rows in
	/// spaces so that trimming shows.
	/// </summary>
	private const string Coloured = "\x1b[31mred\x1b[0m <b>&\x1b[1;3;44m bold \x1b[0;4;7;92mlight\x1b[21;2;5;43;36mx  \x1b[0m \r\nsecond   ";

	private static string Save(VirtualTerminal vt, TerminalCaptureFormat format, TerminalCaptureOptions options = TerminalCaptureOptions.None)
	{
		MemoryStream s = new MemoryStream();
		vt.Save(s, format, options);
		return Encoding.UTF8.GetString(s.ToArray());
	}

	/// <summary>
	/// Rewinds the stream, because the Bitmap must read the image from the start.
	/// </summary>
	private static Bitmap Image(VirtualTerminal vt, TerminalCaptureOptions options, TerminalCaptureFormat format = TerminalCaptureFormat.Png)
	{
		MemoryStream s = new MemoryStream();
		vt.Save(s, format, options);
		s.Position = 0;
		return new Bitmap(s);
	}

	// the color in the middle of a cell
	private static Color Pixel(VirtualTerminal vt, Bitmap image, int column, int row)
	{
		// With 8 x 16 cells, column 1 of row 0 samples pixel (12, 8).
		return image.GetPixel(column * vt.CellSize.Width + vt.CellSize.Width / 2, row * vt.CellSize.Height + vt.CellSize.Height / 2);
	}

	[Fact]
	public void TextIsTheScreenWithTrailingSpacesTrimmed()
	{
		using (VirtualTerminal vt = new VirtualTerminal(40, 4))
		{
			vt.Screen.WriteToTerminal(Coloured);
			// Each row, the two empty ones included, ends in CRLF, and trailing spaces are
			// dropped.
			Assert.Equal("red <b>& bold lightx\r\nsecond\r\n\r\n", Save(vt, TerminalCaptureFormat.Text));
		}
	}

	[Fact]
	public void AnsiWrittenBackGivesTheSameScreen()
	{
		using (VirtualTerminal vt = new VirtualTerminal(40, 4))
		using (VirtualTerminal copy = new VirtualTerminal(40, 4))
		{
			vt.Screen.WriteToTerminal(Coloured);
			string ansi = Save(vt, TerminalCaptureFormat.Ansi);
			// Each attribute run is written starting with a 0 parameter, so it does not depend on
			// the runs before it; written back into a terminal, it must save as the same text.
			Assert.StartsWith("\x1b[0;31mred\x1b[0m <b>&\x1b[0;1;3;44m bold ", ansi);
			copy.Screen.WriteToTerminal(ansi);
			Assert.Equal(ansi, Save(copy, TerminalCaptureFormat.Ansi));
		}
	}

	[Fact]
	public void HtmlHasEscapedTextInItsColours()
	{
		using (VirtualTerminal vt = new VirtualTerminal(40, 4))
		{
			vt.Screen.WriteToTerminal(Coloured);
			string html = Save(vt, TerminalCaptureFormat.Html);
			Assert.Contains("<span style=\"color:#AA0000;background-color:#000080\">red</span>", html);
			Assert.Contains("&lt;b&gt;&amp;", html);
			Assert.Contains("<span style=\"color:#00FFFF;background-color:#0000AA;font-style:italic\"> bold </span>", html);
			Assert.Contains("text-decoration:underline double", html);
			Assert.EndsWith(">second</span>\r\n\r\n</pre></body></html>", html);
		}
	}

	[Fact]
	public void ImageShowsTheCellsInTheirColours()
	{
		using (VirtualTerminal vt = new VirtualTerminal(40, 4))
		{
			// U+2588 fills its cell with the foreground colour, so the centre pixel shows it. Bold
			// turns red into bright red (255, 85, 85), the inverse space on row 1 shows white, and
			// column 3 of row 1 shows the navy background.
			vt.Screen.WriteToTerminal("\x1b[31m\u2588\x1b[42m \x1b[1m\u2588\x1b[0m\u2588\r\n\x1b[7m \x1b[0m");
			using (Bitmap image = Image(vt, TerminalCaptureOptions.None))
			{
				// cropped to the used area
				Assert.Equal(new Size(4 * vt.CellSize.Width, 2 * vt.CellSize.Height), image.Size);
				Assert.Equal(Color.FromArgb(170, 0, 0).ToArgb(), Pixel(vt, image, 0, 0).ToArgb());
				Assert.Equal(Color.FromArgb(0, 170, 0).ToArgb(), Pixel(vt, image, 1, 0).ToArgb());
				Assert.Equal(Color.FromArgb(255, 85, 85).ToArgb(), Pixel(vt, image, 2, 0).ToArgb());
				Assert.Equal(Color.White.ToArgb(), Pixel(vt, image, 3, 0).ToArgb());
				Assert.Equal(Color.White.ToArgb(), Pixel(vt, image, 0, 1).ToArgb());
				Assert.Equal(Color.Navy.ToArgb(), Pixel(vt, image, 3, 1).ToArgb());
			}
		}
	}

	[Theory]
	[InlineData(TerminalCaptureFormat.Bmp)]
	[InlineData(TerminalCaptureFormat.Jpeg)]
	[InlineData(TerminalCaptureFormat.Gif)]
	[InlineData(TerminalCaptureFormat.Tiff)]
	public void ImageFormats(TerminalCaptureFormat format)
	{
		// Indexed by a format's offset from Bmp, so the array lists formats in
		// TerminalCaptureFormat's order, starting at Bmp.
		ImageFormat[] formats = { ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Tiff };
		using (VirtualTerminal vt = new VirtualTerminal(10, 2))
		using (Bitmap image = Image(vt, TerminalCaptureOptions.None, format))
		{
			Assert.Equal(formats[format - TerminalCaptureFormat.Bmp].Guid, image.RawFormat.Guid);
		}
	}

	[Fact]
	public void SaveHistoryAddsTheHistoryToTextFormats()
	{
		// The third argument keeps up to 100 history lines, so "one" and "two" scrolled off the
		// 2-row screen stay saveable.
		using (VirtualTerminal vt = new VirtualTerminal(10, 2, 100))
		{
			vt.Screen.WriteToTerminal("one\r\ntwo\r\nthree\r\nfour");
			Assert.Equal("three\r\nfour", Save(vt, TerminalCaptureFormat.Text));
			Assert.Equal("one\r\ntwo\r\nthree\r\nfour", Save(vt, TerminalCaptureFormat.Text, TerminalCaptureOptions.SaveHistory));
		}
	}

	[Fact]
	public void CursorAndResolutionOptions()
	{
		using (VirtualTerminal vt = new VirtualTerminal(10, 3))
		{
			// "ab\r\n" leaves the cursor at column 0 of row 1. The crop ignores the cursor unless
			// DoNotHideCursor is given, which adds the row with the white cursor cell;
			// SaveTerminalResolution keeps all 10 x 3 cells.
			vt.Screen.WriteToTerminal("ab\r\n");
			using (Bitmap image = Image(vt, TerminalCaptureOptions.None))
			{
				Assert.Equal(new Size(2 * vt.CellSize.Width, vt.CellSize.Height), image.Size);
			}
			using (Bitmap image = Image(vt, TerminalCaptureOptions.DoNotHideCursor))
			{
				Assert.Equal(new Size(2 * vt.CellSize.Width, 2 * vt.CellSize.Height), image.Size);
				Assert.Equal(Color.White.ToArgb(), Pixel(vt, image, 0, 1).ToArgb());
			}
			using (Bitmap image = Image(vt, TerminalCaptureOptions.SaveTerminalResolution))
			{
				Assert.Equal(new Size(10 * vt.CellSize.Width, 3 * vt.CellSize.Height), image.Size);
			}
		}
	}

	[Fact]
	public void MonochromeShowsBoldOnWhite()
	{
		using (VirtualTerminal vt = new VirtualTerminal(10, 1))
		{
			vt.Palette = new TerminalPalette { ColorScheme = ColorScheme.Monochrome };
			vt.Screen.WriteToTerminal("\x1b[1m \x1b[0m \x1b[2;33m\u2588");
			using (Bitmap image = Image(vt, TerminalCaptureOptions.None))
			{
				// In monochrome, the bold space shows as a white cell and the plain space shows
				// the black background.
				Assert.Equal(Color.White.ToArgb(), Pixel(vt, image, 0, 0).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), Pixel(vt, image, 1, 0).ToArgb());
				// faint colors are halfway to the background
				Assert.Equal(Color.FromArgb(85, 42, 0).ToArgb(), Pixel(vt, image, 2, 0).ToArgb());
			}
		}
	}
}

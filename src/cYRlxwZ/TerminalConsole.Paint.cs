/*
 * Painting and saving of the console: cells drawn with System.Drawing in the palette's colors,
 * and the screen written as text, ANSI, HTML or an image. Rows here are rows of the view (see
 * TerminalConsole.cs): the screen is view rows _scrollBack to _scrollBack + _rows - 1, and the whole
 * history lies above it from view row _scrollBack - _history.Count on.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	internal partial class TerminalConsole
	{
		// paints the given cells of the view
		public void PaintView(Graphics g, TerminalFont font, int x, int y, int width, int height)
		{
			// Top 0 makes the given rows view rows, so the cursor lands on view row _cursorRow +
			// _scrollBack and history lines above the screen are painted as they are scrolled in.
			Paint(g, font, x, y, width, height, 0, _cursorVisible, true);
		}

		// saves the screen
		public void Save(Stream output, TerminalCaptureFormat format, TerminalCaptureOptions options, TerminalFont font, CaptureBuffer buffer)
		{
			// A capture shows the cursor only when it is visible and DoNotHideCursor is set;
			// otherwise the cursor cell is drawn like any other.
			bool cursor = _cursorVisible && (options & TerminalCaptureOptions.DoNotHideCursor) != 0;
			ImageFormat image;
			switch (format)
			{
				case TerminalCaptureFormat.Text:
				case TerminalCaptureFormat.Ansi:
				case TerminalCaptureFormat.Html:
					// Text formats are written as characters and skip the bitmap path entirely.
					SaveText(output, format, (options & TerminalCaptureOptions.SaveHistory) != 0);
					return;
				case TerminalCaptureFormat.Bmp: image = ImageFormat.Bmp; break;
				case TerminalCaptureFormat.Jpeg: image = ImageFormat.Jpeg; break;
				case TerminalCaptureFormat.Png: image = ImageFormat.Png; break;
				case TerminalCaptureFormat.Gif: image = ImageFormat.Gif; break;
				case TerminalCaptureFormat.Tiff: image = ImageFormat.Tiff; break;
				default:
					throw new ArgumentOutOfRangeException("format", format, "Argument is out of range of valid values.");
			}

			// the whole screen, or the used area of it
			int columns = _columns;
			int rows = _rows;
			if ((options & TerminalCaptureOptions.SaveTerminalResolution) == 0)
			{
				// The crop starts from the cursor cell when the cursor is drawn, else from one
				// cell, and grows to cover every used row and column. Example: cursor at column 5,
				// row 2, and row 10 used up to 30 cells give 30 columns by 11 rows; blank rows
				// below the last used one are dropped.
				columns = cursor ? _cursorColumn + 1 : 1;
				rows = cursor ? _cursorRow + 1 : 1;
				for (int row = 0; row < _rows; row++)
				{
					int used = UsedLength(_scrollBack + row);
					if (used > 0)
						rows = Math.Max(rows, row + 1);
					columns = Math.Max(columns, used);
				}
				columns = Math.Min(columns, _columns);
			}

			// The bitmap has one font cell of pixels per console cell; the bitmap and its Graphics
			// are both disposed once the image is saved.
			using (Bitmap bitmap = new Bitmap(columns * font.Width, rows * font.Height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					// Starting at view row _scrollBack captures the screen itself even while the
					// view is scrolled back, and the selection is left out.
					Paint(g, font, 0, 0, columns, rows, _scrollBack, cursor, false);
				}
				bitmap.Save(output, image);
			}
		}

		// paints cells of the view from view row top on, with or without the cursor and the selection
		private void Paint(Graphics g, TerminalFont font, int x, int y, int width, int height, int top, bool cursor, bool selection)
		{
			int cw = font.Width;
			int ch = font.Height;
			// The cursor's view row is shifted by top so it matches the rows being painted: with
			// _scrollBack 3 and the cursor on screen row 2, PaintView uses row 5 and Save uses row
			// 2. The value -1 matches no row, so no cell is marked.
			int cursorRow = cursor ? _cursorRow + _scrollBack - top : -1;
			int cursorColumn = Math.Min(_cursorColumn, _columns - 1);
			// The italic font is made at most once per paint, on the first italic run, and
			// disposed after the loop.
			Font italic = null;
			using (SolidBrush brush = new SolidBrush(_palette[SchemeColorName.Background]))
			{
				// the area beyond the cells
				if (x + width > _columns || y + height > _rows)
					g.FillRectangle(brush, x * cw, y * ch, width * cw, height * ch);
				width = Math.Min(width, _columns - x);
				height = Math.Min(height, _rows - y);

				StringBuilder text = new StringBuilder();
				for (int row = y; row < y + height; row++)
				{
					int column = x;
					while (column < x + width)
					{
						// a run of cells that look alike
						Cell cell = GetViewCell(column, top + row);
						// Selection and cursor each invert a cell, and together they cancel: a
						// selected cell under the cursor is drawn with its normal colors.
						bool inverse = (selection && IsSelected(column, row)) != (row == cursorRow && column == cursorColumn);
						int start = column;
						text.Length = 0;
						text.Append(cell.Char);
						// The run grows while colors, attributes and the inverted state all match,
						// so each run costs one fill and at most one DrawString.
						for (column++; column < x + width; column++)
						{
							Cell next = GetViewCell(column, top + row);
							if (next.Foreground != cell.Foreground || next.Background != cell.Background || next.Attributes != cell.Attributes
								|| inverse != ((selection && IsSelected(column, row)) != (row == cursorRow && column == cursorColumn)))
								break;
							text.Append(next.Char);
						}

						Color fore, back;
						CellColors(cell, inverse, out fore, out back);
						int px = start * cw;
						int py = row * ch;
						int runWidth = (column - start) * cw;
						brush.Color = back;
						g.FillRectangle(brush, px, py, runWidth, ch);
						brush.Color = fore;
						string s = text.ToString();
						// Runs of spaces only fill their background; underline is still drawn for
						// them below.
						if (s.Trim().Length > 0)
						{
							Font f = font.Font;
							if ((cell.Attributes & CellAttributes.Italic) != 0)
								f = italic ?? (italic = new Font(f, f.Style | FontStyle.Italic));
							g.DrawString(s, f, brush, px, py, StringFormat.GenericTypographic);
						}
						// An underline is a one-pixel line on the last pixel row of the cell; a
						// double underline adds a second line two pixels higher.
						if ((cell.Attributes & (CellAttributes.Underline | CellAttributes.DoubleUnderline)) != 0)
							g.FillRectangle(brush, px, py + ch - 1, runWidth, 1);
						if ((cell.Attributes & CellAttributes.DoubleUnderline) != 0)
							g.FillRectangle(brush, px, py + ch - 3, runWidth, 1);
					}
				}
			}
			if (italic != null)
				italic.Dispose();
		}

		// the colors a cell is drawn in
		private void CellColors(Cell cell, bool inverse, out Color fore, out Color back)
		{
			CellAttributes a = cell.Attributes;
			bool bold = (a & CellAttributes.Bold) != 0;
			// Bold wins over faint, so a cell with both flags is treated as bold only.
			bool faint = !bold && (a & CellAttributes.Faint) != 0;
			back = cell.Background < 0 ? _palette[SchemeColorName.Background] : _palette[cell.Background];
			if (cell.Foreground < 0)
			{
				// With the default foreground, the scheme color is taken from the first flag found
				// in the order bold, faint, italic, double underline, underline.
				SchemeColorName name = bold ? SchemeColorName.Bold : faint ? SchemeColorName.Faint
					: (a & CellAttributes.Italic) != 0 ? SchemeColorName.Italic
					: (a & CellAttributes.DoubleUnderline) != 0 ? SchemeColorName.DoubleUnderline
					: (a & CellAttributes.Underline) != 0 ? SchemeColorName.SingleUnderline : SchemeColorName.Foreground;
				fore = _palette[name];
				// the monochrome scheme shows bold and faint on a white background
				if ((bold || faint) && cell.Background < 0 && _palette.ColorScheme == ColorScheme.Monochrome)
					back = Color.White;
			}
			else
			{
				// Bold moves indexes 0 to 7 to their bright pair, e.g. 1 becomes 9; faint blends
				// halfway to the background, e.g. (200,0,0) over (0,0,0) gives (100,0,0).
				fore = _palette[bold && cell.Foreground < 8 ? cell.Foreground + 8 : cell.Foreground];
				if (faint)
					fore = Color.FromArgb((fore.R + back.R) / 2, (fore.G + back.G) / 2, (fore.B + back.B) / 2);
			}
			// The cell's Inverse flag and the inverse argument cancel each other when both are
			// set.
			if (((a & CellAttributes.Inverse) != 0) != inverse)
			{
				Color c = fore;
				fore = back;
				back = c;
			}
		}

		// the number of cells of a view row up to its last one that is not a default blank
		private int UsedLength(int row)
		{
			// Scanning from the right, a cell counts as used when it holds a non-space, has a
			// background index, or has inverse or underline, which stay visible on a blank. A row
			// with "ab" followed by default blanks gives 2; an all-blank row gives 0.
			for (int column = _columns; column > 0; column--)
			{
				Cell c = GetViewCell(column - 1, row);
				if (c.Char != ' ' || c.Background >= 0 || (c.Attributes & (CellAttributes.Inverse | CellAttributes.Underline | CellAttributes.DoubleUnderline)) != 0)
					return column;
			}
			return 0;
		}

		// writes the screen, and the history above it, as text, ANSI or HTML
		private void SaveText(Stream output, TerminalCaptureFormat format, bool history)
		{
			StringBuilder s = new StringBuilder();
			StringBuilder run = new StringBuilder();
			// Starting from the default style means a first ANSI run with default colors and no
			// attributes gets no SGR sequence.
			Cell last = new Cell();
			last.Foreground = -1;
			last.Background = -1;
			// With history, the first row is the oldest history line in view numbering, and the
			// loop runs to the last screen row.
			int first = history ? _scrollBack - _history.Count : _scrollBack;
			if (format == TerminalCaptureFormat.Html)
				s.AppendFormat("<html><head><meta charset=\"utf-8\"></head><body><pre style=\"font-family:monospace;color:{0};background-color:{1}\">",
					Html(_palette[SchemeColorName.Foreground]), Html(_palette[SchemeColorName.Background]));

			for (int row = first; row < _scrollBack + _rows; row++)
			{
				if (row > first)
					s.Append("\r\n");
				if (format == TerminalCaptureFormat.Text)
				{
					// View rows are turned back into screen rows, negative ones being history, and
					// trailing spaces are trimmed.
					s.Append(LineText(GetLine(row - _scrollBack)));
					continue;
				}

				// ANSI and HTML stop at the last used cell, so trailing default blanks are dropped
				// while styled blanks are kept.
				int length = UsedLength(row);

				for (int column = 0; column < length; )
				{
					// a run of cells alike
					Cell cell = GetViewCell(column, row);
					run.Length = 0;
					for (; column < length; column++)
					{
						Cell next = GetViewCell(column, row);
						if (next.Foreground != cell.Foreground || next.Background != cell.Background || next.Attributes != cell.Attributes)
							break;
						run.Append(next.Char);
					}

					if (format == TerminalCaptureFormat.Ansi)
					{
						// The previous style carries over across line breaks, so a sequence is
						// written only where the style actually changes.
						if (cell.Foreground != last.Foreground || cell.Background != last.Background || cell.Attributes != last.Attributes)
							s.Append(Sgr(cell));
						s.Append(run);
						last = cell;
						continue;
					}

					Color fore, back;
					// HTML gives each run its own span with resolved colors, so the Inverse flag
					// and the scheme defaults appear as explicit colors.
					CellColors(cell, false, out fore, out back);
					s.AppendFormat("<span style=\"color:{0};background-color:{1}", Html(fore), Html(back));
					if ((cell.Attributes & CellAttributes.Italic) != 0)
						s.Append(";font-style:italic");
					if ((cell.Attributes & (CellAttributes.Underline | CellAttributes.DoubleUnderline)) != 0)
						s.Append((cell.Attributes & CellAttributes.DoubleUnderline) != 0 ? ";text-decoration:underline double" : ";text-decoration:underline");
					s.Append("\">").Append(WebUtility.HtmlEncode(run.ToString())).Append("</span>");
				}
			}

			// A final reset is added only when the last run left a style other than the default.
			if (format == TerminalCaptureFormat.Ansi && (last.Foreground >= 0 || last.Background >= 0 || last.Attributes != CellAttributes.None))
				s.Append("\x1b[0m");
			if (format == TerminalCaptureFormat.Html)
				s.Append("</pre></body></html>");
			// The output is UTF-8 with no byte order mark.
			byte[] data = new UTF8Encoding(false).GetBytes(s.ToString());
			output.Write(data, 0, data.Length);
		}

		// the SGR sequence that sets the colors and attributes of a cell
		private static string Sgr(Cell cell)
		{
			// Each sequence begins with 0 so that attributes of the previous run are cleared.
			// Indexes 0 to 7 map to 30 to 37 and 40 to 47, and 8 to 15 map to 90 to 97 and 100 to
			// 107; bold on foreground 1 gives ESC [0;1;31m.
			StringBuilder s = new StringBuilder("\x1b[0");
			CellAttributes[] attributes = { CellAttributes.Bold, CellAttributes.Faint, CellAttributes.Italic, CellAttributes.Underline, CellAttributes.Blink, CellAttributes.Inverse, CellAttributes.DoubleUnderline };
			int[] codes = { 1, 2, 3, 4, 5, 7, 21 };
			for (int i = 0; i < codes.Length; i++)
			{
				if ((cell.Attributes & attributes[i]) != 0)
					s.Append(';').Append(codes[i]);
			}
			if (cell.Foreground >= 0)
				s.Append(';').Append(cell.Foreground < 8 ? 30 + cell.Foreground : 82 + cell.Foreground);
			if (cell.Background >= 0)
				s.Append(';').Append(cell.Background < 8 ? 40 + cell.Background : 92 + cell.Background);
			return s.Append('m').ToString();
		}

		// an HTML color
		private static string Html(Color c)
		{
			// Alpha is masked off and the RGB is written as six hex digits, e.g. (255,128,0) gives
			// #FF8000.
			return string.Format("#{0:X6}", c.ToArgb() & 0xFFFFFF);
		}
	}
}

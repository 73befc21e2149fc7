/*
 * The screen model of a terminal: a grid of cells with their colors and attributes, the normal
 * and the alternate buffer, the history of lines scrolled off the top, the view scrolled back into
 * that history, and the selection. Rows of the view count from its top; with the view scrolled back
 * n lines, view row r shows history line Count - n + r while r < n, and screen row r - n after.
 * Selection points are screen cells, a negative row lying in the history; the end cell is not part
 * of the selection. Cell rectangles given as left, top, right, bottom include right and bottom; all
 * coordinates count from 0. ToString gives the screen's rows without trailing spaces, joined by CR LF.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	// cell attributes
	[Flags]
	internal enum CellAttributes : byte
	{
		None = 0,
		Bold = 1,
		Faint = 2,
		Italic = 4,
		Underline = 8,
		DoubleUnderline = 16,
		Inverse = 32,
		Blink = 64
	}

	// one character cell; a color index of -1 is the scheme's default color
	internal struct Cell
	{
		public char Char;
		public sbyte Foreground;
		public sbyte Background;
		public CellAttributes Attributes;
	}

	internal partial class TerminalConsole : IConsole
	{
		// screen rows of the current buffer, and the normal and alternate buffers
		private Cell[][] _screen;
		private Cell[][] _normal;
		private Cell[][] _alternate;
		private BufferMode _bufferMode;

		// lines scrolled off the top of the normal buffer, oldest first
		private readonly List<Cell[]> _history = new List<Cell[]>();
		private int _historyMax = 1000;
		private int _scrollBack;

		private int _columns;
		private int _rows;

		// cursor
		private int _cursorColumn;
		private int _cursorRow;
		private bool _cursorVisible = true;
		private bool _wrapPending;

		// current attribute
		private Cell _attribute;

		// scroll region (rows, inclusive)
		private int _regionTop;
		private int _regionBottom;

		// selection (view coordinates); start == end is no selection
		private Point _selectionStart;
		private Point _selectionEnd;
		private bool _selectionBlock;

		private TerminalPalette _palette = new TerminalPalette();
		private TerminalOptions _options;

		// update nesting
		private BufferingLevel _updateLevel = BufferingLevel.None;
		private int _updateDepth;
		private bool _disposed;

		// cells waiting to be repainted at the end of an update (screen cells)
		private Rectangle _dirty = Rectangle.Empty;
		private bool _historyChanged;

		public TerminalConsole(int width, int height)
		{
			_columns = width;
			_rows = height;
			_attribute = Blank(new Cell { Background = -1 });
			_normal = NewLines(height, width);
			_alternate = NewLines(height, width);
			_screen = _normal;
			_regionBottom = height - 1;
		}

		#region sizes, history and view

		// number of columns
		public int Columns
		{
			get { return _columns; }
		}

		// number of rows
		public int Rows
		{
			get { return _rows; }
		}

		// history capacity in lines
		public int HistoryMaxLength
		{
			get { return _historyMax; }
			set { _historyMax = Math.Max(0, value); }
		}

		// lines held in history
		public int HistoryLength
		{
			get { return _history.Count; }
		}

		// lines the view is scrolled back
		public int ScrollBack
		{
			get { return _scrollBack; }
		}

		// scrolls the view back the given number of lines
		public void SetScrollBack(int count)
		{
			count = Math.Min(Math.Max(count, 0), _history.Count);
			if (count == _scrollBack)
				return;

			_scrollBack = count;
			if (!_disposed)
			{
				OnScrollChanged();
				OnCellsChanged(0, 0, _columns, _rows);
			}
		}

		// resizes the console, keeping what fits
		public void SetSize(int columns, int rows)
		{
			// keep the cursor's line on the screen: the lines above it go to the history
			int shift = Math.Max(0, _cursorRow - rows + 1);
			if (_bufferMode == BufferMode.Normal)
			{
				for (int i = 0; i < shift; i++)
					AddHistory(_normal[i]);
			}

			_normal = Resize(_normal, shift, rows, columns);
			_alternate = Resize(_alternate, _bufferMode == BufferMode.Alternate ? shift : 0, rows, columns);
			_screen = _bufferMode == BufferMode.Normal ? _normal : _alternate;
			for (int i = 0; i < _history.Count; i++)
				_history[i] = ResizeLine(_history[i], columns);

			_columns = columns;
			_rows = rows;
			_regionTop = 0;
			_regionBottom = rows - 1;
			_cursorColumn = Math.Min(_cursorColumn, columns - 1);
			_cursorRow = Math.Min(_cursorRow - shift, rows - 1);
			_wrapPending = false;
			_selectionStart = _selectionEnd = Point.Empty;

			if (!_disposed)
			{
				OnScrollChanged();
				OnCellsChanged(0, 0, _columns, _rows);
			}
		}

		private Cell[][] Resize(Cell[][] lines, int shift, int rows, int columns)
		{
			Cell[][] result = new Cell[rows][];
			for (int i = 0; i < rows; i++)
			{
				int from = i + shift;
				result[i] = from < lines.Length ? ResizeLine(lines[from], columns) : NewLine(columns);
			}
			return result;
		}

		private Cell[] ResizeLine(Cell[] line, int columns)
		{
			if (line.Length == columns)
				return line;

			Cell[] result = NewLine(columns);
			Array.Copy(line, result, Math.Min(columns, line.Length));
			return result;
		}

		private void AddHistory(Cell[] line)
		{
			if (_historyMax == 0)
				return;

			if (_history.Count >= _historyMax)
				_history.RemoveAt(0);
			_history.Add((Cell[])line.Clone());
			HistoryChanged();
		}

		private void HistoryChanged()
		{
			if (_updateDepth > 0)
				_historyChanged = true;
			else if (!_disposed)
				OnScrollChanged();
		}

		// takes the options
		public void SetOptions(TerminalOptions options)
		{
			_options = options;
		}

		// the palette; setting it repaints
		public TerminalPalette Palette
		{
			get { return _palette; }
			set
			{
				_palette = value;
				if (!_disposed)
				{
					OnCellsChanged(0, 0, _columns, _rows);
					OnFlush();
				}
			}
		}

		// background color of the current attribute
		public Color BackgroundColor
		{
			get { return _attribute.Background < 0 ? _palette[SchemeColorName.Background] : _palette[_attribute.Background]; }
		}

		// releases the console; no hook is called after it
		public void Release()
		{
			_disposed = true;
		}

		#endregion

		#region hooks

		// the history or the scroll position changed
		internal virtual void OnScrollChanged()
		{
		}

		// cells were cleared (view cells)
		internal virtual void OnCellsCleared(int left, int top, int width, int height)
		{
		}

		// flush
		internal virtual void OnFlush()
		{
		}

		// cells were moved (view cells)
		internal virtual void OnCellsMoved(int xFrom, int yFrom, int width, int height, int xTo, int yTo)
		{
		}

		// cells were changed (view cells)
		internal virtual void OnCellsChanged(int xFrom, int yFrom, int width, int height)
		{
		}

		// the remote asks for a new size
		public virtual void RemoteResize(int columns, int rows)
		{
		}

		// whether an update paints only at its end
		private bool Batching
		{
			get { return _updateDepth > 0 && _updateLevel != BufferingLevel.None; }
		}

		// repaints screen cells now or at the end of the update
		private void Changed(int left, int top, int width, int height)
		{
			if (_disposed || width <= 0 || height <= 0)
				return;

			Rectangle r = new Rectangle(left, top, width, height);
			if (Batching)
				_dirty = _dirty.IsEmpty ? r : Rectangle.Union(_dirty, r);
			else
				OnCellsChanged(left, top + _scrollBack, width, height);
		}

		#endregion

		#region selection

		// sets the selection (start == end is no selection)
		public void Select(Point start, Point end, bool block)
		{
			_selectionStart = start;
			_selectionEnd = end;
			_selectionBlock = block;
			if (!_disposed)
			{
				OnCellsChanged(0, 0, _columns, _rows);
				OnFlush();
			}
		}

		// selects the word at a cell
		public void Select(Point at, bool block)
		{
			Cell[] line = GetLine(at.Y);
			if (line == null || at.X < 0 || at.X >= line.Length || line[at.X].Char == ' ')
			{
				Select(at, at, block);
				return;
			}

			int left = at.X;
			int right = at.X;
			while (left > 0 && line[left - 1].Char != ' ')
				left--;
			while (right < line.Length - 1 && line[right + 1].Char != ' ')
				right++;
			Select(new Point(left, at.Y), new Point(right + 1, at.Y), block);
		}

		// the selected text, or null
		public string GetSelectedText()
		{
			if (_selectionStart == _selectionEnd)
				return null;

			StringBuilder sb = new StringBuilder();
			int top = Math.Min(_selectionStart.Y, _selectionEnd.Y);
			int bottom = Math.Max(_selectionStart.Y, _selectionEnd.Y);
			for (int row = top; row <= bottom; row++)
			{
				Cell[] line = GetLine(row);
				if (line == null)
					continue;

				StringBuilder text = new StringBuilder();
				for (int column = 0; column < line.Length; column++)
				{
					if (IsSelectedCell(column, row))
						text.Append(line[column].Char);
				}
				if (row > top)
					sb.Append("\r\n");
				sb.Append(text.ToString().TrimEnd(' '));
			}
			return sb.ToString();
		}

		// whether a cell of the view is selected
		internal bool IsSelected(int column, int row)
		{
			return IsSelectedCell(column, row - _scrollBack);
		}

		// whether a screen cell (a negative row is in the history) is selected
		private bool IsSelectedCell(int column, int row)
		{
			Point s = _selectionStart;
			Point e = _selectionEnd;
			if (s == e)
				return false;

			if (_selectionBlock)
			{
				return row >= Math.Min(s.Y, e.Y) && row <= Math.Max(s.Y, e.Y) &&
					column >= Math.Min(s.X, e.X) && column < Math.Max(s.X, e.X);
			}

			if (e.Y < s.Y || (e.Y == s.Y && e.X < s.X))
			{
				s = _selectionEnd;
				e = _selectionStart;
			}
			if (row < s.Y || row > e.Y)
				return false;
			if (row == s.Y && column < s.X)
				return false;
			if (row == e.Y && column >= e.X)
				return false;
			return true;
		}

		// a screen line; a negative row is in the history
		private Cell[] GetLine(int row)
		{
			if (row >= 0)
				return row < _rows ? _screen[row] : null;
			int index = _history.Count + row;
			return index >= 0 ? _history[index] : null;
		}

		#endregion

		#region IConsole

		// cursor column
		public int CursorColumn
		{
			get { return _cursorColumn; }
			set { MoveCursor(value, _cursorRow); }
		}

		// cursor row
		public int CursorRow
		{
			get { return _cursorRow; }
			set { MoveCursor(_cursorColumn, value); }
		}

		// underline of the current attribute
		public ConsoleUnderline Underline
		{
			get
			{
				if ((_attribute.Attributes & CellAttributes.DoubleUnderline) != 0)
					return ConsoleUnderline.Double;
				if ((_attribute.Attributes & CellAttributes.Underline) != 0)
					return ConsoleUnderline.Single;
				return ConsoleUnderline.None;
			}
			set
			{
				SetAttribute(CellAttributes.Underline, value == ConsoleUnderline.Single);
				SetAttribute(CellAttributes.DoubleUnderline, value == ConsoleUnderline.Double);
			}
		}

		// intensity of the current attribute
		public ConsoleIntensity Intensity
		{
			get
			{
				if ((_attribute.Attributes & CellAttributes.Bold) != 0)
					return ConsoleIntensity.Bold;
				if ((_attribute.Attributes & CellAttributes.Faint) != 0)
					return ConsoleIntensity.Faint;
				return ConsoleIntensity.Normal;
			}
			set
			{
				SetAttribute(CellAttributes.Bold, value == ConsoleIntensity.Bold);
				SetAttribute(CellAttributes.Faint, value == ConsoleIntensity.Faint);
			}
		}

		// blinking of the current attribute
		public ConsoleBlink Blink
		{
			get { return (_attribute.Attributes & CellAttributes.Blink) != 0 ? ConsoleBlink.Slow : ConsoleBlink.None; }
			set { SetAttribute(CellAttributes.Blink, value != ConsoleBlink.None); }
		}

		// inverse of the current attribute
		public bool Inverse
		{
			get { return (_attribute.Attributes & CellAttributes.Inverse) != 0; }
			set { SetAttribute(CellAttributes.Inverse, value); }
		}

		// italic of the current attribute
		public bool Italic
		{
			get { return (_attribute.Attributes & CellAttributes.Italic) != 0; }
			set { SetAttribute(CellAttributes.Italic, value); }
		}

		private void SetAttribute(CellAttributes flag, bool on)
		{
			if (on)
				_attribute.Attributes |= flag;
			else
				_attribute.Attributes &= ~flag;
		}

		// current foreground color index (-1 = scheme default)
		public int Foreground
		{
			get { return _attribute.Foreground; }
		}

		// current background color index (-1 = scheme default)
		public int Background
		{
			get { return _attribute.Background; }
		}

		// scroll region top row
		public int RegionTop
		{
			get { return _regionTop; }
		}

		// scroll region bottom row
		public int RegionBottom
		{
			get { return _regionBottom; }
		}

		// sets the current foreground and background color indexes
		public void SetColors(int foreground, int background)
		{
			_attribute.Foreground = (sbyte)foreground;
			_attribute.Background = (sbyte)background;
		}

		// sets the scroll region (rows, inclusive)
		public void SetRegion(int top, int bottom)
		{
			top = Math.Min(Math.Max(top, 0), _rows - 1);
			bottom = Math.Min(Math.Max(bottom, 0), _rows - 1);
			if (top >= bottom)
			{
				top = 0;
				bottom = _rows - 1;
			}
			_regionTop = top;
			_regionBottom = bottom;
		}

		// moves the cursor to a cell (clamped)
		public void MoveCursor(int column, int row)
		{
			CursorChanged();
			_cursorColumn = Math.Min(Math.Max(column, 0), _columns - 1);
			_cursorRow = Math.Min(Math.Max(row, 0), _rows - 1);
			_wrapPending = false;
			CursorChanged();
		}

		private void CursorChanged()
		{
			if (_cursorVisible)
				Changed(_cursorColumn, _cursorRow, 1, 1);
		}

		// writes text at the cursor, wrapping per the AutoWrapMode
		public void Write(string text)
		{
			AutoWrapMode wrap = _options.AutoWrapMode;
			int start = _cursorColumn;
			for (int i = 0; i < text.Length; i++)
			{
				if (_wrapPending)
				{
					Changed(start, _cursorRow, _cursorColumn + 1 - start, 1);
					NextLine();
					start = 0;
				}

				Cell c = _attribute;
				c.Char = text[i];
				_screen[_cursorRow][_cursorColumn] = c;

				if (_cursorColumn < _columns - 1)
				{
					_cursorColumn++;
				}
				else if (wrap == AutoWrapMode.On)
				{
					_wrapPending = true;
				}
				else if (wrap == AutoWrapMode.Dos)
				{
					Changed(start, _cursorRow, _columns - start, 1);
					NextLine();
					start = 0;
				}
			}
			Changed(start, _cursorRow, Math.Min(_cursorColumn + 1, _columns) - start, 1);
		}

		// moves the cursor to the start of the next line, scrolling the region at its bottom
		private void NextLine()
		{
			_wrapPending = false;
			_cursorColumn = 0;
			if (_cursorRow == _regionBottom)
			{
				Move(0, _regionTop + 1, _columns - 1, _regionBottom, 0, _regionTop);
				Erase(0, _regionBottom, _columns - 1, _regionBottom);
			}
			else if (_cursorRow < _rows - 1)
			{
				_cursorRow++;
			}
		}

		// erases cells (inclusive) to the current background
		public void Erase(int left, int top, int right, int bottom)
		{
			left = Math.Max(left, 0);
			top = Math.Max(top, 0);
			right = Math.Min(right, _columns - 1);
			bottom = Math.Min(bottom, _rows - 1);
			if (left > right || top > bottom)
				return;

			Cell blank = Blank(_attribute);
			for (int row = top; row <= bottom; row++)
			{
				for (int column = left; column <= right; column++)
					_screen[row][column] = blank;
			}

			if (!Batching && !_disposed && _scrollBack == 0)
				OnCellsCleared(left, top, right - left + 1, bottom - top + 1);
			else
				Changed(left, top, right - left + 1, bottom - top + 1);
		}

		// moves a block of cells (inclusive) so that its top left cell lands at the target
		public void Move(int left, int top, int right, int bottom, int targetLeft, int targetTop)
		{
			left = Math.Max(left, 0);
			top = Math.Max(top, 0);
			right = Math.Min(right, _columns - 1);
			bottom = Math.Min(bottom, _rows - 1);
			int width = Math.Min(right - left + 1, _columns - targetLeft);
			int height = Math.Min(bottom - top + 1, _rows - targetTop);
			if (width <= 0 || height <= 0 || targetLeft < 0 || targetTop < 0)
				return;

			// a whole-width scroll up from the top row of the normal buffer feeds the history
			if (_screen == _normal && left == 0 && width == _columns && targetLeft == 0 && targetTop == 0 && top > 0)
			{
				for (int row = 0; row < top; row++)
					AddHistory(_normal[row]);
			}

			Cell[][] copy = new Cell[height][];
			for (int row = 0; row < height; row++)
			{
				copy[row] = new Cell[width];
				Array.Copy(_screen[top + row], left, copy[row], 0, width);
			}
			for (int row = 0; row < height; row++)
				Array.Copy(copy[row], 0, _screen[targetTop + row], targetLeft, width);

			if (Batching || _scrollBack != 0)
			{
				Rectangle r = Rectangle.Union(new Rectangle(left, top, width, height), new Rectangle(targetLeft, targetTop, width, height));
				Changed(r.X, r.Y, r.Width, r.Height);
			}
			else if (!_disposed)
			{
				OnCellsMoved(left, top, width, height, targetLeft, targetTop);
			}
		}

		// shows or hides the cursor
		public void ShowCursor(bool enabled)
		{
			if (_cursorVisible == enabled)
				return;

			_cursorVisible = enabled;
			Changed(_cursorColumn, _cursorRow, 1, 1);
		}

		// switches between the normal and the alternate buffer
		public void SwitchBuffer(BufferMode mode, bool clear)
		{
			_bufferMode = mode;
			_screen = mode == BufferMode.Normal ? _normal : _alternate;
			_wrapPending = false;
			if (clear)
				Erase(0, 0, _columns - 1, _rows - 1);
			Changed(0, 0, _columns, _rows);
		}

		// begins an update
		public void BeginUpdate(BufferingLevel level)
		{
			if (_updateDepth == 0)
				_updateLevel = level;
			_updateDepth++;
		}

		// ends an update and paints what it changed
		public void EndUpdate()
		{
			if (_updateDepth > 0)
				_updateDepth--;
			if (_updateDepth > 0 || _disposed)
				return;

			if (_historyChanged)
			{
				_historyChanged = false;
				OnScrollChanged();
			}
			if (!_dirty.IsEmpty)
			{
				Rectangle r = _dirty;
				_dirty = Rectangle.Empty;
				OnCellsChanged(r.X, r.Y + _scrollBack, r.Width, r.Height);
			}
			OnFlush();
		}

		#endregion

		// the visible screen as text, one line a row
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			for (int row = 0; row < _rows; row++)
			{
				if (row > 0)
					sb.Append("\r\n");
				sb.Append(LineText(_screen[row]));
			}
			return sb.ToString();
		}

		// the text of a line without trailing spaces
		internal static string LineText(Cell[] line)
		{
			char[] chars = new char[line.Length];
			for (int i = 0; i < line.Length; i++)
				chars[i] = line[i].Char;
			return new string(chars).TrimEnd(' ');
		}

		private static Cell[][] NewLines(int rows, int columns)
		{
			Cell[][] lines = new Cell[rows][];
			for (int i = 0; i < rows; i++)
				lines[i] = NewLine(columns);
			return lines;
		}

		private static Cell[] NewLine(int columns)
		{
			Cell[] line = new Cell[columns];
			Cell blank = Blank(new Cell { Background = -1 });
			for (int i = 0; i < columns; i++)
				line[i] = blank;
			return line;
		}

		// returns the cell shown at a cell of the view
		internal Cell GetViewCell(int column, int row)
		{
			Cell[] line = row < _scrollBack ? _history[_history.Count - _scrollBack + row] : _screen[row - _scrollBack];
			return line[column];
		}

		// a blank cell with the background of the given attribute
		private static Cell Blank(Cell attribute)
		{
			Cell c = new Cell();
			c.Char = ' ';
			c.Foreground = -1;
			c.Background = attribute.Background;
			return c;
		}
	}
}

/*
 * The screen model of a terminal: a grid of cells with their colours and attributes, the normal
 * and the alternate buffer, the history of lines scrolled off the top, the view scrolled back into
 * that history, and the selection. Rows of the view count from its top; with the view scrolled back
 * n lines, view row r shows history line Count - n + r while r < n, and screen row r - n after.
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

	// one character cell; a colour index of -1 is the scheme's default colour
	internal struct Cell
	{
		public char Char;
		public sbyte Foreground;
		public sbyte Background;
		public CellAttributes Attributes;
	}

	internal partial class CCwPSSZ : bEktWr
	{
		// screen rows of the current buffer, and the normal and alternate buffers
		private Cell[][] _screen;
		private Cell[][] _normal;
		private Cell[][] _alternate;
		private AkrgKKZ _bufferMode;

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
		private AQWjGGZ _updateLevel = AQWjGGZ.None;
		private int _updateDepth;
		private bool _disposed;

		public CCwPSSZ(int width, int height)
		{
			throw new NotImplementedException();
		}

		public int BpXbGj { get { return _columns; } }
		public int byGiNX { get { return _rows; } }
		public int birdcm { get { return _historyMax; } set { throw new NotImplementedException(); } }
		public int TXSAf { get { return _history.Count; } }
		public int CapZRRZ { get { return _scrollBack; } }
		public void cFHaqSZ(int count) { throw new NotImplementedException(); }
		public void cENdMd(int columns, int rows) { throw new NotImplementedException(); }
		public void AguntyZ(TerminalOptions options) { _options = options; }
		public TerminalPalette nsVZRZ { get { return _palette; } set { throw new NotImplementedException(); } }
		public Color cxvPAA { get { throw new NotImplementedException(); } }
		public void BztwJsZ(Point start, Point end, bool block) { throw new NotImplementedException(); }
		public void BztwJsZ(Point at, bool block) { throw new NotImplementedException(); }
		public string bYrwAwZ() { throw new NotImplementedException(); }
		public void czwXoOZ() { _disposed = true; }
		internal virtual void bQTvceZ() { }
		internal virtual void BjeZCe(int left, int top, int width, int height) { }
		internal virtual void cNTTMY() { }
		internal virtual void AdlkelZ(int xFrom, int yFrom, int width, int height, int xTo, int yTo) { }
		internal virtual void AAjYIz(int xFrom, int yFrom, int width, int height) { }
		public virtual void cfYITP(int columns, int rows) { }
		public override string ToString() { throw new NotImplementedException(); }

		public int cYRlxwZbEktWrcrWEavZ { get { return _cursorColumn; } set { throw new NotImplementedException(); } }
		public int cYRlxwZbEktWrChsVEL { get { return _cursorRow; } set { throw new NotImplementedException(); } }
		public ConsoleUnderline cYRlxwZbEktWrcxVSkt { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public CbfEIqZ cYRlxwZbEktWrBEvWUUZ { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public BHHTRVZ cYRlxwZbEktWrbnGJBwZ { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool cYRlxwZbEktWrcQKssf { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool cYRlxwZbEktWrlCvNnZ { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public int cYRlxwZbEktWrBpXbGj { get { return _columns; } }
		public int cYRlxwZbEktWrbyGiNX { get { return _rows; } }
		public int cYRlxwZbEktWrbLWsjDZ { get { return _attribute.Foreground; } }
		public int cYRlxwZbEktWrAAnerBZ { get { return _attribute.Background; } }
		public int cYRlxwZbEktWrCqJPZM { get { return _regionTop; } }
		public int cYRlxwZbEktWrbPYaKY { get { return _regionBottom; } }
		public void lOKzt(int column, int row) { throw new NotImplementedException(); }
		public void bfwNkVZ(int column, int row) { throw new NotImplementedException(); }
		public void ByklbC(string text) { throw new NotImplementedException(); }
		public void AydqFdZ(int left, int top, int right, int bottom) { throw new NotImplementedException(); }
		public void luCsnZ(int left, int top, int right, int bottom, int targetLeft, int targetTop) { throw new NotImplementedException(); }
		public void APypHG(bool enabled) { throw new NotImplementedException(); }
		public void NgllG(AkrgKKZ mode, bool clear) { throw new NotImplementedException(); }
		public void bNVhrT(AQWjGGZ level) { throw new NotImplementedException(); }
		public void biAeXvZ() { throw new NotImplementedException(); }
		public void bQTEOi(int first, int second) { throw new NotImplementedException(); }

		// returns the cell shown at a cell of the view
		internal Cell GetViewCell(int column, int row)
		{
			Cell[] line = row < _scrollBack ? _history[_history.Count - _scrollBack + row] : _screen[row - _scrollBack];
			return column < line.Length ? line[column] : Blank(_attribute);
		}

		// whether a cell of the view is selected
		internal bool IsSelected(int column, int row)
		{
			throw new NotImplementedException();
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

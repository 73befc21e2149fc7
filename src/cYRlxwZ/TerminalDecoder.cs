/*
 * The decoder: reads received text and drives the console with it, for ANSI/VT100/xterm, VT52 and
 * Wyse60 terminals. The parser state is kept between calls, so a sequence may arrive in pieces.
 */
using System;
using System.Globalization;
using System.Text;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	internal class TerminalDecoder : ITerminalDecoder
	{
		// parser states
		private enum State
		{
			Ground,
			Escape,
			/// <summary>
			/// Entered after ESC [; collects parameters, a private prefix and an intermediate until
			/// a final character arrives.
			/// </summary>
			Csi,
			/// <summary>
			/// Collects a fixed count of argument characters for the command chosen by Collect.
			/// </summary>
			Arguments,
			/// <summary>
			/// Skips the body of a string introduced by ESC ], P, X, ^ or _.
			/// </summary>
			String
		}

		// a saved cursor: position and attribute
		private struct SavedCursor
		{
			public int Column, Row, Foreground, Background;
			public ConsoleUnderline Underline;
			public ConsoleIntensity Intensity;
			public ConsoleBlink Blink;
			public bool Inverse, Italic;
		}

		private const char ESC = '\x1b';

		private readonly TerminalProcessor _processor;
		private readonly IConsole _console;
		private TerminalOptions _options;

		private State _state;

		// text waiting to be written, and the stripped text of the current call
		private readonly StringBuilder _text = new StringBuilder();
		private readonly StringBuilder _stripped = new StringBuilder();
		/// <summary>
		/// Repeated by CSI b. It starts as a space, so a repeat before any output writes spaces.
		/// </summary>
		private char _lastChar = ' ';

		// control sequence: private prefix, parameters (-1 = default), intermediate character
		private char _prefix;
		private char _intermediate;
		/// <summary>
		/// Holds sixteen slots. Once all are used, further separators are ignored and later digits
		/// build the last slot.
		/// </summary>
		private readonly int[] _params = new int[16];
		private int _paramCount;

		// a command collecting its argument characters
		private char _command;
		private int _argumentsNeeded;
		private readonly StringBuilder _arguments = new StringBuilder();

		// tab stops (columns are fewer than 1024)
		private readonly bool[] _tabs = new bool[1024];

		/// <summary>
		/// Serves ESC 7/8, CSI s/u and mode 1048.
		/// </summary>
		private SavedCursor _saved;
		/// <summary>
		/// Kept apart for mode 1049, so switching screens doesn't overwrite the slot used by ESC 7.
		/// </summary>
		private SavedCursor _savedAlternate;
		private bool _insert;
		private bool _vt52;
		/// <summary>
		/// A bit set built by DEC modes 1000 to 1003 and read by the processor when it reports
		/// mouse events.
		/// </summary>
		private MouseMode _mouse;

		// the wrap mode given back when the remote turns wrapping on again
		private AutoWrapMode _wrap = AutoWrapMode.On;

		// columns asked for by CSI n $ |, applied with the rows of CSI n * |
		private int _columns;

		public TerminalDecoder(TerminalProcessor processor, IConsole console)
		{
			_processor = processor;
			_console = console;
			// Tab stops start at every eighth column.
			ResetTabs();
		}

		public TerminalOptions Options
		{
			get { return _options; }
			set { _options = value; }
		}

		public MouseMode MouseMode
		{
			get { return _mouse; }
		}

		public bool InEscapeSequence
		{
			get { return _state != State.Ground; }
		}

		public string SizeSequences
		{
			// Emits the pair that Csi reads back. The $| sequence stores the column count and the
			// *| sequence applies it together with the row count. The processor writes this to a
			// newly attached recorder.
			get { return string.Format(CultureInfo.InvariantCulture, "\x1b[{0}$|\x1b[{1}*|", Columns, Rows); }
		}

		private int Columns { get { return _console.Columns; } }
		private int Rows { get { return _console.Rows; } }
		private int Column { get { return _console.CursorColumn; } }
		private int Row { get { return _console.CursorRow; } }
		/// <summary>
		/// Reads _options, which the processor's Options setter assigns right after construction.
		/// </summary>
		private bool Wyse { get { return _options.TerminalType == TerminalType.Wyse60; } }

		/// <summary>
		/// Decodes received text onto the console.
		/// </summary>
		/// <param name="message">The received text.</param>
		public void Decode(StringBuilder message)
		{
			string data = message.ToString();
			// The raw text is handed on before parsing, whatever sequences it holds.
			_processor.AppendRawData(data);

			for (int i = 0; i < data.Length; i++)
			{
				char c = data[i];
				// Printable characters in Ground state are batched into one console write. Any
				// other character flushes the batch first, so text and control effects keep their
				// order.
				if (_state == State.Ground && IsPrintable(c))
				{
					_text.Append(c);
					_stripped.Append(c);
					continue;
				}

				Flush();
				Eat(c);
			}

			// Hands this call's stripped text to the processor once: printable characters plus
			// tab, CR and LF.
			Flush();
			if (_stripped.Length > 0)
			{
				_processor.AppendStrippedData(_stripped.ToString());
				_stripped.Length = 0;
			}
		}

		private static bool IsPrintable(char c)
		{
			// Excludes C0 controls, DEL and the C1 range 0x80 to 0x9F. 'é' (0xE9) is printable,
			// while 0x85 goes to Eat, where Control ignores it.
			return c >= ' ' && (c < '\x7f' || c >= '\xa0');
		}

		// writes the waiting text at the cursor
		private void Flush()
		{
			if (_text.Length == 0)
				return;

			// In insert mode, existing cells shift right by the batch length before the batch is
			// written.
			if (_insert)
				InsertChars(_text.Length);

			_lastChar = _text[_text.Length - 1];
			_console.Write(_text.ToString());
			_text.Length = 0;
		}

		private void Eat(char c)
		{
			switch (_state)
			{
				case State.Ground:
					Control(c);
					break;

				case State.Escape:
					// State returns to Ground before dispatch, so a handler can switch to Csi,
					// String or Arguments.
					_state = State.Ground;
					// A control character after ESC is executed, so ESC ESC restarts the escape.
					if (c < ' ')
						Control(c);
					else if (Wyse)
						WyseEscape(c);
					else if (_vt52)
						Vt52Escape(c);
					else
						AnsiEscape(c);
					break;

				case State.Csi:
					if (c < ' ')
						Control(c);
					else if (c >= '0' && c <= '9')
						_params[_paramCount - 1] = Math.Min(Math.Max(0, _params[_paramCount - 1]) * 10 + c - '0', 65535);
					else if (c == ';' || c == ':')
					{
						if (_paramCount < _params.Length)
							_params[_paramCount++] = -1;
					}
					else if (c >= '<' && c <= '?')
						_prefix = c;
					else if (c < '0')
						_intermediate = c;
					else
					{
						// Anything from '@' up is the final character.
						_state = State.Ground;
						Csi(c);
					}
					break;

				case State.Arguments:
					// Every character, control characters included, counts toward the needed
					// argument count.
					_arguments.Append(c);
					if (_arguments.Length == _argumentsNeeded)
					{
						_state = State.Ground;
						Command(_command, _arguments.ToString());
					}
					break;

				case State.String:
					// With ESC \, the '\' that follows ESC matches no case and is dropped.
					if (c == '\x07' || c == '\x18' || c == '\x1a')
						_state = State.Ground;
					else if (c == ESC)
						_state = State.Escape;
					break;
			}
		}

		// C0 controls
		private void Control(char c)
		{
			switch (c)
			{
				case ESC:
					_state = State.Escape;
					return;

				// CAN and SUB cancel any sequence in progress. In Wyse mode, SUB also clears the
				// screen and homes the cursor.
				case '\x18':
				case '\x1a':
					_state = State.Ground;
					if (c == '\x1a' && Wyse)
						ClearScreen();
					return;

				// Backspace, VT and FF are not added to the stripped text.
				case '\b':
					MoveTo(Column - 1, Row);
					return;

				case '\t':
					_stripped.Append(c);
					Tab(1);
					return;

				case '\r':
					_stripped.Append(c);
					MoveTo(0, Row);
					return;

				case '\n':
					_stripped.Append(c);
					LineFeed();
					return;

				// Wyse60 treats VT as cursor up and FF as cursor right. Every other terminal type
				// treats both as a line feed.
				case '\v':
				case '\f':
					if (!Wyse)
						LineFeed();
					else if (c == '\v')
						MoveTo(Column, Row - 1);
					else
						MoveTo(Column + 1, Row);
					return;

				case '\x1e':
					if (Wyse)
						MoveTo(0, 0);
					return;
			}
		}

		// starts collecting the argument characters of a command
		private void Collect(char command, int count)
		{
			_command = command;
			_argumentsNeeded = count;
			_arguments.Length = 0;
			_state = State.Arguments;
		}

		// ESC sequences of ANSI/VT100/xterm
		private void AnsiEscape(char c)
		{
			// The one character after the intermediate is swallowed through Arguments, and Command
			// ignores command '\0', so ESC ( B changes nothing.
			if (c < '0')
			{
				// charset designations and other sequences with an intermediate character
				Collect('\0', 1);
				return;
			}

			switch (c)
			{
				// A CSI starts with one parameter slot holding -1, the default.
				case '[':
					_prefix = '\0';
					_intermediate = '\0';
					_params[0] = -1;
					_paramCount = 1;
					_state = State.Csi;
					break;
				case ']':
				case 'P':
				case 'X':
				case '^':
				case '_':
					_state = State.String;
					break;
				case '7':
					Save(ref _saved);
					break;
				case '8':
					Restore(_saved);
					break;
				case 'D':
					LineFeed();
					break;
				case 'E':
					MoveTo(0, Row);
					LineFeed();
					break;
				case 'M':
					ReverseIndex();
					break;
				case 'H':
					// Sets a tab stop at the cursor column.
					_tabs[Column] = true;
					break;
				case 'Z':
					Answer("\x1b[?1;2c");
					break;
				case 'c':
					Reset();
					break;
			}
		}

		// ESC sequences of VT52 mode
		private void Vt52Escape(char c)
		{
			switch (c)
			{
				case 'A':
					MoveTo(Column, Row - 1);
					break;
				case 'B':
					MoveTo(Column, Row + 1);
					break;
				case 'C':
					MoveTo(Column + 1, Row);
					break;
				case 'D':
					MoveTo(Column - 1, Row);
					break;
				case 'H':
					MoveTo(0, 0);
					break;
				case 'I':
					ReverseIndex();
					break;
				case 'J':
					EraseDisplay(0);
					break;
				case 'K':
					EraseLine(0);
					break;
				case 'Y':
					// Takes a row character and a column character; Command applies them.
					Collect('Y', 2);
					break;
				case 'Z':
					Answer("\x1b/Z");
					break;
				case '<':
					Vt52(false);
					break;
			}
		}

		// ESC sequences of Wyse60
		private void WyseEscape(char c)
		{
			switch (c)
			{
				case '=':
				case 'A':
					// ESC = takes row then column, like VT52 ESC Y. The two arguments of ESC A are
					// collected, but Command ignores them.
					Collect(c, 2);
					break;
				case 'G':
				case '`':
				case 'H':
				case 'c':
				case 'd':
				case 'e':
				case 'w':
				case '~':
					// Command acts only on G and `. The rest are collected so that their argument
					// character isn't printed.
					Collect(c, 1);
					break;
				case '*':
				case '+':
				case ':':
				case ';':
					ClearScreen();
					break;
				case 'T':
				case 't':
					EraseLine(0);
					break;
				case 'Y':
				case 'y':
					EraseDisplay(0);
					break;
				case 'E':
					// ESC E inserts a line by scrolling down from the cursor row to the region
					// bottom; ESC R deletes one the same way.
					ScrollDown(Row, _console.RegionBottom, 1);
					break;
				case 'R':
					ScrollUp(Row, _console.RegionBottom, 1);
					break;
				case 'Q':
					InsertChars(1);
					break;
				case 'W':
					DeleteChars(1);
					break;
				case 'j':
					ReverseIndex();
					break;
				case '{':
					MoveTo(0, 0);
					break;
				case 'q':
				case 'r':
					_insert = c == 'q';
					break;
			}
		}

		// commands with argument characters
		private void Command(char command, string arguments)
		{
			switch (command)
			{
				case 'Y':
				case '=':
					// Arguments are offset by a space, row first: ESC Y then '%' and '(' moves to
					// row 5, column 8.
					MoveTo(arguments[1] - ' ', arguments[0] - ' ');
					break;

				case 'G':
					// Wyse attribute: 2 blink, 4 reverse, 8 underline, 0x40 dim
					int a = arguments[0];
					// Every attribute is set, not merely added. '4' (0x34) has only bit 4 among
					// those tested, so it sets inverse and clears blink, underline and dim.
					_console.Blink = (a & 2) != 0 ? ConsoleBlink.Slow : ConsoleBlink.None;
					_console.Inverse = (a & 4) != 0;
					_console.Underline = (a & 8) != 0 ? ConsoleUnderline.Single : ConsoleUnderline.None;
					_console.Intensity = (a & 0x40) != 0 ? ConsoleIntensity.Faint : ConsoleIntensity.Normal;
					break;

				case '`':
					// Any other character leaves cursor visibility unchanged.
					if (arguments[0] == '0' || arguments[0] == '1')
						_console.ShowCursor(arguments[0] == '1');
					break;
			}
		}

		// returns a parameter of the control sequence, or the default when it is missing or zero
		private int Arg(int index, int defaultValue)
		{
			// Zero counts as missing, so CSI 0 A moves up one row, just like CSI A.
			return index < _paramCount && _params[index] > 0 ? _params[index] : defaultValue;
		}

		// control sequences
		private void Csi(char c)
		{
			int n = Arg(0, 1);
			int column = Column;
			int row = Row;
			int top = _console.RegionTop;
			int bottom = _console.RegionBottom;

			// These two cases are checked before the intermediate filter below, which drops every
			// other sequence that has an intermediate.
			if (c == '|' && _intermediate == '$')
			{
				_columns = Arg(0, Columns);
				return;
			}

			if (c == '|' && _intermediate == '*')
			{
				// A column count from an earlier $| is used once and then cleared. Without one,
				// the current column count stays.
				_console.RemoteResize(_columns > 0 ? _columns : Columns, Arg(0, Rows));
				_columns = 0;
				return;
			}

			if (_intermediate != '\0')
				return;

			if (_prefix == '?')
			{
				// Each listed mode is set or reset, so CSI ? 1049;25 h applies both.
				if (c == 'h' || c == 'l')
				{
					for (int i = 0; i < _paramCount; i++)
						Mode(_params[i], c == 'h');
				}
				return;
			}

			if (_prefix != '\0')
				return;

			switch (c)
			{
				case 'A':
					// Up stops at the top margin when the cursor is at or below it, otherwise at
					// row 0. With top 5, row 7 and n 10, the result is max(-3, 5) = 5.
					MoveTo(column, Math.Max(row - n, row >= top ? top : 0));
					break;
				case 'B':
					// Down mirrors up, stopping at the bottom margin or the last row.
					MoveTo(column, Math.Min(row + n, row <= bottom ? bottom : Rows - 1));
					break;
				case 'C':
					MoveTo(column + n, row);
					break;
				case 'D':
					MoveTo(column - n, row);
					break;
				case 'E':
					MoveTo(0, Math.Min(row + n, row <= bottom ? bottom : Rows - 1));
					break;
				case 'F':
					MoveTo(0, Math.Max(row - n, row >= top ? top : 0));
					break;
				case 'G':
				case '`':
					MoveTo(n - 1, row);
					break;
				case 'd':
					MoveTo(column, n - 1);
					break;
				case 'H':
				case 'f':
					// Row comes first and both are 1-based: CSI 3;7 H goes to row 2, column 6.
					MoveTo(Arg(1, 1) - 1, n - 1);
					break;
				case 'I':
					Tab(n);
					break;
				case 'Z':
					BackTab(n);
					break;
				case 'J':
					EraseDisplay(Arg(0, 0));
					break;
				case 'K':
					EraseLine(Arg(0, 0));
					break;
				case 'X':
					// Erases n cells from the cursor, clipped at the right edge.
					Erase(column, row, Math.Min(column + n, Columns) - 1, row);
					break;
				case '@':
					InsertChars(n);
					break;
				case 'P':
					DeleteChars(n);
					break;
				case 'L':
					// Line insert and delete act only when the cursor is inside the scroll region,
					// from its row to the region bottom.
					if (row >= top && row <= bottom)
						ScrollDown(row, bottom, n);
					break;
				case 'M':
					if (row >= top && row <= bottom)
						ScrollUp(row, bottom, n);
					break;
				case 'S':
					ScrollUp(top, bottom, n);
					break;
				case 'T':
					if (_paramCount == 1)
						ScrollDown(top, bottom, n);
					break;
				case 'b':
					// Repeats the last written character n times, capped at one screenful. Going
					// through Flush means insert mode and _lastChar apply as usual.
					_text.Append(_lastChar, Math.Min(n, Columns * Rows));
					_stripped.Append(_lastChar, Math.Min(n, Columns * Rows));
					Flush();
					break;
				case 'm':
					// Sgr returns the last index it used, so i++ continues past any sub-parameters
					// it consumed.
					for (int i = 0; i < _paramCount; i++)
						i = Sgr(i);
					break;
				case 'r':
					// Rows are 1-based and the bottom is clamped to the screen. A pair whose top
					// isn't above its bottom is ignored; a valid one homes the cursor.
					top = n - 1;
					bottom = Math.Min(Arg(1, Rows), Rows) - 1;
					if (top < bottom)
					{
						_console.SetRegion(top, bottom);
						MoveTo(0, 0);
					}
					break;
				case 's':
					Save(ref _saved);
					break;
				case 'u':
					Restore(_saved);
					break;
				case 'n':
					// CSI 6 n reports a 1-based row;column, so the home cell gives ESC [1;1R.
					if (n == 5)
						Answer("\x1b[0n");
					else if (n == 6)
						Answer(string.Format(CultureInfo.InvariantCulture, "\x1b[{0};{1}R", row + 1, column + 1));
					break;
				case 'c':
					if (Arg(0, 0) == 0)
						Answer("\x1b[?1;2c");
					break;
				case 'g':
					if (Arg(0, 0) == 3)
						Array.Clear(_tabs, 0, _tabs.Length);
					else if (Arg(0, 0) == 0)
						_tabs[column] = false;
					break;
				case 'h':
				case 'l':
					if (Arg(0, 0) == 4)
						_insert = c == 'h';
					break;
				case 't':
					// CSI 8;rows;cols t; a missing or zero value keeps that dimension.
					if (Arg(0, 0) == 8)
						_console.RemoteResize(Arg(2, Columns), Arg(1, Rows));
					break;
			}
		}

		// applies the SGR parameter at an index; returns the index of the last parameter it used
		private int Sgr(int index)
		{
			// A missing parameter reads as 0, so a bare CSI m resets attributes.
			int p = Arg(index, 0);
			switch (p)
			{
				case 0:
					ResetAttribute();
					break;
				case 1:
				case 2:
				case 22:
					_console.Intensity = p == 22 ? ConsoleIntensity.Normal : (ConsoleIntensity)p;
					break;
				case 3:
				case 23:
					_console.Italic = p == 3;
					break;
				case 4:
				case 21:
				case 24:
					_console.Underline = p == 4 ? ConsoleUnderline.Single : p == 21 ? ConsoleUnderline.Double : ConsoleUnderline.None;
					break;
				case 5:
				case 6:
				case 25:
					_console.Blink = p == 5 ? ConsoleBlink.Slow : p == 6 ? ConsoleBlink.Rapid : ConsoleBlink.None;
					break;
				case 7:
				case 27:
					_console.Inverse = p == 7;
					break;
				// 38;5;n returns index+2 and 38;2;r;g;b returns index+4, so params 38,5,196 end at
				// index 2. Any other form skips one parameter.
				case 38:
				case 48:
					// extended colors: their arguments are consumed
					return index + (Arg(index + 1, 0) == 5 ? 2 : Arg(index + 1, 0) == 2 ? 4 : 1);
				case 39:
					_console.SetColors(-1, _console.Background);
					break;
				case 49:
					_console.SetColors(_console.Foreground, -1);
					break;
				default:
					// Bright colors map to 8 to 15: 90 gives 8 and 97 gives 15.
					if (p >= 30 && p <= 37)
						_console.SetColors(p - 30, _console.Background);
					else if (p >= 90 && p <= 97)
						_console.SetColors(p - 82, _console.Background);
					else if (p >= 40 && p <= 47)
						_console.SetColors(_console.Foreground, p - 40);
					else if (p >= 100 && p <= 107)
						_console.SetColors(_console.Foreground, p - 92);
					break;
			}
			return index;
		}

		// DEC private modes
		private void Mode(int mode, bool set)
		{
			switch (mode)
			{
				case 1:
					_options.ApplicationCursorKeys = set;
					break;
				case 2:
					// Resetting mode 2 enters VT52; ESC < or a full reset leaves it.
					if (!set)
						Vt52(true);
					break;
				case 7:
					// the remote turns wrapping off and back on; the user's choice of On or Dos is kept
					if (set && _options.AutoWrapMode == AutoWrapMode.Off)
					{
						_options.AutoWrapMode = _wrap;
					}
					else if (!set && _options.AutoWrapMode != AutoWrapMode.Off)
					{
						_wrap = _options.AutoWrapMode;
						_options.AutoWrapMode = AutoWrapMode.Off;
					}
					break;
				case 25:
					_console.ShowCursor(set);
					break;
				case 47:
				case 1047:
					// The second argument is true only when setting 1047.
					_console.SwitchBuffer(set ? BufferMode.Alternate : BufferMode.Normal, set && mode == 1047);
					break;
				case 1048:
					if (set)
						Save(ref _saved);
					else
						Restore(_saved);
					break;
				case 1049:
					if (set)
					{
						// On leaving, the buffer switches back before the restore, so the cursor
						// lands on the normal screen.
						Save(ref _savedAlternate);
						_console.SwitchBuffer(BufferMode.Alternate, true);
					}
					else
					{
						_console.SwitchBuffer(BufferMode.Normal, false);
						Restore(_savedAlternate);
					}
					break;
				case 1000:
				case 1001:
				case 1002:
				case 1003:
					// Modes 1000 to 1003 map to bits 1, 2, 4 and 8.
					MouseMode flag = (MouseMode)(1 << (mode - 1000));
					_mouse = set ? _mouse | flag : _mouse & ~flag;
					break;
			}
		}

		// full reset
		private void Reset()
		{
			_options.ApplicationCursorKeys = false;
			Vt52(false);
			// Turns wrapping back on if the remote had turned it off.
			Mode(7, true);
			_console.SwitchBuffer(BufferMode.Normal, false);
			_console.ShowCursor(true);
			_console.SetRegion(0, Rows - 1);
			ResetAttribute();
			_insert = false;
			_mouse = 0;
			ResetTabs();
			ClearScreen();
		}

		// VT52 mode, which the remote sets for the encoder too
		private void Vt52(bool on)
		{
			_vt52 = on;
			_options.VT52Mode = on;
		}

		private void ResetAttribute()
		{
			_console.Underline = ConsoleUnderline.None;
			_console.Intensity = ConsoleIntensity.Normal;
			_console.Blink = ConsoleBlink.None;
			_console.Inverse = false;
			_console.Italic = false;
			_console.SetColors(-1, -1);
		}

		private void ResetTabs()
		{
			for (int i = 0; i < _tabs.Length; i++)
				_tabs[i] = i > 0 && i % 8 == 0;
		}

		private void Answer(string answer)
		{
			// Sends replies with local_echo false, so they are never echoed into the decoder.
			_processor.Send(answer, false);
		}

		private void Save(ref SavedCursor saved)
		{
			saved.Column = Column;
			saved.Row = Row;
			saved.Foreground = _console.Foreground;
			saved.Background = _console.Background;
			saved.Underline = _console.Underline;
			saved.Intensity = _console.Intensity;
			saved.Blink = _console.Blink;
			saved.Inverse = _console.Inverse;
			saved.Italic = _console.Italic;
		}

		private void Restore(SavedCursor saved)
		{
			_console.SetColors(saved.Foreground, saved.Background);
			_console.Underline = saved.Underline;
			_console.Intensity = saved.Intensity;
			_console.Blink = saved.Blink;
			_console.Inverse = saved.Inverse;
			_console.Italic = saved.Italic;
			MoveTo(saved.Column, saved.Row);
		}

		private void MoveTo(int column, int row)
		{
			_console.MoveCursor(column, row);
		}

		private void Tab(int count)
		{
			int column = Column;
			// Stops at the last column even with stops left. From column 3, one tab reaches 8;
			// with no stop beyond the cursor, it lands on Columns - 1.
			while (count > 0 && column < Columns - 1)
			{
				column++;
				if (_tabs[column])
					count--;
			}
			MoveTo(column, Row);
		}

		private void BackTab(int count)
		{
			int column = Column;
			// Column 0 has no stop, so from column 5 with the default stops the loop runs out at
			// 0.
			while (count > 0 && column > 0)
			{
				column--;
				if (_tabs[column])
					count--;
			}
			MoveTo(column, Row);
		}

		private void LineFeed()
		{
			int row = Row;
			// Only the region's bottom row scrolls. Below the region, the cursor just moves down.
			if (row == _console.RegionBottom)
				ScrollUp(_console.RegionTop, row, 1);
			else
				MoveTo(Column, row + 1);
		}

		private void ReverseIndex()
		{
			int row = Row;
			if (row == _console.RegionTop)
				ScrollDown(row, _console.RegionBottom, 1);
			else
				MoveTo(Column, row - 1);
		}

		private void ClearScreen()
		{
			EraseDisplay(2);
			MoveTo(0, 0);
		}

		private void EraseDisplay(int mode)
		{
			int column = Column;
			int row = Row;
			int last = Columns - 1;
			switch (mode)
			{
				// Mode 0 erases from the cursor to the end, mode 1 from the start through the
				// cursor inclusive, and mode 2 everything. On row 0, the first block of mode 1 is
				// empty.
				case 0:
					Erase(column, row, last, row);
					Erase(0, row + 1, last, Rows - 1);
					break;
				case 1:
					Erase(0, 0, last, row - 1);
					Erase(0, row, column, row);
					break;
				case 2:
					Erase(0, 0, last, Rows - 1);
					break;
			}
		}

		private void EraseLine(int mode)
		{
			int column = Column;
			int row = Row;
			switch (mode)
			{
				case 0:
					Erase(column, row, Columns - 1, row);
					break;
				case 1:
					Erase(0, row, column, row);
					break;
				case 2:
					Erase(0, row, Columns - 1, row);
					break;
			}
		}

		private void InsertChars(int count)
		{
			int column = Column;
			int row = Row;
			// With 80 columns, column 10 and count 3, cells 10..76 move to 13 and cells 10..12 are
			// erased.
			count = Math.Min(count, Columns - column);
			Move(column, row, Columns - 1 - count, row, column + count, row);
			Erase(column, row, column + count - 1, row);
		}

		private void DeleteChars(int count)
		{
			int column = Column;
			int row = Row;
			// With 80 columns, column 10 and count 3, cells 13..79 move to 10 and cells 77..79 are
			// erased.
			count = Math.Min(count, Columns - column);
			Move(column + count, row, Columns - 1, row, column, row);
			Erase(Columns - count, row, Columns - 1, row);
		}

		// scrolls rows top..bottom up by count lines
		private void ScrollUp(int top, int bottom, int count)
		{
			// Count is capped at the region height, so a larger n clears the whole region. With
			// rows 0..23 and count 1, rows 1..23 move to 0 and row 23 is erased.
			count = Math.Min(count, bottom - top + 1);
			Move(0, top + count, Columns - 1, bottom, 0, top);
			Erase(0, bottom - count + 1, Columns - 1, bottom);
		}

		// scrolls rows top..bottom down by count lines
		private void ScrollDown(int top, int bottom, int count)
		{
			// With rows 0..23 and count 1, rows 0..22 move to row 1 and row 0 is erased.
			count = Math.Min(count, bottom - top + 1);
			Move(0, top, Columns - 1, bottom - count, 0, top + count);
			Erase(0, top, Columns - 1, top + count - 1);
		}

		// moves a block of cells, corners inclusive; the console skips an empty block
		private void Move(int left, int top, int right, int bottom, int x, int y)
		{
			_console.Move(left, top, right, bottom, x, y);
		}

		// erases a block of cells, corners inclusive; the console skips an empty block
		private void Erase(int left, int top, int right, int bottom)
		{
			_console.Erase(left, top, right, bottom);
		}
	}
}

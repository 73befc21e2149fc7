/*
 * Tests the escape-sequence decoder on small screens. Decode writes each input to a fresh 10 x 4
 * VirtualTerminal twice, once whole and once one character at a time, and requires both screens to
 * match, so every sequence must decode the same when it is split at any point. Expected screens
 * list rows joined by '|', each row without trailing blanks. Tests on attributes, history and
 * mouse mode drive a TerminalProcessor over a TerminalConsole directly and read single cells or
 * the processor's state.
 */
using System.Text;
using cYRlxwZ;
using Rebex.TerminalEmulation;
using Xunit;

namespace Tests
{
	public class DecoderTests
	{
		// three filled rows of a 10 x 4 screen
		private const string P = "abcde\r\nfghij\r\nklmno";

		// decodes the input whole and split into single characters; returns the screen, rows joined by '|'
		private static string Decode(string input, TerminalType type = TerminalType.Ansi)
		{
			// Holds the screen from the whole-input run; the run with split input must give the
			// same text.
			string whole = null;
			for (int split = 0; split < 2; split++)
			{
				VirtualTerminal vt = new VirtualTerminal(10, 4);
				vt.Options.TerminalType = type;
				if (split == 0)
					vt.Screen.WriteToTerminal(input);
				else
					foreach (char c in input)
						vt.Screen.WriteToTerminal(c.ToString());
				// Rows come out separated by CRLF. For "ab\nc", LF moves down without returning to
				// the start of the line, so 'c' lands at column 2 of row 1: "ab|  c||".
				string screen = vt.Screen.ToString().Replace("\r\n", "|");
				Assert.True(whole == null || whole == screen, "split input gave " + screen);
				whole = screen;
			}
			return whole;
		}

		[Theory]
		// C0 controls
		[InlineData("ab\rc", "cb|||")]
		[InlineData("ab\nc", "ab|  c||")]
		[InlineData("abc\b\bX", "aXc|||")]
		[InlineData("\u000e\u000fa\u0007\u000b\u000cb", "a|| b|")]
		// tabs: default stops, clear all, set, clear one, back tab
		[InlineData("a\tb", "a       b|||")]
		[InlineData("\u001b[3g\tX", "         X|||")]
		[InlineData("\u001b[4G\u001bH\r\tX", "   X|||")]
		[InlineData("\u001b[9G\u001b[g\r\tX", "         X|||")]
		[InlineData("\u001b[10G\u001b[ZX", "        X|||")]
		// cursor moves
		[InlineData("\u001b[2;3HX", "|  X||")]
		[InlineData("\u001b[3;1fX\u001b[AY", "| Y|X|")]
		[InlineData("\u001b[3BX\u001b[2AY", "| Y||X")]
		[InlineData("\u001b[5CX\u001b[3DY", "   Y X|||")]
		[InlineData("\u001b[2EX\u001b[FY", "|Y|X|")]
		[InlineData("\u001b[4GX\u001b[2`Y\u001b[3dZ", " Y X||  Z|")]
		[InlineData("\u001b[0;0HX\u001b[99;99HY", "X|||         Y")]
		// erasing
		[InlineData(P + "\u001b[2;3H\u001b[J", "abcde|fg||")]
		[InlineData(P + "\u001b[2;3H\u001b[1J", "|   ij|klmno|")]
		[InlineData(P + "\u001b[2J", "|||")]
		[InlineData(P + "\u001b[2;3H\u001b[K", "abcde|fg|klmno|")]
		[InlineData(P + "\u001b[2;3H\u001b[1K", "abcde|   ij|klmno|")]
		[InlineData(P + "\u001b[2;3H\u001b[2K", "abcde||klmno|")]
		[InlineData(P + "\u001b[2;2H\u001b[2X", "abcde|f  ij|klmno|")]
		// inserting and deleting characters and lines, insert mode, repeat
		[InlineData(P + "\u001b[2;2H\u001b[2@", "abcde|f  ghij|klmno|")]
		[InlineData(P + "\u001b[2;2H\u001b[2P", "abcde|fij|klmno|")]
		[InlineData(P + "\u001b[2;1H\u001b[L", "abcde||fghij|klmno")]
		[InlineData(P + "\u001b[2;1H\u001b[M", "abcde|klmno||")]
		[InlineData(P + "\u001b[1;2H\u001b[4hXY\u001b[4lZ", "aXYZcde|fghij|klmno|")]
		[InlineData("x\u001b[3b", "xxxx|||")]
		// scrolling, scroll region, index, reverse index, next line
		[InlineData(P + "\u001b[S", "fghij|klmno||")]
		[InlineData(P + "\u001b[T", "|abcde|fghij|klmno")]
		[InlineData(P + "\u001b[2;3r\u001b[3;1H\nX", "abcde|klmno|X|")]
		[InlineData(P + "\u001b[2;3r\u001b[2;1H\u001bMX", "abcde|X|fghij|")]
		[InlineData(P + "\u001b[H\u001bM", "|abcde|fghij|klmno")]
		[InlineData(P + "\u001b[1;3H\u001bDX", "abcde|fgXij|klmno|")]
		[InlineData(P + "\u001b[1;3H\u001bEX", "abcde|Xghij|klmno|")]
		// alternate buffer
		[InlineData("ab\u001b[?1049hXY\u001b[?1049lc", "abc|||")]
		[InlineData("ab\u001b[?47hX\u001b[2J\u001b[?47lc", "ab c|||")]
		[InlineData("ab\u001b[?47hX\u001b[?47l\u001b[?1047h", "|||")]
		// save and restore the cursor
		[InlineData("\u001b[2;3H\u001b7\u001b[HA\u001b8B", "A|  B||")]
		[InlineData("\u001b[2;3H\u001b[s\u001b[HA\u001b[uB", "A|  B||")]
		// full reset
		[InlineData(P + "\u001b[2;3r\u001b[4h\u001bcX\u001b[4;1H\nY", "|||Y")]
		// sequences consumed whole
		[InlineData("a\u001b]0;title\u0007b\u001b]2;t\u001b\\c", "abc|||")]
		[InlineData("a\u001bP1$r\u001b\\b\u001b(0c\u001b#8d", "abcd|||")]
		[InlineData("a\u001b[38;5;100mb\u001b[>c\u001b[1;2~c\u001b[?1049;5$pd", "abcd|||")]
		[InlineData("a\u001b[1\u0018b\u001b[37;40]c", "abc|||")]
		// VT52 mode
		[InlineData("\u001b[?2l\u001bY\"%X\u001bAY\u001b<\u001b[HZ", "Z|      Y|     X|")]
		[InlineData(P + "\u001b[?2l\u001bH\u001bC\u001bB\u001bK\u001bB\u001bJ", "abcde|f|k|")]
		[InlineData(P + "\u001b[?2l\u001bH\u001bI\u001bB\u001bC\u001bC\u001bDX", "|aXcde|fghij|klmno")]
		public void DecodesOntoScreen(string input, string screen)
		{
			// In VT52 mode ESC Y takes the row and column each plus 32: '"' (34) is row 2 and '%'
			// (37) is column 5, both counted from 0. ESC < returns to ANSI, so the ESC [ H that
			// follows works again.
			Assert.Equal(screen, Decode(input));
		}

		/// <summary>
		/// Wyse 60 cases. ESC = addresses the cursor with row and column plus 32, like ESC Y in
		/// VT52. In the second case, VT moves up (staying on row 0), FF moves right, BS moves left
		/// and RS homes the cursor: "ab", three FFs to column 5, "X", two BSs back to column 4,
		/// "Y", so 'W' at home gives "Wb  YX". The last case checks that sequences with argument
		/// bytes are consumed without printing them.
		/// </summary>
		[Theory]
		[InlineData("\u001b=\"%X", "||     X|")]
		[InlineData("ab\u000b\u000c\u000c\u000cX\u0008\u0008Y\u000d\u000aZ\u001eW", "Wb  YX|Z||")]
		[InlineData(P + "\u001b+X", "X|||")]
		[InlineData(P + "\u001b*", "|||")]
		[InlineData(P + "\u001a", "|||")]
		[InlineData(P + "\u001b=! \u001bT", "abcde||klmno|")]
		[InlineData(P + "\u001b=!\"\u001bt", "abcde|fg|klmno|")]
		[InlineData(P + "\u001b=!\"\u001bY", "abcde|fg||")]
		[InlineData(P + "\u001b=!\"\u001by", "abcde|fg||")]
		[InlineData(P + "\u001b=! \u001bE", "abcde||fghij|klmno")]
		[InlineData(P + "\u001b=! \u001bR", "abcde|klmno||")]
		[InlineData(P + "\u001b=!!\u001bQ", "abcde|f ghij|klmno|")]
		[InlineData(P + "\u001b=!!\u001bW", "abcde|fhij|klmno|")]
		[InlineData("a\u001bG4b\u001b`0c\u001bcDd\u001bA10e\u001bH\u0003f", "abcdef|||")]
		public void DecodesWyse60(string input, string screen)
		{
			Assert.Equal(screen, Decode(input, TerminalType.Wyse60));
		}

		/// <summary>
		/// Colours of -1 stand for the default. Bright colours map above 7: 97 gives foreground 15
		/// and 100 gives background 8. The parameters of 38;5 and 48;2 must be consumed whole, so
		/// the 31 and 42 after them still take effect. ESC 7 and ESC 8 save and restore attributes
		/// along with the cursor.
		/// </summary>
		[Theory]
		[InlineData("\u001b[1;4;5;7;3mX", (int)(CellAttributes.Bold | CellAttributes.Underline | CellAttributes.Blink | CellAttributes.Inverse | CellAttributes.Italic), -1, -1)]
		[InlineData("\u001b[1;4;5;7;3;22;24;25;27;23mX", (int)CellAttributes.None, -1, -1)]
		[InlineData("\u001b[1;2;21mX", (int)(CellAttributes.Faint | CellAttributes.DoubleUnderline), -1, -1)]
		[InlineData("\u001b[31;42mX", (int)CellAttributes.None, 1, 2)]
		[InlineData("\u001b[97;100mX", (int)CellAttributes.None, 15, 8)]
		[InlineData("\u001b[31;42;39;49mX", (int)CellAttributes.None, -1, -1)]
		[InlineData("\u001b[38;5;200;31;48;2;1;2;3;42mX", (int)CellAttributes.None, 1, 2)]
		[InlineData("\u001b[1;31;42m\u001b[mX", (int)CellAttributes.None, -1, -1)]
		[InlineData("\u001b[7;31m\u001b7\u001b[0m\u001b8X", (int)CellAttributes.Inverse, 1, -1)]
		public void SetsCellAttributes(string input, int attributes, int foreground, int background)
		{
			// Decodes without a VirtualTerminal, handing the processor's options to the console
			// before decoding.
			TerminalConsole console = new TerminalConsole(10, 4);
			TerminalProcessor processor = new TerminalProcessor(console);
			console.SetOptions(processor.Options);
			processor.Decode(new StringBuilder(input));
			Cell cell = console.GetViewCell(0, 0);
			Assert.Equal((CellAttributes)attributes, cell.Attributes);
			Assert.Equal(foreground, cell.Foreground);
			Assert.Equal(background, cell.Background);
		}

		/// <summary>
		/// In Wyse 60 mode, ESC G plus one attribute character sets the attributes of the text that
		/// follows; '0' returns to normal.
		/// </summary>
		[Theory]
		[InlineData("\u001bG4X", (int)CellAttributes.Inverse)]
		[InlineData("\u001bGtX", (int)(CellAttributes.Inverse | CellAttributes.Faint))]
		[InlineData("\u001bG:X", (int)(CellAttributes.Underline | CellAttributes.Blink))]
		[InlineData("\u001bG4\u001bG0X", (int)CellAttributes.None)]
		public void SetsWyse60Attributes(string input, int attributes)
		{
			TerminalConsole console = new TerminalConsole(10, 4);
			TerminalProcessor processor = new TerminalProcessor(console);
			console.SetOptions(processor.Options);
			processor.Options.TerminalType = TerminalType.Wyse60;
			processor.Decode(new StringBuilder(input));
			Assert.Equal((CellAttributes)attributes, console.GetViewCell(0, 0).Attributes);
		}

		[Theory]
		[InlineData(0)]
		[InlineData(2)]
		public void HistoryKeepsLinesScrolledOff(int capacity)
		{
			TerminalConsole console = new TerminalConsole(10, 2);
			console.HistoryMaxLength = capacity;
			TerminalProcessor processor = new TerminalProcessor(console);
			console.SetOptions(processor.Options);
			processor.Decode(new StringBuilder("1\r\n2\r\n3\r\n4\r\n5"));
			Assert.Equal(capacity, console.HistoryLength);
			console.SetScrollBack(capacity);
			Assert.Equal((char)('4' - capacity), console.GetViewCell(0, 0).Char);
		}

		/// <summary>
		/// Mouse mode flags combine across parameters, and resetting a mode clears it again.
		/// </summary>
		[Theory]
		[InlineData("\u001b[?1000h", (int)MouseMode.Normal)]
		[InlineData("\u001b[?1001h", (int)MouseMode.Hilite)]
		[InlineData("\u001b[?1000;1002h", (int)(MouseMode.Normal | MouseMode.ButtonEvent))]
		[InlineData("\u001b[?1003h\u001b[?1003l", 0)]
		public void SetsMouseMode(string input, int mode)
		{
			TerminalProcessor processor = new TerminalProcessor(new TerminalConsole(10, 4));
			processor.Decode(new StringBuilder(input));
			Assert.Equal((MouseMode)mode, processor.MouseMode);
		}

		/// <summary>
		/// ESC [ ?7 l and ESC [ ?7 h from the remote override the user's AutoWrapMode, except that
		/// Dos comes back after a reset followed by a set. With wrapping off, the 11th character
		/// overwrites the last column: "abcdefghiz".
		/// </summary>
		[Theory]
		[InlineData(AutoWrapMode.On, "\u001b[?7l", AutoWrapMode.Off, "abcdefghiz|||")]
		[InlineData(AutoWrapMode.Dos, "\u001b[?7l\u001b[?7h", AutoWrapMode.Dos, "abcdefghij|z||")]
		[InlineData(AutoWrapMode.Off, "\u001b[?7h", AutoWrapMode.On, "abcdefghij|z||")]
		public void RemoteSetsWrapping(AutoWrapMode user, string input, AutoWrapMode mode, string screen)
		{
			VirtualTerminal vt = new VirtualTerminal(10, 4);
			vt.Options.AutoWrapMode = user;
			vt.Screen.WriteToTerminal(input + "abcdefghijz");
			Assert.Equal(mode, vt.Options.AutoWrapMode);
			Assert.Equal(screen, vt.Screen.ToString().Replace("\r\n", "|"));
		}

		/// <summary>
		/// ESC [ ?1 h turns on application cursor keys and ESC [ ?2 l turns on VT52 mode; ESC &lt;
		/// leaves VT52, and the full reset ESC c clears both.
		/// </summary>
		[Theory]
		[InlineData("\u001b[?1h", true, false)]
		[InlineData("\u001b[?1h\u001b[?1l", false, false)]
		[InlineData("\u001b[?2l", false, true)]
		[InlineData("\u001b[?2l\u001b<", false, false)]
		[InlineData("\u001b[?1h\u001b[?2l\u001b<\u001bc", false, false)]
		public void RemoteSetsKeyModes(string input, bool applicationCursorKeys, bool vt52)
		{
			VirtualTerminal vt = new VirtualTerminal(10, 4);
			vt.Screen.WriteToTerminal(input);
			Assert.Equal(applicationCursorKeys, vt.Options.ApplicationCursorKeys);
			Assert.Equal(vt52, vt.Options.VT52Mode);
		}
	}
}

/*
 * Runs the Windows Forms terminal control end to end against an in-memory remote. Each test calls
 * Show first, which sizes and shows the shared form, binds a Window to a Remote and waits until
 * the control has received the starting text. The test then feeds keys and mouse messages straight
 * into the control's handlers and checks what reached Remote.Sent, the screen text, the clipboard
 * or a rendered bitmap. Pump runs the message loop so that the control can read the queued text on
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Rebex.TerminalEmulation;
using ErrorEventArgs = Rebex.TerminalEmulation.ErrorEventArgs;
using Xunit;

// libgdiplus measuring or drawing text on two threads at once may crash, so xunit.runner.json runs the test classes one after another
public class ControlTests : IDisposable
{
	/// <summary>
	/// xunit creates a class instance for each test, so each test gets its own form.
	/// </summary>
	private readonly Form _form = new Form();

	/// <summary>
	/// xunit calls this after each test, and disposing the form disposes the controls that Show
	/// added to it.
	/// </summary>
	public void Dispose()
	{
		_form.Dispose();
	}

	// the remote end: what the control sends is kept, what is queued is received
	private class Remote : ShellChannel, IShellChannelFactory
	{
		/// <summary>
		/// Each queued array is received whole by one Receive call, because Available reports the
		/// length of the array at the head and Receive copies all of it.
		/// </summary>
		public readonly Queue<byte[]> Incoming = new Queue<byte[]>();
		public readonly StringBuilder Sent = new StringBuilder();
		/// <summary>
		/// When set, the next Poll throws it; ReportsAReceiveErrorAsProcessingError expects the
		/// control to report it as a ReceivingError.
		/// </summary>
		public Exception Failure;
		/// <summary>
		/// Setting this ends the connection: Connected becomes false, and Poll returns Closed once
		/// the queue is empty.
		/// </summary>
		public bool Closed;
		/// <summary>
		/// Recorded by the factory call and by SetTerminalSize, so a test can read the size the
		/// control last asked for.
		/// </summary>
		public int Width, Height;

		/// <summary>
		/// Returns itself, so the control talks to this same object and the requested size is
		/// recorded.
		/// </summary>
		public ShellChannel CreateShellChannel(TerminalOptions options, int columns, int rows) { Width = columns; Height = rows; return this; }
		/// <summary>
		/// Takes the same lock as Available and Receive, so a write from the test does not
		/// interleave with a read by the control.
		/// </summary>
		public void Write(string text) { lock (Incoming) Incoming.Enqueue(Encoding.UTF8.GetBytes(text)); }
		public override ShellChannelOptions Options { get { return ShellChannelOptions.Shell; } }
		public override int Available { get { lock (Incoming) return Incoming.Count == 0 ? 0 : Incoming.Peek().Length; } }
		public override bool Connected { get { return !Closed; } }
		public override int TerminalWidth { get { return Width; } }
		public override int TerminalHeight { get { return Height; } }
		public override ShellChannelState GetConnectionState() { return Closed ? ShellChannelState.NotConnected : ShellChannelState.Connected; }
		/// <summary>
		/// Pending data is reported before Closed, so text queued before closing still reaches the
		/// screen.
		/// </summary>
		public override PollResult Poll(int microSeconds)
		{
			if (Failure != null) throw Failure;
			return Available > 0 ? PollResult.DataAvailable : Closed ? PollResult.Closed : PollResult.NoData;
		}
		public override int Send(byte[] buffer, int offset, int count) { lock (Sent) Sent.Append(Encoding.UTF8.GetString(buffer, offset, count)); return count; }
		/// <summary>
		/// Assumes that something is queued, because Dequeue throws on an empty queue.
		/// </summary>
		public override int Receive(byte[] buffer, int offset, int count)
		{
			lock (Incoming)
			{
				byte[] data = Incoming.Dequeue();
				Array.Copy(data, 0, buffer, offset, data.Length);
				return data.Length;
			}
		}
		public override void SetTerminalSize(int width, int height) { Width = width; Height = height; }
		public override void Close() { Closed = true; }
	}

	// the control as the window system drives it: keys through its key handlers, mouse through its messages
	private class Window : TerminalControl
	{
		/// <summary>
		/// Imitates one keystroke: KeyDown, then KeyPress only when a character is given (arrow and
		/// function keys pass '\0'), then KeyUp with only the modifier bits kept.
		/// </summary>
		public void Key(Keys keys, char c)
		{
			OnKeyDown(new KeyEventArgs(keys));
			if (c != '\0')
				OnKeyPress(new KeyPressEventArgs(c));
			OnKeyUp(new KeyEventArgs(keys & Keys.Modifiers));
		}

		/// <summary>
		/// Aims one pixel inside the cell; with 8-pixel cells, column 4 gives x = 33. The point is
		/// packed as a mouse message lParam (y in the high word, x in the low word), and buttons
		/// goes into wParam: 1 is left, 2 is right, and the wheel delta goes in the high word.
		/// WndProc handles the message directly, without the message queue.
		/// </summary>
		public void Mouse(int message, int buttons, int column, int row)
		{
			int x = column * CellSize.Width + 1, y = row * CellSize.Height + 1;
			Message m = Message.Create(Handle, message, (IntPtr) buttons, (IntPtr) ((y << 16) | x));
			WndProc(ref m);
		}
	}

	private const int WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202, WM_LBUTTONDBLCLK = 0x203;
	private const int WM_RBUTTONDOWN = 0x204, WM_RBUTTONUP = 0x205, WM_MOUSEWHEEL = 0x20A;

	/// <summary>
	/// Returns the final check, so a 5-second timeout makes the caller's Assert.True fail.
	/// </summary>
	private static bool Pump(Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < 5000)
			Application.DoEvents();
		return done();
	}

	/// <summary>
	/// Sizes the form for 80 x 25 cells before binding, then queues the text and waits until the
	/// control has taken it all.
	/// </summary>
	private Window Show(Remote remote, string text)
	{
		Window terminal = new Window();
		terminal.Dock = DockStyle.Fill;
		_form.Controls.Add(terminal);
		_form.ClientSize = terminal.GetControlSize(80, 25);
		_form.Show();
		terminal.Bind(remote);
		remote.Write(text);
		Assert.True(Pump(() => remote.Available == 0));
		return terminal;
	}

	private static Bitmap Snapshot(Window terminal)
	{
		Bitmap bitmap = new Bitmap(terminal.Width, terminal.Height);
		terminal.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
		return bitmap;
	}

	// selects with the mouse from one cell to another and gives what the clipboard then holds
	private static string Drag(Window terminal, int fromColumn, int fromRow, int toColumn, int toRow)
	{
		terminal.Mouse(WM_LBUTTONDOWN, 1, fromColumn, fromRow);
		terminal.Mouse(WM_MOUSEMOVE, 1, toColumn, toRow);
		terminal.Mouse(WM_LBUTTONUP, 0, toColumn, toRow);
		return Clipboard.GetText();
	}

	[Fact]
	public void ShowsWhatTheRemoteWritesAndTellsWhenItCloses()
	{
		Remote remote = new Remote();
		Window terminal = Show(remote, "hello world");
		bool disconnected = false;
		terminal.Disconnected += delegate { disconnected = true; };
		Assert.Contains("hello world", terminal.Screen.ToString());
		using (Bitmap bitmap = Snapshot(terminal))
		{
			// The screen's last row is empty, so its bottom-left pixel serves as the background
			// colour.
			Color background = bitmap.GetPixel(1, bitmap.Height - 2);
			int ink = 0;
			// Counts non-background pixels across the first 11 cells of row 0, which hold "hello
			// world", to check that glyphs were really drawn.
			for (int x = 0; x < terminal.CellSize.Width * 11; x++)
				for (int y = 0; y < terminal.CellSize.Height; y++)
					if (bitmap.GetPixel(x, y) != background)
						ink++;
			Assert.True(ink > 20);
		}
		Cursor.Position = terminal.PointToScreen(new Point(20, 20));
		remote.Write(" again");
		Assert.True(Pump(() => terminal.Screen.ToString().Contains("world again")));
		Assert.False(disconnected);
		// Closing the remote alone must raise Disconnected; the control polls, sees Closed and
		// reports it.
		remote.Closed = true;
		Assert.True(Pump(() => disconnected));
	}

	[Fact]
	public void ReportsAReceiveErrorAsProcessingError()
	{
		Remote remote = new Remote();
		Window terminal = Show(remote, "ready");
		ErrorEventArgs error = null;
		// Handled is set so that the error counts as dealt with; the exception thrown from Poll
		// must arrive wrapped in a TerminalException with ReceivingError status.
		terminal.ProcessingError += (sender, e) => { error = e; e.Handled = true; };
		remote.Failure = new IOException("broken");
		Assert.True(Pump(() => error != null));
		Assert.Equal(TerminalExceptionStatus.ReceivingError, ((TerminalException) error.Error).Status);
	}

	[Fact]
	public void TypedKeysReachTheRemoteAsEncodedUnlessInputIsDisabled()
	{
		Remote remote = new Remote();
		Window terminal = Show(remote, "$");
		terminal.Key(Keys.L, 'l');
		terminal.Key(Keys.Enter, '\r');
		terminal.Key(Keys.Back, '\b');
		terminal.Key(Keys.Up, '\0');
		terminal.Key(Keys.F1, '\0');
		terminal.Key(Keys.C | Keys.Control, '\x03');
		terminal.Key(Keys.None, '\0');
		terminal.UserInputEnabled = false;
		terminal.Key(Keys.X, 'x');
		// The expected encodings: Backspace sends DEL (0x7F), Up sends ESC [ A, F1 sends ESC [ 11
		// ~ and Ctrl+C sends 0x03. Keys.None adds nothing, and the 'x' typed after input is
		// disabled is dropped.
		Assert.Equal("l\r\x7f\x1b[A\x1b[11~\x03", remote.Sent.ToString());
	}

	[Fact]
	public void MouseSelectionGoesToTheClipboardAndPastesBack()
	{
		Remote remote = new Remote();
		Window terminal = Show(remote, "one two\r\nthree four");
		// In "one two", column 4 is 't', so the stream selection is "two", a line break and "th",
		// and the end column is excluded. Block mode keeps only columns 2 to 3 of each row: "e "
		// with its trailing space trimmed, then "re".
		Assert.Equal("two\r\nth", Drag(terminal, 4, 0, 2, 1));
		terminal.SelectionMode = TextSelectionMode.Block;
		Assert.Equal("e\r\nre", Drag(terminal, 4, 0, 2, 1));
		// A click followed by a double-click on column 7 of "three four" selects the word under
		// it.
		terminal.Mouse(WM_LBUTTONDOWN, 1, 7, 1);
		terminal.Mouse(WM_LBUTTONUP, 0, 7, 1);
		terminal.Mouse(WM_LBUTTONDBLCLK, 1, 7, 1);
		terminal.Mouse(WM_LBUTTONUP, 0, 7, 1);
		Assert.Equal("four", terminal.GetSelectedText());
		// The double-click put "four" on the clipboard. The first right-click and Shift+Insert
		// each paste it; the right-click after MousePasteEnabled is turned off sends nothing.
		terminal.Mouse(WM_RBUTTONDOWN, 2, 0, 0);
		terminal.Mouse(WM_RBUTTONUP, 0, 0, 0);
		terminal.Key(Keys.Insert | Keys.Shift, '\0');
		terminal.MousePasteEnabled = false;
		terminal.Mouse(WM_RBUTTONDOWN, 2, 0, 0);
		terminal.Mouse(WM_RBUTTONUP, 0, 0, 0);
		Assert.Equal("fourfour", remote.Sent.ToString());
		// Columns 0 to 4 of row 1 hold "three".
		terminal.SetSelection(0, 1, 5, 1);
		Assert.Equal("three", terminal.GetSelectedText());
		terminal.ResetSelection();
		Assert.Null(terminal.GetSelectedText());
	}

	[Fact]
	public void ReportsTheMouseWhenTheRemoteAsksUnlessShiftIsHeld()
	{
		Remote remote = new Remote();
		// ESC [ ?1000h asks for mouse reports. Each report is ESC [ M and three bytes of 32 plus a
		// value: the press at column 1, row 2 gives ' ' (button 0), '"' (34) and '#' (35), and the
		// release gives '#' (code 3), '"' and '#'. That makes 12 characters in all.
		Window terminal = Show(remote, "\x1b[?1000hmouse");
		terminal.Mouse(WM_LBUTTONDOWN, 1, 1, 2);
		terminal.Mouse(WM_LBUTTONUP, 0, 1, 2);
		Assert.Equal("\x1b[M \"#\x1b[M#\"#", remote.Sent.ToString());
		// Presses Shift, and the KeyUp that Key sends keeps the Shift bit. The drag below must
		// then select text rather than add reports, so Sent stays at 12 characters.
		terminal.Key(Keys.ShiftKey | Keys.Shift, '\0');
		Assert.Equal("mo", Drag(terminal, 0, 0, 2, 0));
		Assert.Equal(12, remote.Sent.Length);
	}

	[Fact]
	public void ScrollBarAndWheelShowTheHistory()
	{
		Remote remote = new Remote();
		StringBuilder lines = new StringBuilder("line 1");
		for (int i = 2; i <= 100; i++)
			lines.Append("\r\nline " + i);
		Window terminal = Show(remote, lines.ToString());
		// The control's first child is its vertical scroll bar; value 0 shows the oldest history
		// line at the top.
		VScrollBar scrollBar = (VScrollBar) terminal.Controls[0];
		scrollBar.Value = 0;
		Assert.Equal("line 1", Drag(terminal, 0, 0, 7, 0));
		terminal.Mouse(WM_MOUSEWHEEL, -120 << 16, 0, 0);
		Assert.Equal("line 2", Drag(terminal, 0, 0, 7, 0));
		terminal.ScrollbackResetOnDisplayActivity = true;
		remote.Write("!");
		Assert.True(Pump(() => remote.Available == 0));
		Assert.Equal("line 76", Drag(terminal, 0, 0, 7, 0));
		// Without the scroll bar, the control needs that much less width for 80 x 25 cells.
		Size size = terminal.GetControlSize(80, 25);
		terminal.ScrollBarEnabled = false;
		Assert.False(scrollBar.Visible);
		Assert.Equal(size.Width - scrollBar.Width, terminal.GetControlSize(80, 25).Width);
	}

	[Fact]
	public void TerminalSizeFollowsTheControlAndTheRemoteIsTold()
	{
		Remote remote = new Remote();
		Window terminal = Show(remote, "$");
		// The docked control resizes with the form, and the remote is told the new 50 x 20 size
		// through SetTerminalSize.
		_form.ClientSize = terminal.GetControlSize(50, 20);
		Assert.True(Pump(() => remote.Width == 50 && remote.Height == 20));
		// Once undocked, SetScreenSize resizes the control itself to fit exactly 60 x 10 cells.
		terminal.Dock = DockStyle.None;
		terminal.SetScreenSize(60, 10);
		Assert.Equal(terminal.GetControlSize(60, 10), terminal.Size);
		Assert.Equal(new Size(60, 10), new Size(remote.Width, remote.Height));
		Size cell = terminal.CellSize;
		// The control keeps its pixel size, so larger cells mean fewer columns, and the remote
		// must then be told a width below 50.
		terminal.Font = new Font(FontFamily.GenericMonospace, 20);
		Assert.True(terminal.CellSize.Width > cell.Width && terminal.CellSize.Height > cell.Height);
		Assert.True(Pump(() => remote.Width < 50));
	}

	[Fact]
	public void ProcessesOnRequestInManualMode()
	{
		Remote remote = new Remote();
		Window terminal = Show(remote, "$");
		// With processing mode None the control stops reading by itself; Process and Expect read
		// on request. Once Expect has consumed up to "$ ", Process finds nothing left, and
		// Automatic mode then resumes reading in the background.
		terminal.SetProcessingMode(TerminaProcessingMode.None);
		remote.Write("one");
		Assert.Equal(TerminalState.DataReceived, terminal.Process(1000));
		Assert.Contains("$one", terminal.Screen.ToString());
		remote.Write("two\r\n$ ");
		Assert.True(terminal.Expect("$ ", 1000));
		Assert.Equal(TerminalState.NoDataAvailable, terminal.Process());
		terminal.SetProcessingMode(TerminaProcessingMode.Automatic);
		remote.Write("three");
		Assert.True(Pump(() => terminal.Screen.ToString().Contains("three")));
	}

	[Fact]
	public void SavesAndTakesOptionsAndPaletteAsTheVirtualTerminalDoes()
	{
		Remote remote = new Remote();
		Window terminal = Show(remote, "saved");
		MemoryStream output = new MemoryStream();
		terminal.Save(output, TerminalCaptureFormat.Text);
		Assert.StartsWith("saved", Encoding.UTF8.GetString(output.ToArray()));
		TerminalOptions options = new TerminalOptions();
		// With CRLF as the new line sequence, Enter sends CR LF instead of CR alone.
		options.NewLineSequence = NewLineSequence.CRLF;
		terminal.Options = options;
		terminal.Key(Keys.Enter, '\r');
		Assert.Equal("\r\n", remote.Sent.ToString());
		// With the monochrome palette the background of the empty bottom-left cell is black.
		terminal.Palette = new TerminalPalette { ColorScheme = ColorScheme.Monochrome };
		using (Bitmap bitmap = Snapshot(terminal))
			Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(1, bitmap.Height - 2).ToArgb());
	}
}

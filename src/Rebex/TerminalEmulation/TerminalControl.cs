using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design.Serialization;
using System.Net.Sockets;
namespace Rebex.TerminalEmulation
{
	public class TerminalControl : Control, ITerminal, IDisposable
	{
		private bool _ignoreScrollBarChange = false;
		private bool _shift;
		private bool _alt;
		private bool _control;
		private int _key;
		private static Matrix _identity = new Matrix();
		private TextSelectionMode _selectionMode;
		private bool _selecting;
		private Point _selectionStart;
		private TextSelectionMode _selectionModeNow;
		private bool _pasting;
		private System.Windows.Forms.Timer _selectingTimer;
		private MouseEventArgs _mouseMove;
		// internal
		private class ConsoleView : cYRlxwZ.TerminalConsole, System.IDisposable
		{
			// properties
			public TerminalFont CurrentFont
			{
				get { return _font; }
				set {
					_font = value;
					_cellWidth = _font.Width;
					_cellHeight = _font.Height;
				}
			}
			public int CellWidth
			{
				get { return _cellWidth; }
			}
			public int CellHeight
			{
				get { return _cellHeight; }
			}

			// fields
			private TerminalControl _window;
			private TerminalFont _font;
			private int _cellWidth;
			private int _cellHeight;
			private SolidBrush _background;
			public ConsoleView(int width, int height, TerminalControl window) : base(width, height)
			{
				_font = TerminalFont.Default;
				_cellWidth = _font.Width;
				_cellHeight = _font.Height;
				_window = window;
			}
			internal override void OnScrollChanged()
			{
				_window.UpdateScrollBar();
			}
			internal override void OnCellsCleared(int left, int top, int width, int height)
			{
				if (_window == null) {
					return;
				}
				// scale
				left *= _cellWidth;
				top *= _cellHeight;
				width *= _cellWidth;
				height *= _cellHeight;
				// background color
				if (_background == null) {
					_background = new SolidBrush(BackgroundColor);
				} else if (_background.Color != BackgroundColor) {
					_background.Dispose();
					_background = new SolidBrush(BackgroundColor);
				}
				Graphics g = _window.CreateGraphics();
				g.FillRectangle(_background, left, top, width, height);
				g.Dispose();
			}
			
			internal override void OnFlush()
			{
				if (_window == null) {
					return;
				}
				_window.Update();
			}
			
			internal override void OnCellsMoved(int xFrom, int yFrom, int width, int height, int xTo, int yTo)
			{
				if (_window == null) {
					return;
				}
				// scale
				xFrom *= _cellWidth;
				yFrom *= _cellHeight;
				width *= _cellWidth;
				height *= _cellHeight;
				xTo *= _cellWidth;
				yTo *= _cellHeight;
				Rectangle rectFrom = new Rectangle(xFrom, yFrom, width, height);
				Rectangle rectTo = new Rectangle(xTo, yTo, width, height);
				cYRlxwZ.NativeMethods.RECT rectangle;
				if ((xFrom == xTo || yFrom == yTo) && rectFrom.IntersectsWith(rectTo)) {
					rectangle = new cYRlxwZ.NativeMethods.RECT(Rectangle.Union(rectTo, rectFrom));
				} else {
					rectangle = new cYRlxwZ.NativeMethods.RECT(rectTo);
				}
				IntPtr updateRegion = _window.UpdateRegion;
				cYRlxwZ.NativeMethods.ScrollWindowEx(_window.Handle, xTo - xFrom, yTo - yFrom, IntPtr.Zero, ref rectangle, updateRegion, IntPtr.Zero, 0);
				// scrolled areas
				Region scrolled = new Region(rectFrom);
				scrolled.Exclude(rectTo);
				Region rview = Region.FromHrgn(updateRegion);
				rview.Exclude(scrolled);
				_window.Invalidate(rview);
				scrolled.Dispose();
				rview.Dispose();
				_window.Update();
			}
			
			internal override void OnCellsChanged(int xFrom, int yFrom, int width, int height)
			{
				if (_window == null) {
					return;
				}
				// scale
				xFrom *= _cellWidth;
				yFrom *= _cellHeight;
				width *= _cellWidth;
				height *= _cellHeight;
				Rectangle rect = new Rectangle(xFrom, yFrom, width, height);
				_window.Invalidate(rect);
			}

			// be notified when user wants to resize window
			public override void RemoteResize(int columns, int rows)
			{
				_window.OnRemoteResize(new RemoteResizeEventArgs(columns, rows));
			}

			public void Dispose()
			{
				if (_background != null) {
					_background.Dispose();
				}
				Release();
				GC.SuppressFinalize(this);
			}
		}

		// data members
		private ConsoleView _console;
		private cYRlxwZ.TerminalProcessor _processor;
		private TerminalScreen _buffer;
		private TerminalOptions _options;
		private volatile IntPtr _handle;
		private volatile Thread _receiver;
		private IntPtr _hrgn;
		private Region _region;
		private ScrollBar _scrollBar;
		private bool _scrollBarVisible;
		private bool _mousePasteDisabled = false;
		private volatile bool _automaticProcessing = true;
		private volatile ShellChannel _channel;
		private bool _clipboard;
		private bool _scrollbackResetOnDisplayActivity;
		// private messages start at WM_APP: Mono's window system takes WM_USER + 1 and WM_USER + 3 for its own
		private const int WM_USER_DISCONNECTED = 0x8000 + 1;
		private const int WM_USER_RECEIVE = 0x8000 + 2;
		private const int WM_USER_ERROR = 0x8000 + 3;
		private const int WM_PAINT = 0x000F;
		private const int WM_ERASEBKGND = 0x0014;
		private const int COMPLEXREGION = 3;
		private const bool UserInputEnabledDefault = true;
		private const bool AutoAdjustTerminalSizeDefault = true;
		private Exception _error;
		private ManualResetEvent _receiveSignal;
		private System.Windows.Forms.Timer _timer;
		internal IntPtr UpdateRegion
		{
			get { return _hrgn; }
		}
		#region Events
		/// <summary>Occurs when user wants to resize window using escape sequence.</summary>
		public event RemoteResizeEventHandler RemoteResize
		{
			add {
				RemoteResizeEventHandler handler;
				RemoteResizeEventHandler currentHandler = RemoteResizeEventHandlerField;
				do {
					handler = currentHandler;
					RemoteResizeEventHandler combinedHandler = (RemoteResizeEventHandler) Delegate.Combine(handler, value);
					currentHandler = Interlocked.CompareExchange(ref RemoteResizeEventHandlerField, combinedHandler, handler);
				} while (currentHandler != handler);
			}
			remove {
				RemoteResizeEventHandler handler;
				RemoteResizeEventHandler currentHandler = RemoteResizeEventHandlerField;
				do {
					handler = currentHandler;
					RemoteResizeEventHandler removedHandler = (RemoteResizeEventHandler) Delegate.Remove(handler, value);
					currentHandler = Interlocked.CompareExchange(ref RemoteResizeEventHandlerField, removedHandler, handler);
				} while (currentHandler != handler);
			}
		}
		private RemoteResizeEventHandler RemoteResizeEventHandlerField;
		/// <summary>Raises the <see cref="TerminalControl.RemoteResize"/> event.</summary>
		protected virtual void OnRemoteResize(RemoteResizeEventArgs e)
		{
			RemoteResizeEventHandler handler = RemoteResizeEventHandlerField;
			if (handler != null) {
				handler(this, e);
			}
		}
		/// <summary>Occurs when data is received.</summary>
		public event DataReceivedEventHandler DataReceived
		{
			add { _processor.DataReceived += value; }
			remove { _processor.DataReceived -= value; }
		}
		/// <summary>Occurs when the connection is closed by the remote server.</summary>
		public event EventHandler Disconnected
		{
			add {
				EventHandler handler;
				EventHandler currentHandler = DisconnectedField;
				do {
					handler = currentHandler;
					EventHandler combinedHandler = (EventHandler) Delegate.Combine(handler, value);
					currentHandler = Interlocked.CompareExchange(ref DisconnectedField, combinedHandler, handler);
				} while (currentHandler != handler);
			}
			remove {
				EventHandler handler;
				EventHandler currentHandler = DisconnectedField;
				do {
					handler = currentHandler;
					EventHandler removedHandler = (EventHandler) Delegate.Remove(handler, value);
					currentHandler = Interlocked.CompareExchange(ref DisconnectedField, removedHandler, handler);
				} while (currentHandler != handler);
			}
		}
		private EventHandler DisconnectedField;
		/// <summary>Raises the <see cref="TerminalControl.Disconnected"/> event.</summary>
		protected virtual void OnDisconnected(EventArgs e)
		{
			EventHandler handler = DisconnectedField;
			if (handler != null) {
				handler(this, e);
			}
		}
		/// <summary>Occurs when data processing error has occured.</summary>
		public event ErrorEventHandler ProcessingError
		{
			add {
				ErrorEventHandler handler;
				ErrorEventHandler currentHandler = ProcessingErrorField;
				do {
					handler = currentHandler;
					ErrorEventHandler combinedHandler = (ErrorEventHandler) Delegate.Combine(handler, value);
					currentHandler = Interlocked.CompareExchange(ref ProcessingErrorField, combinedHandler, handler);
				} while (currentHandler != handler);
			}
			remove {
				ErrorEventHandler handler;
				ErrorEventHandler currentHandler = ProcessingErrorField;
				do {
					handler = currentHandler;
					ErrorEventHandler removedHandler = (ErrorEventHandler) Delegate.Remove(handler, value);
					currentHandler = Interlocked.CompareExchange(ref ProcessingErrorField, removedHandler, handler);
				} while (currentHandler != handler);
			}
		}
		private ErrorEventHandler ProcessingErrorField;
		/// <summary>Raises the <see cref="TerminalControl.ProcessingError"/> event.</summary>
		protected virtual void OnProcessingError(ErrorEventArgs e)
		{
			ErrorEventHandler handler = ProcessingErrorField;
			if (handler != null) {
				handler(this, e);
			}
		}
		#endregion
		// functions
		private bool IsMouseReportingActive()
		{
			if (_pasting || _selecting) {
				return false;
			}
			// mouse reporting shortcut
			if (_shift) {
				return false;
			}
			return _processor != null && _processor.MouseMode > 0;
		}
		private bool _userInputEnabled = true;
		private bool _autoAdjustTerminalSize = true;
		// constructors
		/// <summary>Initializes a new instance of the TerminalControl class.</summary>
		public TerminalControl()
		{
			_console = new ConsoleView(80, 25, this);
			_processor = new cYRlxwZ.TerminalProcessor(_console);
			_buffer = new TerminalScreen(_console, _processor);
			// default options
			_options = _processor.Options;
			_scrollbackResetOnDisplayActivity = _processor.ScrollbackResetOnDisplayActivity;
			_console.SetOptions(_options);
			// "scroll bar"
			_scrollBar = new VScrollBar();
			_scrollBarVisible = true;
			int w = _console.Columns * _console.CellWidth;
			int h = _console.Rows * _console.CellHeight;
			Size = new Size(w + _scrollBar.Width, h);
			_scrollBar.Bounds = new Rectangle(w, 0, _scrollBar.Width, h);
			_scrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			_scrollBar.ValueChanged += OnScrollBarValueChanged;
			_scrollBar.SizeChanged += OnScrollBarSizeChanged;
			UpdateScrollBar();
			Controls.Add(_scrollBar);
			// window painting properties
			_hrgn = cYRlxwZ.NativeMethods.CreateRectRgn(0, 0, 0, 0);
			DoubleBuffered = false;
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, false);
			UpdateStyles();
			BackColor = Color.Magenta;
			// the cursor
			UpdateCursor();
			_scrollBar.Cursor = Cursors.Arrow;
			// hello world
			if (DesignMode) {
				_buffer.WriteLine("Hello world!");
			}
			// cache receive signal & needed resize timeout & timer
			_receiveSignal = new ManualResetEvent(false);
			_timer = new System.Windows.Forms.Timer();
			_timer.Interval = 500;
			_timer.Tick += OnResizeTimerTick;
			_timer.Enabled = false;
		}
		// handle scroll bar resizing
		private void OnScrollBarSizeChanged(object sender, EventArgs e)
		{
			ScheduleResize();
		}

		// handle scrolling
		private void OnScrollBarValueChanged(object sender, EventArgs e)
		{
			if (!_ignoreScrollBarChange) {
				int pos = Math.Min(Math.Max(0, _console.HistoryLength - _scrollBar.Value), _console.HistoryLength);
				_console.SetScrollBack(pos);
			}
		}
		
		// sets scrollbar max,min,...
		internal void UpdateScrollBar()
		{
			// if scrollbar is not visible -> return
			if (!_scrollBarVisible) {
				return;
			}

			_ignoreScrollBarChange = true;

			int scrollback = _console.HistoryLength;
			_scrollBar.Minimum = 0;
			_scrollBar.Maximum = scrollback + (_console.Rows - 1);
			_scrollBar.LargeChange = _console.Rows;
			_scrollBar.SmallChange = 1;
			_scrollBar.Value = scrollback - _console.ScrollBack;
			_ignoreScrollBarChange = false;
		}
		
		// set pointing cursor
		private void UpdateCursor()
		{
			// arrow while mouse reporting is active, text cursor otherwise
			if (_processor != null && _processor.MouseMode > 0 && !_shift) {
				Cursor = Cursors.Arrow;
			} else {
				Cursor = Cursors.IBeam;
			}
		}

		// Dispose
		/// <summary>Releases the unmanaged resources used by the TerminalControl and optionally releases the managed resources.</summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing) {
				_handle = IntPtr.Zero;
				_timer.Dispose();
				_console.Dispose();
				_receiveSignal.Close();
				if (_channel != null) {
					_processor.SetChannel(null);
					_channel.Close();
					_channel = null;
				}
			}
			if (_hrgn != IntPtr.Zero) {
				cYRlxwZ.NativeMethods.DeleteObject(_hrgn);
				_hrgn = IntPtr.Zero;
			}
		}
		// window procedure overrides
		/// <summary>Does nothing; the control paints its whole area itself.</summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// no background painting needed (we are painting);
		}

		/// <summary>Raises the CreateControl event and detects clipboard availability.</summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			try {
				Clipboard.ContainsText();
				_clipboard = true;
			} catch (ThreadStateException) {}
		}
		
		// caches the update region and handles messages posted by the receiver thread
		/// <summary>Processes Windows messages.</summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			// "lazy handle"
			if (_handle == IntPtr.Zero) {
				_handle = Handle;
			}
			bool handled = true;
			switch (m.Msg) {
				case WM_PAINT: {
					// cache current update region
					if (cYRlxwZ.NativeMethods.GetUpdateRgn(_handle, _hrgn, false) == COMPLEXREGION) {
						_region = Region.FromHrgn(_hrgn);
					} else {
						_region = null;
					}
					// resume standard processing
					handled = false;
					break;
				}
				case WM_USER_DISCONNECTED: {
					HandleDisconnected();
					break;
				}
				case WM_USER_RECEIVE: {
					ProcessReceivedData();
					break;
				}
				case WM_USER_ERROR: {
					Exception ex = _error;
					_error = null;
					if (ex != null) {
						TerminalException tex = new TerminalException(TerminalExceptionStatus.ReceivingError, ex.Message, ex);
						ErrorEventArgs event_args = new ErrorEventArgs(tex);
						OnProcessingError(event_args);
						// disconnect
						if (_channel != null && _channel.GetConnectionState() == ShellChannelState.NotConnected) {
							cYRlxwZ.NativeMethods.PostMessage(_handle, WM_USER_DISCONNECTED, IntPtr.Zero, IntPtr.Zero);
						}
						// re-throw unless handled
						if (!event_args.Handled) {
							// check for closed stream (not an error)
							SocketException sockEx;
							do {
								sockEx = ex as SocketException;
								ex = ex.InnerException;
							} while (ex != null && sockEx == null);
							if (sockEx == null || sockEx.ErrorCode != (int)SocketError.ConnectionReset) {
								throw tex;
							}
						}
						// break only when ex != null
						break;
					}
					// ignore "NoData" signals
					break;
				}
				case WM_ERASEBKGND:
					// background erasing is suppressed
					break;
				default:
					handled = false;
					break;
			}
			if (handled) {
				m.Result = IntPtr.Zero;
			} else {
				base.WndProc (ref m);
			}
		}
		// painting
		/// <summary>Raises the <see cref="Control.Paint"/> event.</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// paint update region scans
			if (_region != null) {
				RectangleF[] scans = _region.GetRegionScans(_identity);
				_region.Dispose();
				_region = null;
				for (int i = 0; i < scans.Length; i++) {
					Update(e.Graphics, (int) scans[i].X, (int) scans[i].Y, (int) scans[i].Right, (int) scans[i].Bottom);
				}
			// paint e.ClipRectangle
			} else {
				Update(e.Graphics, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Right, e.ClipRectangle.Bottom);
			}
		}
		// keyboard
		private void PasteFromClipboard()
		{
			// check for user input modifier
			if (!_userInputEnabled) {
				return;
			}
			string text = null;
			if (Clipboard.ContainsText(TextDataFormat.Text) || Clipboard.ContainsText(TextDataFormat.UnicodeText)) {
				text = Clipboard.GetText();
			}
			if (text != null) {
				_processor.SendText(text);
			}
		}

		/// <summary>Raises the <see cref="Control.KeyPress"/> event.</summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// check for user input modifier
			if (!_userInputEnabled) {
				return;
			}
			// return if handled 
			if (e.Handled) {
				return;
			}
			// key code
			char c = e.KeyChar;
			if (_key != 0) {
				_processor.SendKey(new ConsoleKeyInfo(c, (ConsoleKey) _key, _shift, _alt, _control));
			}
			// ok
			e.Handled = true;
		}
		/// <summary>Determines if the specified key is an input key.</summary>
		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}
		/// <summary>Determines if the specified value is a standard input.</summary>
		protected override bool IsInputChar(char charCode)
		{
			return true;
		}
		/// <summary>Raises the <see cref="Control.KeyDown"/> event.</summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// check for user input modifier
			if (!_userInputEnabled) {
				return;
			}
			// return if handled 
			if (e.Handled) {
				return;
			}
			// escape sequence generator modifiers
			if (e.Shift && !_shift) {
				_shift = true;
				UpdateCursor();
			}
			_key = (int) e.KeyCode;
			_alt = e.Alt;
			_control = e.Control;
			// handle Ctrl-Insert & Shift-Insert
			bool skip = false;
			if (!_alt && e.KeyCode == Keys.Insert && _clipboard) {
				if (_control) {
					if (!_shift) {
						skip = true;
					}
				} else if (_shift) {
					skip = true;
					PasteFromClipboard();
				}
			}
			// handle function keys
			if (!skip) {
				if (((_key >= (int)Keys.PageUp && _key <= (int)Keys.Help)
					|| (_key >= (int)Keys.F1 && _key <= (int)Keys.F24))) {
					_processor.SendKey(new ConsoleKeyInfo(char.MinValue, (ConsoleKey) _key, _shift, _alt, _control));
				} else if (_key > 255) {
					_key = 0;
				}
			}
			// ok
			e.Handled = true;
		}
		/// <summary>Raises the <see cref="Control.KeyUp"/> event.</summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			// return if handled 
			if (e.Handled) {
				return;
			}
			// escape sequence generator modifiers
			if (!e.Shift && _shift) {
				_shift = false;
				UpdateCursor();
			}
			// reset key
			_key = 0;
			_alt = e.Alt;
			_control = e.Control;
			// ok
			e.Handled = true;
		}
		// mouse
		private void GetCellPosition(MouseEventArgs e, out int x, out int y)
		{
			x = e.X / _console.CellWidth;
			y = e.Y / _console.CellHeight;
			x = Math.Min(Math.Max(x, 0), _console.Columns - 1);
			y = Math.Min(Math.Max(y, 0), _console.Rows - 1) - _console.ScrollBack;
		}
		/// <summary>Raises the <see cref="Control.MouseDown"/> event.</summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// get focus
			if (!Focused) {
				this.Focus();
			}
			// never report while selecting
			if (_selecting) {
				return;
			}

			// report mouse input data
			if (IsMouseReportingActive()) {
				ReportMouse(e, cYRlxwZ.MouseAction.Pressed);
				return;
			}

			// clipboard
			if (_clipboard) {
				// left-button = selection
				if (e.Button == MouseButtons.Left && !_pasting) {
					int x, y;
					GetCellPosition(e, out x, out y);
					_selectionStart = new Point(x, y);
					_selectionModeNow = (_control ^ _selectionMode == TextSelectionMode.Block) ? TextSelectionMode.Block : TextSelectionMode.Standard;
					_console.Select(_selectionStart, _selectionStart, _selectionModeNow == TextSelectionMode.Block);
					_selecting = true;
					_selectingTimer = new System.Windows.Forms.Timer();
					_selectingTimer.Interval = 50;
					_selectingTimer.Tick += OnSelectingTimerTick;
					_selectingTimer.Enabled = true;
				// right-button = paste from clipboard
				} else if (!_mousePasteDisabled && e.Button == MouseButtons.Right && !_selecting) {
					PasteFromClipboard();
					_pasting = true;
				}
			}
		}
		// selecting timer tick (scrolls window)
		private void OnSelectingTimerTick(object sender, EventArgs e)
		{
			int pos = _console.ScrollBack;
			// scroll up
			if (_mouseMove.Y < 0) {
				_console.SetScrollBack(pos + 1);
			//scroll down
			} else if (_mouseMove.Y >= Height) {
				_console.SetScrollBack(pos - 1);
			}
			// changed?
			if (pos != _console.ScrollBack) {
				OnMouseMove(_mouseMove);
			}
		}
		/// <summary>Raises the <see cref="Control.MouseDoubleClick"/> event.</summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (_selecting && ((e.Button & MouseButtons.Left) == MouseButtons.Left)) {
				int x, y;
				GetCellPosition(e, out x, out y);
				_console.Select(new Point(x, y), _selectionModeNow == TextSelectionMode.Block);
			}
		}
		/// <summary>Raises the <see cref="Control.MouseMove"/> event.</summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// cache mouse move for external calls
			_mouseMove = e;
			// selection/highlight?
			if (_selecting) {
				int x, y;
				GetCellPosition(e, out x, out y);
				if (_selectionModeNow == TextSelectionMode.Block) {
					Point start = new Point(Math.Min(x, _selectionStart.X), Math.Min(y, _selectionStart.Y));
					Point end = new Point(Math.Max(x, _selectionStart.X), Math.Max(y, _selectionStart.Y));
					_console.Select(start, end, true);
				} else {
					// selection mode: line (like gnome-terminal and window console hosted apps)
					if ((y < _selectionStart.Y) || (y == _selectionStart.Y && x < _selectionStart.X)) {
						_console.Select(new Point(x, y), _selectionStart, false);
					} else {
						_console.Select(_selectionStart, new Point(x, y), false);
					}
				}
			// mouse report?
			} else if (!_pasting) {
				if (IsMouseReportingActive()) {
					ReportMouse(e, cYRlxwZ.MouseAction.Motion);
				}
			}
		}
		/// <summary>Raises the <see cref="Control.MouseUp"/> event.</summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// selection
			if (_selecting) {
				if ((e.Button & MouseButtons.Left) == MouseButtons.Left) {
					// write selection to clipboard
					string text = _console.GetSelectedText();
					if (text != null) {
						Clipboard.SetText(text, TextDataFormat.UnicodeText);
					}
					// stop selection
					_selecting = false;
					_selectingTimer.Dispose();
					_selectingTimer = null;
				}
			// paste
			} else if (_pasting) {
				_pasting = false;
			// mouse report
			} else if (IsMouseReportingActive()) {
				ReportMouse(e, cYRlxwZ.MouseAction.Released);
			}
		}
		// generate escape sequence (also mouse report)
		private void ReportMouse(MouseEventArgs e, cYRlxwZ.MouseAction action)
		{
			// check for user input modifier
			if (!_userInputEnabled) {
				return;
			}
			int x, y;
			GetCellPosition(e, out x, out y);
			// valid event
			if (y >= 0 || action != cYRlxwZ.MouseAction.Released) {
				if (y < 0) {
					y = 0;
				}
				cYRlxwZ.MouseButtons button;
				button = (cYRlxwZ.MouseButtons) (((int) e.Button >> 20) & 0x07);
				_processor.ReportMouse(x, y, button, action, _shift, _alt, _control);
			}
		}

		/// <summary>Raises the <see cref="Control.MouseWheel"/> event.</summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			_console.SetScrollBack(_console.ScrollBack + (e.Delta / 120));
		}
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
		private void Update(Graphics g, int left, int top, int right, int bottom)
		{
			int x = left / _console.CellWidth;
			int y = top / _console.CellHeight;
			int width = (right - 1) / _console.CellWidth + 1 - x;
			int height = (bottom - 1) / _console.CellHeight + 1 - y;
			_console.PaintView(g, _console.CurrentFont, x, y, width, height);
		}
		// some metrics and layout
		private void GetFittingSize(out int columns, out int rows)
		{
			columns = Width;
			rows = Height;
			if (_scrollBarVisible) {
				columns -= _scrollBar.Width;
			}
			columns = columns / _console.CellWidth;
			rows =  rows / _console.CellHeight;
			columns = Math.Min(Math.Max(columns, 8), 1024);
			rows = Math.Min(Math.Max(rows, 6), 1024);
		}
		/// <summary>Inherited from <see cref="Control.OnResize(EventArgs)"/>.</summary>
		/// <remarks><para>Every time the control is resized a delayed terminal size adjustment is scheduled.</para></remarks>
		/// <param name="e">EventArgs</param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			ScheduleResize();
		}
		private void ScheduleResize()
		{
			if (!_autoAdjustTerminalSize)
			{
				return;
			}
			int columns;
			int rows;
			GetFittingSize(out columns, out rows);
			if (columns != _console.Columns || rows != _console.Rows)
			{
				_timer.Enabled=true;
			}
		}
		private void OnResizeTimerTick(object sender, EventArgs e)
		{
			if (!_autoAdjustTerminalSize)
			{
				return;
			}
			Form form = TopLevelControl as Form;
			if (form == null) {
				Control  c = GetRootControl();
				if (c == null || c.GetType().Name != "WinFormsAdapter") {
					return;
				}
			// do not change size when minimized
			} else if (form.WindowState == FormWindowState.Minimized) {
				return;
			}
			_timer.Enabled=false;
			// resize screen & window
			int columns;
			int rows;
			GetFittingSize(out columns, out rows);
			if (columns != _console.Columns || rows != _console.Rows) {
				_console.SetSize(columns, rows);
				Refresh();
				_processor.ResizeShell();
			}
		}
		// finds the top level window (parent of a hosted terminal control)
		private Control GetRootControl()
		{
			Control c = this;
			while (c.Parent != null) {
				c = c.Parent;
			}
			return c;
		}
		/// <summary>
		/// Processes received data and signals the receiver thread.
		/// </summary>
		private void ProcessReceivedData()
		{
			bool wasReporting = _processor.MouseMode > 0;
			_processor.DecodeReceived();
			if (wasReporting != _processor.MouseMode > 0) {
				UpdateCursor();
			}
			_receiveSignal.Set();
		}
		/// <summary>
		/// Handles a closed connection.
		/// </summary>
		private void HandleDisconnected()
		{
			_channel = null;
			_processor.SetChannel(null);
			OnDisconnected(EventArgs.Empty);
		}
		private void ReceiveLoop()
		{
			try
			{
				while (_automaticProcessing)
				{
					int r;
					try
					{
						r = _processor.Poll(100);
					}
					catch (ObjectDisposedException)
					{
						// dispose() was called
						break;
					}
					if (_handle == IntPtr.Zero)
					{
						if (IsDisposed || _channel == null)
						{
							break;
						}
						else
						{
							Thread.Sleep(1);
						}
					}
					else if (r < 0)
					{
						cYRlxwZ.NativeMethods.PostMessage(_handle
							, WM_USER_DISCONNECTED, IntPtr.Zero, IntPtr.Zero);
						break;
					}
					else if (r > 0)
					{
						_receiveSignal.Reset();
						cYRlxwZ.NativeMethods.PostMessage(_handle
							, WM_USER_RECEIVE, IntPtr.Zero, IntPtr.Zero);
						while (!_receiveSignal.WaitOne(100, true))
						{
							if (IsDisposed)
							{
								break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_error = e;
				cYRlxwZ.NativeMethods.PostMessage(_handle, WM_USER_ERROR, IntPtr.Zero, IntPtr.Zero);
			}
			_receiver = null;
		}
		// test that control was not disposed
		private void CheckDisposed()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("TerminalControl");
			}
		}

		#region members of ITerminal
		/// <summary>Enables or disables user input.</summary>
		[Browsable(true), Description("Enables or disables user input."), DefaultValue(UserInputEnabledDefault)]
		public bool UserInputEnabled
		{
			get { return _userInputEnabled; }
			set { _userInputEnabled = value; }
		}

		/// <summary>Enables or disables automatic terminal size adjustments.</summary>
		[Browsable(true), Description("Enables or disables automatic terminal size adjustments."), DefaultValue(AutoAdjustTerminalSizeDefault)]
		public bool AutoAdjustTerminalSize
		{
			get { return _autoAdjustTerminalSize; }
			set { _autoAdjustTerminalSize = value; }
		}
		/// <summary>Enables or disables scroll bar.</summary>
		[Browsable(true), Description("Enables or disables scroll bar.")]
		public bool ScrollBarEnabled
		{
			get { return _scrollBarVisible; }
			set {
				if (_scrollBarVisible) {
					if (value) {
						return;
					}
					_scrollBar.Visible = _scrollBarVisible = false;
				} else {
					if (!value) {
						return;
					}
					_scrollBar.Visible = _scrollBarVisible = true;
					UpdateScrollBar();
				}
			}
		}
		/// <summary>Enables or disables scrollback reset on display activity (when received any data).</summary>
		[Browsable(true), Description("Enables or disables scrollback reset on display activity (when received any data).")]
		public bool ScrollbackResetOnDisplayActivity
		{
			get { return _scrollbackResetOnDisplayActivity; }
			set {
				_scrollbackResetOnDisplayActivity = value;
				_processor.ScrollbackResetOnDisplayActivity = value;
			}
		}
		
		/// <summary>Enables or disables right-mouse-button paste functionality.</summary>
		[Browsable (true), Description ("Enables or disables right-mouse-button paste functionality.")]
		public bool MousePasteEnabled
		{
			get { return !_mousePasteDisabled; }
			set { _mousePasteDisabled = !value; }
		}
		/// <summary>Gets or sets text selection mode.</summary>
		[Browsable(true), Description("Gets or sets text selection mode.")]
		public TextSelectionMode SelectionMode
		{
			get { return _selectionMode; }
			set { _selectionMode = value; }
		}
		/// <summary>Gets the size in pixels of a single terminal cell.</summary>
		[Browsable(false)]
		public Size CellSize
		{
			get { return new Size(_console.CellWidth, _console.CellHeight); }
		}
		/// <summary>Gets the terminal screen.</summary>
		public TerminalScreen Screen
		{
			get { return _buffer; }
		}
		/// <summary>Gets or sets the font of the terminal.</summary>
		[Browsable (false)]
		public TerminalFont TerminalFont
		{
			get { return _console.CurrentFont; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				CheckDisposed();
				bool noResize = (_console.CurrentFont.Width == value.Width && _console.CurrentFont.Height == value.Height);
				_console.CurrentFont = value;
				OnResizeTimerTick(this, EventArgs.Empty);
				if (!_autoAdjustTerminalSize || noResize) {
					Refresh();
				}
			}
		}
		/// <summary>This member overrides <see cref="Control.Text"/>.</summary>
		/// <remarks>To get screen content use <see cref="Screen.ToString()"/> and <see cref="Screen.WriteToTerminal"/> instead.</remarks>
		[Browsable (false), EditorBrowsable (EditorBrowsableState.Never)]
		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}
		/// <summary>Overrides <see cref="Control.Font"/>.</summary>
		/// <remarks>Settings this property to non-monospaced font will result in undefined behavior.</remarks>
		[Browsable (true)]
		public override Font Font
		{
			get {
				return _console.CurrentFont.Font;
			}
			set {
				if (value == null) {
					TerminalFont = TerminalFont.Default;
				} else {
					TerminalFont = new TerminalFont(value);
				}
			}
		}
		/// <summary>Gets or sets the terminal colors palette.</summary>
		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public TerminalPalette Palette
		{
			get { return _console.Palette; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				CheckDisposed();
				_console.Palette = value;
			}
		}
		/// <summary>Gets or sets the terminal options.</summary>
		[Description("Gets or sets terminal options."), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public TerminalOptions Options
		{
			get { return _processor.Options; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				CheckDisposed();
				if (value == _options) {
					return;
				}
				_options = value.Clone();
				_processor.Options = _options;
				_console.SetOptions(_options);
			}
		}
		/// <summary>Gets or sets the recorder text stream.</summary>
		[Browsable (false)]
		public TextWriter Recorder
		{
			get { return _processor.Recorder; }
			set { _processor.Recorder = value; }
		}
		/// <summary>Sets a new screen buffer size.</summary>
		/// <remarks>This function also resize the control.</remarks>
		public void SetScreenSize(int columns, int rows)
		{
			if (columns <= 0 || columns >= 1024)
			{
				throw new ArgumentOutOfRangeException("columns", columns, "Argument is out of range of valid values.");
			}
			if (rows <= 0 || rows >= 1024)
			{
				throw new ArgumentOutOfRangeException("rows", rows, "Argument is out of range of valid values.");
			}
			CheckDisposed();
			Size = GetControlSize(columns, rows);
			OnResizeTimerTick(this, EventArgs.Empty);
		}
		/// <summary>Determines control size for given number of rows and columns.</summary>
		public Size GetControlSize(int columns, int rows)
		{
			CheckDisposed();
			int width = columns * _console.CellWidth;
			int height = rows * _console.CellHeight;
			if (_scrollBarVisible) {
				width += _scrollBar.Width;
			}
			return new Size(width, height);
		}
		/// <summary>Binds the terminal to a shell channel.</summary>
		public void Bind(IShellChannelFactory factory)
		{
			CheckDisposed();
			if (_channel != null)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "The terminal is already bound to a channel.");
			}
			_channel = factory.CreateShellChannel(_options, _console.Columns, _console.Rows);
			_processor.SetChannel(_channel);
			if (_automaticProcessing)
			{
				_receiver = new Thread(ReceiveLoop);
				_receiver.Start();
			}
		}
		/// <summary>Unbinds the terminal from a shell channel.</summary>
		/// <remarks>After the terminal is unbound you may bind it to another channel using <see cref="Bind"/>.</remarks>
		public void Unbind()
		{
			CheckDisposed();

			if (_channel != null)
			{
				_processor.SetChannel(null);
				_channel.Close();
				_channel = null;
				while (_receiver != null)
				{
					// wait for the receiver thread to acknowledge the channel state change
					Thread.Sleep(1);
					Application.DoEvents();
				}
				Application.DoEvents();
			}
		}
		/// <summary>Gets the current terminal processing mode.</summary>
		public TerminaProcessingMode ProcessingMode
		{
			get {
				if (!_automaticProcessing)
				{
					return TerminaProcessingMode.None;
				}
				return TerminaProcessingMode.Automatic;
			}
		}
		/// <summary>Sets the terminal processing mode.</summary>
		public void SetProcessingMode(TerminaProcessingMode mode)
		{
			bool automatic = (mode == TerminaProcessingMode.Automatic);
			if (_automaticProcessing == automatic)
			{
				return;
			}
			_automaticProcessing = automatic;
			if (_automaticProcessing)
			{
				if (_receiver == null && _channel != null)
				{
					// read data as soon as possible
					this.Process();
					// start receiver thread (after this.Process();)
					if (_channel != null)
					{
						_receiver = new Thread(ReceiveLoop);
						_receiver.Start();
					}
				}
			}
			else
			{
				while (_receiver != null)
				{
					// wait for the receiver thread to acknowledge the channel state change
					Thread.Sleep(1);
					Application.DoEvents();
				}
				Application.DoEvents();
			}
		}
		/// <summary>Waits for given string, but no more than specified wait time.</summary>
		/// <remarks>Works only in manual mode. See <see cref="SetProcessingMode"/>.</remarks>
		public bool Expect(string response, int maximumWaitTime)
		{
			if (response == null)
			{
				throw new ArgumentNullException("response");
			}
			CheckDisposed();
			if (_receiver != null)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot receive data in 'automatic' mode. Use SetProcessingMode method to disable automatic processing first.");
			}
			if (_channel == null)
			{
				return false;
			}
			if (maximumWaitTime < 0)
			{
				maximumWaitTime = 0;
			}
			StringBuilder sb = new StringBuilder();
			int endTime = Environment.TickCount + maximumWaitTime;
			_processor.SetPlainTextTarget(sb);
			bool ok = false;
			do
			{
				int futureTime = endTime - Environment.TickCount;
				int r = _processor.Poll(futureTime);
				if (r > 0)
				{
					ProcessReceivedData();
				}
				else
				{
					if (r < 0)
					{
						HandleDisconnected();
					}
					break;
				}
				ok = sb.ToString().EndsWith(response);
			}
			while (!ok);
			_processor.SetPlainTextTarget(null);
			return ok;
		}
		/// <summary>Waits for available data but no more than specified wait time.</summary>
		/// <remarks>Works only in manual mode. See <see cref="SetProcessingMode"/>.</remarks>
		public TerminalState Process(int maximumWaitTime)
		{
			CheckDisposed();
			if (_receiver != null)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot receive data in 'automatic' mode. Use SetProcessingMode method to disable automatic processing first.");
			}
			if (_channel == null)
			{
				return TerminalState.Disconnected;
			}
			int r = _processor.Poll(maximumWaitTime);
			if (r > 0)
			{
				_processor.DecodeReceived();
				return TerminalState.DataReceived;
			}
			else if (r < 0)
			{
				_channel = null;
				_processor.SetChannel(null);
				return TerminalState.Disconnected;
			}
			Thread.Sleep(10);
			return TerminalState.NoDataAvailable;
		}
		/// <summary>Waits for available data but no more than specified wait time.</summary>
		/// <remarks>Works only in manual mode. See <see cref="SetProcessingMode"/>.</remarks>
		public TerminalState Process(TimeSpan maximumWaitTime)
		{
			double ms = maximumWaitTime.TotalMilliseconds;
			int msMaximumWaitTime;
			if (ms >= 3600000)
			{
				msMaximumWaitTime = 3600000;
			}
			else if (ms <= 0)
			{
				msMaximumWaitTime = 0;
			}
			else
			{
				msMaximumWaitTime = (int) ms;
			}
			return Process(msMaximumWaitTime);
		}
		/// <summary>Waits for available data.</summary>
		/// <remarks>Works only in manual mode. See <see cref="SetProcessingMode"/>.</remarks>
		public TerminalState Process()
		{
			return Process(0);
		}
		/// <summary>Sends an arbitrary key.</summary>
		/// <param name="key">Key data.</param>
		public void SendToServer(ConsoleKeyInfo key)
		{
			CheckDisposed();
			if (_channel == null)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");
			}
			if (!_channel.Connected)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the underlying channel is not connected.");
			}
			_processor.SendKey(key);
		}
		/// <summary>Sends a function key with given modifiers.</summary>
		/// <param name="key">Function key.</param>
		/// <param name="modifiers">Key modifiers (shift, control, alt).</param>
		public void SendToServer(FunctionKey key, ConsoleModifiers modifiers)
		{
			SendToServer(new ConsoleKeyInfo(char.MinValue, (ConsoleKey) key, (modifiers & ConsoleModifiers.Shift) == ConsoleModifiers.Shift, (modifiers & ConsoleModifiers.Alt) == ConsoleModifiers.Alt, (modifiers & ConsoleModifiers.Control) == ConsoleModifiers.Control));
		}
		/// <summary>Sends a function key with no modifiers.</summary>
		/// <param name="key">Function key.</param>
		public void SendToServer(FunctionKey key)
		{
			SendToServer(key, 0);
		}
		/// <summary>Sends a sequence of characters.</summary>
		/// <param name="text">Characters to send.</param>
		public void SendToServer(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}
			CheckDisposed();
			if (_channel == null)
			{
					throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");
			}
			if (!_channel.Connected)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the underlying channel is not connected.");
			}
			_processor.SendText(text);
		}
		/// <summary>Sends a sequence of bytes.</summary>
		/// <param name="data">The data to send.</param>
		/// <param name="offset">The start index of the data to send.</param>
		/// <param name="count">The number of bytes to send.</param>
		public void SendToServer(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			if (offset + count > data.Length)
			{
				throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
			}
			CheckDisposed();
			if (_channel == null)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");
			}
			if (!_channel.Connected)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the underlying channel is not connected.");
			}
			_channel.Send(data, offset, count);
		}
		/// <summary>Sends a break signal of the given length.</summary>
		public void SendBreak(int breakLength)
		{
			if (_channel == null)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");
			}
			_channel.SendBreak(breakLength);
		}
		/// <summary>Saves captured terminal data.</summary>
		/// <param name="output">Destination stream.</param>
		/// <param name="format">Capture format.</param>
		/// <param name="options">Capture options.</param>
		[SecurityPermission (SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
		public void Save(Stream output, TerminalCaptureFormat format, TerminalCaptureOptions options)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			CheckDisposed();
			_console.Save(output, format, options, _console.CurrentFont, cYRlxwZ.CaptureBuffer.Buffer);
		}
		/// <summary>Saves captured terminal data to a file.</summary>
		/// <param name="path">Destination file path.</param>
		/// <param name="format">Capture format.</param>
		/// <param name="options">Capture options.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Save(string path, TerminalCaptureFormat format, TerminalCaptureOptions options)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			CheckDisposed();
			using (Stream file = File.Create(path))
			{
				Save(file, format, options);
			}
		}
		/// <summary>Saves captured terminal data.</summary>
		/// <param name="output">Destination stream.</param>
		/// <param name="format">Capture format.</param>
		[SecurityPermission (SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
		public void Save(Stream output, TerminalCaptureFormat format)
		{
			Save(output, format, TerminalCaptureOptions.None);
		}
		/// <summary>Saves captured terminal data to a file.</summary>
		/// <param name="path">Destination file path.</param>
		/// <param name="format">Capture format.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Save(string path, TerminalCaptureFormat format)
		{
			Save(path, format, TerminalCaptureOptions.None);
		}
		/// <summary>Gets currently selected text.</summary>
		/// <returns>Selected text. If no text is selected null is returned.</returns>
		public string GetSelectedText()
		{
			return _console.GetSelectedText();
		}
		public void SetSelection(int startColumn, int startRow, int endColumn, int endRow)
		{
			if (_selecting)
			{
				return;
			}
			if (_selectionMode == TextSelectionMode.Block)
			{
				Point sp = new Point(Math.Min(startColumn, endColumn), Math.Min(startRow, endRow));
				Point ep = new Point(Math.Max(startColumn, endColumn), Math.Max(startRow, endRow));
				_console.Select(sp, ep, true);
			}
			else if (endRow < startRow || (endRow == startRow && endColumn < startColumn))
			{
				_console.Select(new Point(endColumn, endRow), new Point(startColumn, startRow), false);
			}
			else
			{
				_console.Select(new Point(startColumn, startRow), new Point(endColumn, endRow), false);
			}
		}
		public void ResetSelection()
		{
			SetSelection(0, 0, 0, 0);
		}
		#endregion
		#region this is taken from System.Windows.Forms.Control
		bool ITerminal.IsDisposed
		{
			get
			{
				return IsDisposed;
			}
		}
		#endregion
	}
}

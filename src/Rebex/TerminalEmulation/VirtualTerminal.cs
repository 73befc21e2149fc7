using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Text;
using System.Security.Permissions;

namespace Rebex.TerminalEmulation
{

	/// <summary>
	/// Provides a virtual terminal (VT) based on the ANSI/ISO-6429 standard.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Instances of this class represent virtual terminals. The terminals can be used to connect
	/// to a telnet server of some type and interact with users. Incoming data can be processed in
	/// a synchronous manner using the <see cref="Expect(string,int)"/> method with a
	/// corresponding <see cref="Process()"/> method or asynchronously. For asynchronous mode,
	/// use the <see cref="VirtualTerminal.DataReceived"/> event.
	/// </para>
	/// <para>
	/// This virtual terminal uses a particular character encoding. When binding the terminal to a
	/// shell channel, the constructor of the channel is provided with an instance of terminal options
	/// that contain the encoding. It is therefore required to choose an encoding in order to let
	/// the channel use the correct encoding.
	/// </para>
	/// </remarks>
	public sealed class VirtualTerminal : ITerminal, IDisposable
	{
		/// <summary>
		/// Initializes a new virtual terminal.
		/// </summary>
		/// <param name="columns">Number of columns of the virtual terminal.</param>
		/// <param name="rows">Number of rows of the virtual terminal.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="columns" />, or
		/// <paramref name="rows" /> is less than 1 or greater than or equal to 1024</exception>
		public VirtualTerminal(int columns, int rows) : this(columns, rows, 0)
		{
		}


		private class WindowConsole : cYRlxwZ.TerminalConsole
		{
			private VirtualTerminal _window;


		/// <summary>
		/// Initializes a new instance of the <see cref="WindowConsole" /> class.
		/// </summary>
		public WindowConsole(int width, int height, VirtualTerminal window) : base(width, height)
		{
			_window = window;
		}


		public override void RemoteResize(int width, int height)
		{
			_window.OnRemoteResize(new RemoteResizeEventArgs(width, height));
		}

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VirtualTerminal" /> class.
		/// </summary>
		/// <param name="columns">The columns.</param>
		/// <param name="rows">The rows.</param>
		/// <param name="historyMaxLength">Maximum number of lines that may remain above the terminal screen.
		/// Values greater than 1000 are limited to 1000.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <para><paramref name="columns"/> is less than 1 or greater or equal to 1024.</para>
		/// <para>-or-</para>
		/// <para><paramref name="rows"/> is less than 1 or greater or equal to 1024.</para>
		/// <para>-or-</para>
		/// <para>historyMaxLength is negative.</para>
		/// </exception>
		public VirtualTerminal(int columns, int rows, int historyMaxLength)
		{
			if (columns <= 0 || columns >= 1024)
				throw new ArgumentOutOfRangeException("columns", columns, "Argument is out of range of valid values.");

			if (rows <= 0 || rows >= 1024)
				throw new ArgumentOutOfRangeException("rows", rows, "Argument is out of range of valid values.");

			if (historyMaxLength < 0)
				throw new ArgumentOutOfRangeException("historyMaxLength", historyMaxLength, "Argument is out of range of valid values.");

			if (historyMaxLength > 1000)
				historyMaxLength = 1000;

			_console = new WindowConsole(columns, rows, this);
			_console.HistoryMaxLength = historyMaxLength;
			_processor = new cYRlxwZ.TerminalProcessor(_console);
			_buffer = new TerminalScreen(_console, _processor);
			_options = _processor.Options;
			_console.SetOptions(_options);
			_font = TerminalFont.Default;
		}


		/// <summary>
		/// RemoteResize event.
		/// </summary>
		public event RemoteResizeEventHandler RemoteResize;


		private void OnRemoteResize(RemoteResizeEventArgs e)
		{
			RemoteResizeEventHandler handler = this.RemoteResize;
			if (handler != null)
				handler(this, e);
		}


		/// <summary>
		/// Occurs whenever any data are received from the remote server.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Subscribe to this event and act as appropriate when any data are received.
		/// Use in conjunction with the <see cref="Bind(IShellChannelFactory)"/> method which
		/// establishes connection to the server.
		/// </para>
		/// </remarks>
		public event DataReceivedEventHandler DataReceived
		{
			add { _processor.DataReceived += value; }
			remove { _processor.DataReceived -= value; }
		}


		private void ThrowIfDisposed()
		{
			if (_disposed)
				throw new ObjectDisposedException("VirtualTerminal");
		}


		/// <summary>
		/// Indicates whether virtual terminal is disposed.
		/// </summary>
		/// <value><c>true</c> if virtual terminal is disposed; <c>false</c> otherwise.</value>
		/// <remarks>
		/// Note that this property can also return <c>false</c> and yet the virtual terminal may be irreversibly broken. Handle
		/// <see cref="ObjectDisposedException"></see> when calling methods on virtual terminal.
		/// </remarks>
		public bool IsDisposed
		{
			get { return this._disposed; }
		}


    /// <summary>
    /// Releases all resources used by this virtual terminal.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Calling this method releases all resources used by the virtual terminal. It is no
    /// longer safe to access any properties or methods of this instance.
    /// </para>
    /// </remarks>
    public void Dispose()
    {
      if (!_disposed)
      {
        _disposed = true;
        _console.Release();

        if (_channel != null)
        {
          _processor.SetChannel(null);
          _channel.Close();
          _channel = null;
        }
      }

      GC.SuppressFinalize(this);
    }


		/// <summary>
		/// Gets the size of a single character cell. It is determined by the terminal font.
		/// </summary>
		/// <value>Width and height of a character cell.</value>
		public Size CellSize
		{
			get { return new Size(_font.Width, _font.Height); }
		}


		/// <summary>
		/// Gets the virtual terminal screen. The screen can be used to examine the state of the virtual terminal.
		/// </summary>
		/// <value>The virtual terminal screen.</value>
		public TerminalScreen Screen
		{
			get { return this._buffer; }
		}


		/// <summary>
		/// Gets or sets the virtal terminal font.
		/// </summary>
		/// <value>The virtual terminal font.</value>
		/// <exception cref="ArgumentNullException">The <paramref name="value" /> is <c>null</c>.</exception>
		public TerminalFont TerminalFont
		{
			get { return _font; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				ThrowIfDisposed();

				_font = value;
			}
		}


		/// <summary>
		/// Gets or sets the virtual terminal <see cref="TerminalPalette">palette</see>.
		/// </summary>
		/// <value>The virtual terminal palette.</value>
		/// <exception cref="ArgumentNullException">The <paramref name="value" /> is <c>null</c>.</exception>
		public TerminalPalette Palette
		{
			get { return _console.Palette; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				this.ThrowIfDisposed();

				_console.Palette = value;
			}
		}


		/// <summary>
		/// Gets or sets the virtual terminal options.
		/// </summary>
		/// <value>The virtual terminal options.</value>
		/// <exception cref="ArgumentNullException">The <paramref name="value" /> is <c>null</c>.</exception>
		public TerminalOptions Options
		{
			get { return _options; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				this.ThrowIfDisposed();

				if (value == _options)
					return;

				_options = value.Clone();
				_processor.Options = _options;
				_console.SetOptions(_options);
			}
		}


		/// <summary>
		/// Gets or sets the session recorder.
		/// </summary>
		/// <value>The session recorder.</value>
		/// <remarks>
		/// <para>
		/// Session recorder can be used to log all data received from remote server.
		/// This can be useful especially in debugging.
		/// </para>
		/// <para>
		/// By default, no session recorder is used.
		/// </para>
		/// </remarks>
		public TextWriter Recorder
		{
			get { return _processor.Recorder; }
			set { _processor.Recorder = value; }
		}


		/// <summary>
		/// Sets the screen size of the virtual terminal.
		/// </summary>
		/// <param name="columns">Number of columns of screen.</param>
		/// <param name="rows">Number of rows of screen.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <para><paramref name="columns" /> is less than 1 or greater or equal to 1024.</para>
		/// <para>-or-</para>
		/// <para><paramref name="rows" /> is less than 1 or greater or equal to 1024.</para>
		/// </exception>
		public void SetScreenSize(int columns, int rows)
		{
			if (columns <= 0 || columns >= 1024)
				throw new ArgumentOutOfRangeException("columns", columns, "Argument is out of range of valid values.");

			if (rows <= 0 || rows >= 1024)
				throw new ArgumentOutOfRangeException("rows", rows, "Argument is out of range of valid values.");

			this.ThrowIfDisposed();
			_console.SetSize(columns, rows);
			_processor.ResizeShell();
		}


		/// <summary>
		/// Establishes a connection to a remote virtual terminal server.
		/// </summary>
		/// <param name="factory">The shell channel factory.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="factory"/> is <c>null</c>.</exception>
		/// <exception cref="TerminalException">Virtual terminal is already bound to a shell channel.</exception>
		public void Bind(IShellChannelFactory factory)
		{
			if (factory == null)
				throw new ArgumentNullException("factory");

			ThrowIfDisposed();

			if (_channel != null)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "The terminal is already bound to a channel.");

			_channel = factory.CreateShellChannel(_options, _console.Columns, _console.Rows);
			_processor.SetChannel(_channel);
		}


		/// <summary>
		/// Closes the connection to the server.
		/// </summary>
		public void Unbind()
		{
			ThrowIfDisposed();

			if (_channel != null)
			{
				_processor.SetChannel(null);
				_channel.Close();
				_channel = null;
			}
		}


		/// <summary>
		/// Waits up to a specified number of milliseconds for a response.
		/// </summary>
		/// <param name="response">The expected response.</param>
		/// <param name="maximumWaitTime">The time in milliseconds to wait for a response.
		/// Negative values are treated as zero.</param>
		/// <returns><c>True</c> if the response was received, <c>false</c> otherwise.</returns>
		/// <remarks>
		/// <para>
		/// This method tests whether or not a specified response is located in the virtual
		/// terminal buffer. It waits for the specified response for the specified time.
		/// </para>
		/// <note type="caution">
		/// The comparison is performed only character by character and thus it does not
		/// use any localized string comparers. This comparison is not linguistically sensitive.
		/// </note>
		/// </remarks>
		/// <exception cref="ArgumentNullException">The <paramref name="response" /> is <c>null</c>.</exception>
		public bool Expect(string response, int maximumWaitTime)
		{
			if (response == null)
				throw new ArgumentNullException("response");

			ThrowIfDisposed();

			if (_channel == null)
				return false;

			if (maximumWaitTime < 0)
				maximumWaitTime = 0;

			StringBuilder stringBuilder = new StringBuilder();
			int deadline = Environment.TickCount + maximumWaitTime;

			_processor.SetPlainTextTarget(stringBuilder);

			do
			{
				int timeout = deadline - Environment.TickCount;
				int bytesReceived = _processor.Poll(timeout);
				if (bytesReceived <= 0)
				{
          if (bytesReceived < 0)
          {
            _channel = null;
            _processor.SetChannel(null);
          }
					_processor.SetPlainTextTarget(null);
					return false;
				}
				_processor.DecodeReceived();
			} while (_processor.Poll(0) > 0 || !((stringBuilder.Length >= response.Length) && stringBuilder.ToString(stringBuilder.Length - response.Length, response.Length).Equals(response)));

			_processor.SetPlainTextTarget(null);
			return true;
		}


		/// <summary>
		/// Blocks until either a connection is closed, data are available or maximum time allotted elapses.
		/// </summary>
		/// <param name="maximumWaitTime">The time in milliseconds to wait for a data.
		/// Value -1 (<see cref="Timeout.Infinite"></see>)
		/// specifies infinite wait for a data.</param>
		/// <returns>The terminal state.</returns>
		public TerminalState Process(int maximumWaitTime)
		{
			int bytesReceived;

			ThrowIfDisposed();

			if (_channel == null)
				return TerminalState.Disconnected;

			bytesReceived = _processor.Poll(maximumWaitTime);
			if (bytesReceived > 0)
			{
				_processor.DecodeReceived();
				return TerminalState.DataReceived;
			}

			if (bytesReceived < 0)
			{
				_channel = null;
				_processor.SetChannel(null);
				return TerminalState.Disconnected;
			}

			Thread.Sleep(10);
			return TerminalState.NoDataAvailable;
		}


		/// <summary>
		/// Blocks until either a connection is closed or data are available or maximum time allotted elapses.
		/// </summary>
		/// <param name="maximumWaitTime">The maximum time to wait for a data. It is limited to one hour.</param>
		/// <returns>The terminal state.</returns>
		public TerminalState Process(TimeSpan maximumWaitTime)
		{
			double timespan = maximumWaitTime.TotalMilliseconds;
			int time;

			if (timespan >= 3600000.0)
				time = 3600000;
			else if (timespan <= 0.0)
				time = 0;
			else
				time = (int)timespan;

			return Process(time);
		}


		/// <summary>
		/// Processes the data that are already available, without waiting for more.
		/// </summary>
		/// <returns>The terminal state.</returns>
		public TerminalState Process()
		{
			return Process(0);
		}


		/// <summary>
		/// Sends data to the remote end using the virtual terminal.
		/// </summary>
		/// <param name="key">Key to be sent.</param>
		/// <remarks>
		/// <para>
		/// Non-printable characters are encoded as escape sequences, and a particular windows form key is
		/// recognized.
		/// </para>
		/// </remarks>
		/// <exception cref="TerminalException"><para>Sending error occurred.</para>
		/// <para>-or-</para><para>Virtual terminal is not bound to any channel.</para>
		/// <para>-or-</para><para>Channel is not connected.</para></exception>
		public void SendToServer(ConsoleKeyInfo key)
		{
			this.ThrowIfDisposed();

			if (_channel == null)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");

			if (!_channel.Connected)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the underlying channel is not connected.");

			_processor.SendKey(key);
		}


		/// <summary>
		/// Sends data to the remote end using the virtual terminal.
		/// </summary>
		/// <param name="key">Function key to be sent.</param>
		/// <param name="modifiers">Modifier keys.</param>
		/// <remarks>
		/// <para>
		/// This method provides an easy way to send function keys with optional modifiers to the terminal.
		/// Currently, modifier keys are Shift, Control and Alt, and can be used in any combination.
		/// The method adds proper escape sequences according to <see cref="Options.FunctionKeysMode" />.
		/// </para>
		/// <note>
		/// When using Wyse60 terminal type (<see cref="TerminalType.Wyse60" />), modifier keys are not supported.
		/// Also some function keys are sent as special Wyse60 sequences when Wyse60 terminal type is used,
		/// and the function keys mode is not specified.
		/// </note>
		/// </remarks>
		/// <exception cref="TerminalException"><para>Sending error occurred.</para>
		/// <para>-or-</para><para>Virtual terminal is not bound to any channel.</para>
		/// <para>-or-</para><para>Channel is not connected.</para></exception>
		public void SendToServer(FunctionKey key, ConsoleModifiers modifiers)
		{
			SendToServer(new ConsoleKeyInfo('\0', (ConsoleKey)key,
				(modifiers & ConsoleModifiers.Shift) == ConsoleModifiers.Shift,
				(modifiers & ConsoleModifiers.Alt) == ConsoleModifiers.Alt,
				(modifiers & ConsoleModifiers.Control) == ConsoleModifiers.Control));
		}


		/// <summary>
		/// Sends data to the remote end using the virtual terminal.
		/// </summary>
		/// <param name="key">Function key to be sent.</param>
		/// <remarks>
		/// This method is equivalent to calling <see cref="SendToServer(FunctionKey,System.ConsoleModifiers)" />
		/// with no modifiers.
		/// </remarks>
		/// <exception cref="TerminalException"><para>Sending error occurred.</para>
		/// <para>-or-</para><para>Virtual terminal is not bound to any channel.</para>
		/// <para>-or-</para><para>Channel is not connected.</para></exception>
		public void SendToServer(FunctionKey key)
		{
			SendToServer(key, default(ConsoleModifiers));
		}


		/// <summary>
		/// Sends data to the remote end using the virtual terminal.
		/// </summary>
		/// <param name="text">Text to be sent to the remote end.</param>
		/// <remarks>
		/// <para>
		/// <paramref name="text" /> is converted into a byte representation using encoding specified 
		/// in <see cref="TerminalOptions.CharacterEncoding" />, see <see cref="Options" /> property.
		/// </para>
		/// <para>In this method, it is assumed all characters in <paramref name="text" /> parameter are printable.
		/// Nonprintable including nonascii characters are converted into the specified encoding.
		/// It is also not possible to send escape sequences defined by the ANSI/ISO-6429 standard.
		/// You should use <see cref="SendToServer(ConsoleKeyInfo)" /> if you want to send
		/// nonprintable characters or escape codes.
		/// </para>
		/// </remarks>
		/// <exception cref="TerminalException"><para>Sending error occurred.</para>
		/// <para>-or-</para><para>Virtual terminal is not bound to any channel.</para>
		/// <para>-or-</para><para>Channel is not connected.</para></exception>
		public void SendToServer(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			this.ThrowIfDisposed();

			if (_channel == null)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");

			if (!_channel.Connected)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the underlying channel is not connected.");

			_processor.SendText(text);
		}


		/// <summary>
		/// Sends data to the remote end using the virtual terminal.
		/// </summary>
		/// <param name="data">Buffer that contains the data to send.</param>
		/// <param name="offset">Zero-based position in the buffer at which to begin sending data.</param>
		/// <param name="count">Number of bytes to send.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data" /> is <c>null</c>.</exception>
		/// <exception cref="TerminalException"><para>Sending error occurred.</para>
		/// <para>-or-</para><para>Virtual terminal is not bound to any channel.</para>
		/// <para>-or-</para><para>Channel is not connected.</para></exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="offset" /> is less than zero.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="count" /> is less than zero.</exception>
		/// <exception cref="ArgumentException">The sum of <paramref name="offset" /> and
		/// <paramref name="count" /> is larger than the buffer length.</exception>
    /// <remarks>
    /// This method is a low-level method which sends the bytes to the channel as they are.
    /// </remarks>
		public void SendToServer(byte[] data, int offset, int count)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset");

			if (count < 0)
				throw new ArgumentOutOfRangeException("count");

			if (offset + count > data.Length)
				throw new ArgumentException("The sum of offset and count is larger than the buffer length.");

			this.ThrowIfDisposed();

			if (_channel == null)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");

			if (!_channel.Connected)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the underlying channel is not connected.");

			_channel.Send(data, offset, count);
		}


#pragma warning disable 1591
		public void SendBreak(int breakLength)
		{
			this.ThrowIfDisposed();

			if (_channel == null)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send data because the terminal is not bound to a channel.");

			_channel.SendBreak(breakLength);
		}

#pragma warning restore 1591


		/// <summary>
		/// Creates an image of terminal screen.
		/// </summary>
		/// <param name="output">The output stream where captured terminal image is stored.</param>
		/// <param name="format">Output format.</param>
		/// <param name="options">Capturing options.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="output" /> is <c>null</c>.</exception>
		/// <exception cref="ObjectDisposedException">Virtual terminal is disposed.</exception>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Save(Stream output, TerminalCaptureFormat format, TerminalCaptureOptions options)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			this.ThrowIfDisposed();

			_console.Save(output, format, options, _font, cYRlxwZ.CaptureBuffer.Buffer);
		}


		/// <summary>
		/// Creates an image of terminal screen.
		/// </summary>
		/// <param name="path">The path to the file where captured terminal image is stored.</param>
		/// <param name="format">Output format.</param>
		/// <param name="options">Capturing options.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="path" /> is <c>null</c>.</exception>
		/// <exception cref="ObjectDisposedException">Virtual terminal is disposed.</exception>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Save(string path, TerminalCaptureFormat format, TerminalCaptureOptions options)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			this.ThrowIfDisposed();

			using (Stream s = File.Create(path))
				this.Save(s, format, options);
		}


		/// <summary>
		/// Creates an image of terminal screen.
		/// </summary>
		/// <param name="output">The output stream where captured terminal image is stored.</param>
		/// <param name="format">Output format.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="output" /> is <c>null</c>.</exception>
		/// <exception cref="ObjectDisposedException">Virtual terminal is disposed.</exception>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Save(Stream output, TerminalCaptureFormat format)
		{
			Save(output, format, TerminalCaptureOptions.None);
		}


		/// <summary>
		/// Creates an image of terminal screen.
		/// </summary>
		/// <param name="path">The path to the file where captured terminal image is stored.</param>
		/// <param name="format">Output format.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="path" /> is <c>null</c>.</exception>
		/// <exception cref="ObjectDisposedException">Virtual terminal is disposed.</exception>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public void Save(string path, TerminalCaptureFormat format)
		{
			Save(path, format, TerminalCaptureOptions.None);
		}


		#region Class data

		private bool _disposed;
		private readonly cYRlxwZ.TerminalProcessor _processor;
		private readonly cYRlxwZ.TerminalConsole _console;
		private readonly TerminalScreen _buffer;
		private ShellChannel _channel;
		private TerminalFont _font;
		private TerminalOptions _options;

		#endregion

	}
}

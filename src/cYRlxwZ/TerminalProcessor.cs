/*
 * Connects a shell channel, a decoder, an input encoder and a console. DecodeReceived pulls
 * received text in bounded batches inside one console update, copies it to an optional recorder
 * with timing checkpoints, and decodes it. While decoding, the decoder calls back AppendRawData
 * and AppendStrippedData; the buffers are passed to DataReceived once and then cleared. Keys and
 * text go out through the encoder and Send, which can echo locally. ReportMouse builds six-byte
 * mouse reports from the decoder's mouse mode.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	internal class TerminalProcessor
	{
		private readonly ShellConnection _channel;

		private readonly IConsole _console;

		private readonly ITerminalDecoder _decoder;

		private readonly IInputConverter _encoder;

		private readonly StringBuilder _builder;

		private readonly StringBuilder _rawData;

		private readonly StringBuilder _strippedData;

		/// <summary>
		/// Set by SetPlainTextTarget; null means stripped text isn't copied anywhere.
		/// </summary>
		private StringBuilder _appendData;

		// Terminal buffering policy
		private BufferingLevel _buffering;

		// Terminal options
		private TerminalOptions _options;

		// attached recorder
		private TextWriter _recorder;

		/// <summary>
		/// The tick count of the last checkpoint written to the recorder.
		/// </summary>
		private int _lastCheckpoint;

		/// <summary>
		/// Set whenever the recorder changes, so the first receive only starts the clock.
		/// </summary>
		private bool _firstCheckpoint;

		private DataReceivedEventHandler _dataReceived;

		// gets or sets terminal options
		public TerminalOptions Options
		{
			get
			{
				return _options;
			}
			set
			{
				// The constructor sets Options only after creating the decoder and encoder, since
				// this setter uses both.
				_options = value;
				_decoder.Options = value;
				_encoder.Options = value;
				_channel.SetOptions(value);
			}
		}

		private bool _scrollbackResetOnDisplayActivity = true;

		public bool ScrollbackResetOnDisplayActivity
		{
			get
			{
				return _scrollbackResetOnDisplayActivity;
			}
			set
			{
				_scrollbackResetOnDisplayActivity = value;
			}
		}

		// sets the builder that receives the plain text data
		public void SetPlainTextTarget(StringBuilder target)
		{
			_appendData = target;
		}

		// gets or sets terminal recorder
		public TextWriter Recorder
		{
			get
			{
				return _recorder;
			}
			set
			{
				if (_recorder != value)
				{
					_recorder = value;
					_firstCheckpoint = true;

					if (value != null)
					{
						// A recording starts with the current size, in the format SizeSequences
						// uses.
						_recorder.Write(_decoder.SizeSequences);
					}
				}
			}
		}

		// attaches a channel to the terminal
		public void SetChannel(ShellChannel channel)
		{
			_channel.SetChannel(channel);

			if (_recorder != null)
			{
				_recorder.Flush();
			}
		}

		// occurs when data has been received
		public event DataReceivedEventHandler DataReceived
		{
			add
			{
				_dataReceived += value;
			}
			remove
			{
				_dataReceived -= value;
			}
		}

		/// <exclude/>
		internal TerminalProcessor(IConsole console)
		{
			_console = console;

			_channel = new ShellConnection();
			_builder = new StringBuilder();
			_rawData = new StringBuilder();
			_strippedData = new StringBuilder();
			_decoder = new TerminalDecoder(this, console);
			_encoder = new ShellInputConverter();

			_buffering = BufferingLevel.Auto;

			Options = new TerminalOptions();
		}

		public void ResizeShell()
		{
			_channel.ResizeShell(_console.Columns, _console.Rows);

			if (_recorder != null)
			{
				_recorder.Write("\x1b[{0}$|\x1b[{1}*|", _console.Columns, _console.Rows);
			}
		}

		// waits until a packet is available or the timeout elapses
		public int Poll(int timeout)
		{
			int start = Environment.TickCount;

			while (true)
			{
				int available = _channel.CanReceive();
				// Returns the available count, or 0 on timeout.
				if (available != 0 || Environment.TickCount - start >= timeout)
				{
					return available;
				}

				Thread.Sleep(1);
			}
		}

		// returns the right buffering policy
		private BufferingLevel GetBuffering(int length)
		{
			if (_buffering != BufferingLevel.Auto)
			{
				return _buffering;
			}

			// Without a fixed level, size decides: 1 character gives None, 3 gives Low, 5 gives
			// Normal.
			switch (length)
			{
				case 0:
				case 1:
					return BufferingLevel.None;

				case 2:
				case 3:
				case 4:
					return BufferingLevel.Low;

				default:
					return BufferingLevel.Normal;
			}
		}

		// decodes data from a string
		public void Decode(StringBuilder data)
		{
			BufferingLevel buffering = GetBuffering(data.Length);
			_console.BeginUpdate(buffering);

			_decoder.Decode(data);

			_console.EndUpdate();
		}

		// decodes data from the channel
		public bool DecodeReceived()
		{
			bool result = false;

			int tickCount = Environment.TickCount;
			int received = 0;

			int available = _channel.CanReceive();
			if (available > 0)
			{
				if (_recorder != null)
				{
					if (!_firstCheckpoint)
					{
						int ticks = tickCount - _lastCheckpoint;

						// Writes a checkpoint only after 40 ms or more and never inside an escape
						// sequence, so the marker can't split one; 120 ms gives ESC [37;120].
						if (ticks >= 40 && !_decoder.InEscapeSequence)
						{
							_recorder.Write("\x1b[37;" + ticks + "]");
							_lastCheckpoint = tickCount;
						}
					}
					else
					{
						_firstCheckpoint = false;
						_lastCheckpoint = tickCount;
					}
				}

				if (_scrollbackResetOnDisplayActivity)
				{
					_console.SetScrollBack(0);
				}

				BufferingLevel buff = GetBuffering(available);
				_console.BeginUpdate(buff);

				result = true;

				try
				{
					// Stops after more than 8192 characters or 1000 ms, or when nothing more is
					// waiting.
					do
					{
						if (_channel.ReceiveAndWriteToBuffer(_builder) > 0)
						{
							if (_recorder != null)
							{
								_recorder.Write(_builder.ToString());
							}

							received += _builder.Length;
							_decoder.Decode(_builder);
							_builder.Length = 0;
						}
					}
					// set limits in case the bandwidth surpasses our processing capability
					while (received <= 8192 && Environment.TickCount - tickCount <= 1000 && _channel.CanReceive() > 0);
				}
				finally
				{
					_console.EndUpdate();

					// Runs in finally, so DataReceived fires even when decoding throws. _rawData
					// fills only while a handler is attached.
					if (_rawData.Length > 0)
					{
						OnDataReceived();

						_rawData.Length = 0;
						_strippedData.Length = 0;
					}
				}
			}

			return result;
		}

		private void OnDataReceived()
		{
			if (_dataReceived != null)
			{
				_dataReceived(this, new DataReceivedEventArgs(_rawData.ToString(), _strippedData.ToString()));
			}
		}

		// appends data to received raw data
		public void AppendRawData(string data)
		{
			if (_dataReceived != null)
			{
				_rawData.Append(data);
			}
		}

		// appends data to received plaintext data
		public void AppendStrippedData(string data)
		{
			if (_appendData != null)
			{
				_appendData.Append(data);
			}
			// The plain-text target and the event buffer are filled independently.
			if (_dataReceived != null)
			{
				_strippedData.Append(data);
			}
		}

		// gets the current mouse tracking mode
		public MouseMode MouseMode
		{
			get
			{
				return _decoder.MouseMode;
			}
		}

		// sends a key
		public void SendKey(ConsoleKeyInfo key)
		{
			string data = _encoder.InsertKey(key);
			Send(data, true);
		}

		// sends text
		public void SendText(string text)
		{
			string data = _encoder.InsertText(text);
			Send(data, true);
		}

		public void Send(string data, bool local_echo)
		{
			// don't accept null and empty strings
			if (data == null || data.Length == 0)
			{
				return;
			}

			if (local_echo && _options.LocalEcho)
			{
				_console.BeginUpdate(BufferingLevel.None);
				try
				{
					// Echoed text is decoded like received text, so it also enters the raw and
					// stripped buffers through the decoder's callbacks.
					_decoder.Decode(new StringBuilder(data));
				}
				finally
				{
					_console.EndUpdate();
				}
			}

			_channel.Send(data);
		}

		// has the last known mouse position
		private readonly byte[] _mouseData = new byte[6];
		private int _lastMouseX = -1;
		private int _lastMouseY = -1;

		public void ReportMouse(int column, int row, MouseButtons buttons, MouseAction action, bool shift, bool meta, bool control)
		{
			// Nothing is sent with no button, with tracking off, or when the mode is only Hilite.
			if ((buttons & MouseButtons.All) == 0 ||
				_decoder.MouseMode == 0 ||
				_decoder.MouseMode == MouseMode.Hilite)
			{
				return;
			}

			// Motion is reported only in Hilite, ButtonEvent or AnyEvent mode, and only when the
			// cell changes.
			if ((action & MouseAction.Motion) > 0)
			{
				if ((_decoder.MouseMode & (MouseMode.Hilite | MouseMode.ButtonEvent | MouseMode.AnyEvent)) == 0)
				{
					return;
				}
				if (_lastMouseX == column && _lastMouseY == row)
				{
					return;
				}
				_lastMouseX = column;
				_lastMouseY = row;
			}

			// Coordinates are offset by 33 and capped at 255: column 0 becomes 33.
			column = Math.Min(255, 33 + column);
			row = Math.Min(255, 33 + row);

			_mouseData[0] = (byte)27;
			_mouseData[1] = (byte)'[';
			_mouseData[2] = (byte)'M';
			_mouseData[4] = (byte)column;
			_mouseData[5] = (byte)row;

			// Base 32, plus 4 for shift, 8 for meta, 16 for control and 32 for pure motion. A left
			// press with control gives 48.
			int code = 32;

			if (shift)
			{
				code |= 4;
			}
			if (meta)
			{
				code |= 8;
			}
			if (control)
			{
				code |= 16;
			}

			if (action == MouseAction.Motion)
			{
				code += 32;
			}

			// A release sends button bits 3, clears the released buttons and resets the last
			// position, so the next motion is reported.
			if (action == MouseAction.Released)
			{
				_mouseData[3] = (byte)(code | 3);
				_channel.Send(_mouseData);
				_pressedButtons = (_pressedButtons & ~buttons);
				_lastMouseX = _lastMouseY = -1;
				return;
			}

			// Left, middle and right are checked in that order, and only the first reportable one
			// is sent.
			if (IsButtonReported(action, buttons, MouseButtons.Left))
			{
				_mouseData[3] = (byte)code;
				_channel.Send(_mouseData);
			}
			else if (IsButtonReported(action, buttons, MouseButtons.Middle))
			{
				_mouseData[3] = (byte)(code | 1);
				_channel.Send(_mouseData);
			}
			else if (IsButtonReported(action, buttons, MouseButtons.Right))
			{
				_mouseData[3] = (byte)(code | 2);
				_channel.Send(_mouseData);
			}

			_pressedButtons |= buttons;
		}

		private MouseButtons _pressedButtons;

		private bool IsButtonReported(MouseAction action, MouseButtons buttons, MouseButtons button)
		{
			if (action == MouseAction.Motion)
			{
				return ((buttons & button) > 0);
			}
			else
			{
				// A press is reported only for a button not already held.
				return ((buttons & button) > 0 && (_pressedButtons & button) == 0);
			}
		}
	}
}

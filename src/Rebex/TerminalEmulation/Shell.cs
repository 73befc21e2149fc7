using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using cYRlxwZ;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Provides a set of methods and properties which enable to send and receive
	/// data through a remote pseudo-terminal backend from client.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	/// <remarks>
	/// Each Shell instance should process only one operation at a time. If user starts an operation
	/// before the previous one has completed the
	/// <see cref="Rebex.TerminalEmulation.TerminalException" /> will be thrown. However the operation
	/// <see cref="M:Rebex.TerminalEmulation.Shell.Close" /> can be called at any time.
	/// </remarks>
	public abstract class Shell
	{
		private readonly ShellConnection	_channel;
		private	readonly TerminalOptions		_options;

		// Shell mode. 
		private ShellMode				_mode;

		// Mode of a shell executing a remote command.
		private const ShellMode			RemoteExecuteMode = (ShellMode)(-1);

		// Determines whether the connection to the remote computer is still active.
		private bool					_connected;

		// Time of last receive operation.
		private int						_lastReceived;

		// The timeout for some socket read and write operations.
		private int						_timeout = 1000 * 60;

		// Received data.
		private readonly StringBuilder	_received = new StringBuilder();

		// Last end characters.
		private string					_ending;

		// Prompt coordinates.
		private int						_promptPosition;
		private int						_promptLength;
		private bool					_promptReal;

		// Command exit code.
		private int						_exitCode;

		private string					_magic;

		// Prompt string.
		private string					_prompt;

		// Prompt regular expression.
		private Regex					_regex;

		// Whether the remote side echos.
		private bool					_echo;

		// Whether the shell is DOS.
		private bool					_dos;

		// Command addinitional codes.
		private string					_prepend;
		private string					_append;
		private string					_redirect;

		// Whether to strip escape sequences.
		private bool					_stripEscapeSequences;
		private readonly Decoder _escapeSequenceDetector = new Decoder();

		// Whether to hide some of the escape sequences that could have been used to edit command line.
		private readonly Decoder _sendCommandEscapeSequenceDetector = new Decoder();
		private readonly StringBuilder	_sendCommandBuilder = new StringBuilder();

		// Buffered CR character used to distinguish CR, CRLF and LF line endings.
		private char					_bufferedChar;

		// End of response.
		public const char				EndOfResponse = (char)0xFFFF;

		// Provide exclusive access to methods.
		private bool					_locked;

		// Provide synchronization.
		private object					_sync;

		private const int				FindBlockLength = 1024;
		private const int				FindPromptDelay = 100;
		private const int				ReadCharPromptDelay = 500;
		private const int				ReadCharNewEmptyLineDelay = 200;

		// initialize instance

		/// <summary>
		/// Initializes the new instance of the Shell class and specifies a channel used for communication
		/// with remote shell.
		/// </summary>
		/// <param name="channel">The ShellChannel object specifying the channel used for communication
		/// with remote shell.</param>
		protected Shell(ShellChannel channel)
		{
			_sync = new object();
			// initialize the communication
			_connected = true;
			_channel = new ShellConnection();
			_channel.SetChannel(channel);

			_options = new TerminalOptions();
			_channel.SetOptions(_options);

			if ((channel.Options & ShellChannelOptions.AwaitingPrompt) != 0)
			{
				_promptPosition = -3;
			}
			else
			{
				_promptPosition = -2;
			}

			if ((channel.Options & ShellChannelOptions.RemoteExecute) != 0)
			{
				_mode = RemoteExecuteMode;
			}

			Prompt = null;
			_stripEscapeSequences = true;
			_bufferedChar = EndOfResponse;
		}

		// Converts a prompt mask to a regular expression.
		private static string ConvertMask(string mask)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < mask.Length; i++)
			{
				char c = mask[i];
				if (c < ' ')
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Prompt contains invalid character 0x{0:X2} at position {1}.", (int)c, i), "value");
				}
				if ("$()+.[\\^{}|".IndexOf(c) >= 0)
				{
					sb.Append('\\');
				}
				else if (c == '*')
				{
					sb.Append('.');
				}
				else if (c == '?')
				{
					c = '.';
				}
				sb.Append(c);
			}
			sb.Append('$');
			return sb.ToString();
		}

		// Converts a plain prompt string to a regular expression.
		private static string ConvertString(string text)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c < ' ')
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Prompt contains invalid character 0x{0:X2} at position {1}.", (int)c, i), "value");
				}
				if ("$()+.[\\^{}|*?".IndexOf(c) >= 0)
				{
					sb.Append('\\');
				}
				sb.Append(c);
			}
			sb.Append('$');
			return sb.ToString();
		}

		// Makes sure the regular expression matches up to the end of the line.
		private static string FindPromptRegex(string regex)
		{
			if (!regex.EndsWith("$"))
			{
				return regex + "$";
			}

			int i = regex.Length - 2;
			for (; i >= 0; i--)
			{
				if (regex[i] != '\\')
					break;
			}

			// the final '$' is escaped
			if (((regex.Length - i) & 1) != 0)
			{
				return regex + "$";
			}
			return regex;
		}

		private static int ParseInt32(string value)
		{
			int result;
			int.TryParse(value, NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out result);
			return result;
		}

		private void Lock()
		{
			lock (_sync)
			{
				if (_locked)
				{
					throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Another operation is pending.");
				}
				_locked = true;
			}
		}

		private void Unlock()
		{
			lock (_sync)
			{
				_locked = false;
			}
		}

		/// <summary>
		/// Closes the current connection.
		/// </summary>
		/// <remarks>
		/// Close method automatically makes the operations with the other party to close the connection.
		/// However some implementations of the other party may throw an exception if they detect
		/// abort of the connection.
		/// </remarks>
		public void Close()
		{
			_channel.Disconnect();
			_connected = false;
		}

		/// <summary>
		/// Gets remote command exit code.
		/// </summary>
		/// <returns>Remote command exit code.</returns>
		public int GetExitCode()
		{
			if (_dos && _promptPosition == 0)
			{
				SendCommand("echo %ERRORLEVEL%");
				string str = Input(false, null);
				int pos = str.IndexOf('\n');
				if (pos > 0)
				{
					str = str.Substring(0, pos).TrimEnd();
					_exitCode = ParseInt32(str);
				}
			}
			return _channel.GetExitCode(_exitCode);
		}

		/// <summary>
		/// Detects well-known shell.
		/// </summary>
		protected void DetectKnownShell()
		{
			_promptPosition = 0;
			_regex = null;
			_prompt = null;
			_mode = ShellMode.WellKnownShell;

			string qz = "qz" + "-";

			// detect echo
			string magic, str, shell, lastStatus;
			int magicTicks = Environment.TickCount;
			magic = qz + magicTicks.ToString("X8", CultureInfo.InvariantCulture) + "-";
			_magic = magic + ":";
			SendCommand("echo y" + magic + ":0");
			str = Input(false, null);
			if (str == null)
			{
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Unsupported shell - echo command not supported.");
			}
			else if (str.EndsWith("echo y"))
			{
				_echo = true;
				RemovePrompt();
				str = Input(false, null);
				if (str != "y")
				{
					throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Unsupported shell - unexpected echo command output.");
				}
			}

			// detect shell type & exit code support
			_channel.TreatExtendedDataAsNormal = true;
			SendCommand("echo $? ; echo " + magic + ":0");
			str = Input(false, "Illegal variable name.", "Variable syntax");
			if (str == "$? ; echo ")
			{
				// DOS-like input echo
				_channel.TreatExtendedDataAsNormal = false;
				SendCommand("set PROMPT=" + _magic);
				_dos = true;
				str = Input(false, null);

				// exit code not handled by cmd.exe prompt
				SendCommand("echo %ERRORLEVEL%");
				str = Input(false, null);
				if (!str.StartsWith("0\n"))
				{
					throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Unsupported shell - looks DOS-like but does not report exit code.");
				}
				_append = " 2>&1";
				return;
			}

			shell = null;
			lastStatus = "?";
			switch (str)
			{
				case "Variable syntax\n":
				case "Illegal variable name.\n":
					// csh, tcsh
					_promptReal = true;
					shell = "-csh";
					lastStatus = "status";
					break;
				default:
					_channel.TreatExtendedDataAsNormal = false;
					if (str == "\n")
					{
						SendCommand("echo $status ; echo " + magic + ":0");
						str = Input(false, null);
						lastStatus = "status";
					}
					if (str != "0\n")
					{
						throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Unsupported shell - unable to determine exit code.");
					}
					break;
			}
			_append = " ; " + "echo " + magic + ":$" + lastStatus;

			// determine redirection
			if (!_echo)
			{
				// still don't know the shell...
				if (shell == null)
				{
					// find shell name
					SendCommand("echo $0");
					str = Input(false, null);
					shell = str.TrimEnd('\n', '\r');

					switch (shell)
					{
						case "-csh":
						case "-tcsh":
							_redirect = " >& /dev/stdout";
							break;
						case "-sh":
						case "-ksh":
						case "-bash":
							// 2>&1 before general redirection protects stdout but stderr is mixed into output
							SendCommand("echo 0 >&2");
							str = Input(false, null);
							if (str.Length == 0)
							{
								_append = " 2>&1" + _append;
							}
							else if (str != "0\n")
							{
								throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Unsupported shell - unable read response.");
							}
							break;
						default:
							throw new TerminalException(TerminalExceptionStatus.OperationFailure, string.Format("Unsupported shell '{0}'.", str));
					}
				}
			}
			else
			{
				_prepend = "echo " + magic + ":$" + lastStatus + " ; ";
			}

			SendCommand("unset TERM");
			str = Input(false, null);
		}

		/// <summary>
		/// Gets or sets the encoding for comunication between remote pseudo-terminal and user.
		/// </summary>
		public Encoding Encoding
		{
			get { return _options.Encoding; }
			set { _options.Encoding = value; }
		}

		/// <summary>
		/// Gets or sets the time-out value, in milliseconds, for reading responses.
		/// </summary>
		/// <returns>
		/// An <see cref="System.Int32"/> value that specifies the time-out, in milliseconds,
		/// allowed for reading responses. The default value is 60000 (60 seconds);
		/// a value of -1 indicates unlimited timeout.
		/// </returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// The specified value is less than -1.
		/// </exception>
		public int Timeout
		{
			get
			{
				if (_timeout == int.MaxValue)
					return -1;
				else
					return _timeout;
			}
			set
			{
				if (value < -1)
				{
					throw new ArgumentOutOfRangeException("value", value, "Timeout is out of range of valid values.");
				}
				else if (value < 1)
				{
					_timeout = -1;
				}
				else if (value < 1000)
				{
					_timeout = 1000;
				}
				else
				{
					_timeout = value;
				}
			}
		}

		/// <summary>
		/// Gets a value of whether the channel is connected.
		/// </summary>
		/// <seealso cref="M:Rebex.TerminalEmulation.Shell.Close" />
		public bool Connected
		{
			get { return _connected; }
		}

		/// <summary>
		/// Controls whether ANSI/VT-like escape sequences are hidden from the
		/// result of ReadChar and ReadLine methods.
		/// </summary>
		/// <value>False to show escape sequences.</value>
		public bool StripEscapeSequences
		{
			get { return _stripEscapeSequences; }
			set { _stripEscapeSequences = value; }
		}
		/// <summary>
		/// Gets the mode of the remote shell.
		/// </summary>
		public ShellMode Mode
		{
			get
			{
				if (_mode < 0)
					return ShellMode.WellKnownShell;
				return _mode;
			}
		}

		/// <summary>
		/// Gets or sets the prompt string.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Prompt strings can be specified as a plain string or a regular expression.
		/// </para><para>
		/// To specify a regular expression prepend the prompt string
		/// with <c>"regex:"</c>&#160;prefix. Mind that expression should
		/// match up to the end of the line to be effectively used
		/// (i.e. the last character of received response string).
		/// </para><para>
		/// Similarly it is possible to use <c>?</c> and <c>*</c> placeholders (masks) by
		/// adding <c>"mask:"</c>&#160;prefix. These placeholders are widely supported by
		/// various shells.
		/// </para><para>
		/// Without a prefix or with the <c>"string:"</c>&#160;prefix, all special characters are
		/// treated as plain text.
		/// </para>
		/// </remarks>
		public string Prompt
		{
			get { return _prompt; }
			set
			{
				_prompt = value;
				if (value == null)
				{
					_regex = null;
					return;
				}
				if (value.StartsWith("regex:"))
				{
					value = value.Substring(6);
					value = FindPromptRegex(value);
				}
				else if (value.StartsWith("mask:"))
				{
					value = value.Substring(5);
					value = ConvertMask(value);
				}
				else if (value.StartsWith("string:"))
				{
					value = value.Substring(7);
					value = ConvertString(value);
				}
				else
				{
					value = ConvertString(value);
				}
				_regex = new Regex(value, RegexOptions.Multiline);
			}
		}

		/// <summary>
		/// Gets whether the remote shell is running a command.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				lock (_sync)
				{
					if (!_connected && _received.Length == 0)
						return false;
					else if (_promptPosition == -3)
						return false;
					else if (!_promptReal)
						return true;
					else if (_promptPosition == 0)
						return false;
					else
						return true;
				}
			}
		}

		/// <summary>
		/// Sends a command to the remote shell.
		/// </summary>
		/// <param name="command">
		/// The input/command to send.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// <para><paramref name="command" /> is a null reference.</para>
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <para><paramref name="command" /> can not spread over
		/// multiple lines or contain line-ending character.</para>
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// <para>Prompt property was not set or initial server reply was
		/// not received (e.g. connection closed, command is currently
		/// being executed and expecting input or remote command had
		/// timed out).</para>
		/// </exception>
		public void SendCommand(string command)
		{
			SendCommand(command, false);
		}

		/// <summary>
		/// Sends a command to the remote shell and hides any escape sequences
		/// that could be used by local shell to edit command line.
		/// </summary>
		/// <param name="command">
		/// The input/command to send.
		/// </param>
		/// <param name="password">
		/// Determines whether to skip waiting for the echo of the command
		/// (e.g. a password is usually not echoed by the remote side).
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// <para><paramref name="command" /> is a null reference.</para>
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <para><paramref name="command" /> can not spread over
		/// multiple lines or contain line-ending character.</para>
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// <para>Prompt property was not set or initial server reply was
		/// not received (e.g. connection closed, command is currently
		/// being executed and expecting input or remote command had
		/// timed out).</para>
		/// </exception>
		public void SendCommand(string command, bool password)
		{
			if (command == null)
				throw new ArgumentNullException("command");

			for (int i = 0; i < command.Length; i++)
			{
				char c = command[i];
				if ((c >= '\x7F' && c <= '\x9F') || c < ' ')
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Command contains invalid character 0x{0:X2} at position {1}.", (int)command[i], i), "command");
				}
			}

			if (command.EndsWith(@"\"))
			{
				int i = command.Length - 1;
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Command contains invalid character 0x{0:X2} at position {1}.", (int)command[i], i), "command");
			}

			Lock();
			try
			{
				_exitCode = 0;
				if (_mode != ShellMode.Prompt)
				{
					if (_promptPosition != 0)
						throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send command while running.");
					_received.Remove(0, _promptLength);
					_promptPosition = -2;

					if (!_promptReal)
					{
						SendChars(command + "\n");
						if (_echo)
						{
							Input(true, null);
						}
						return;
					}

					// filter command
					if (_redirect != null || _append != null)
					{
						int pos = command.IndexOf('#');
						if (pos >= 0)
						{
							command = command.Substring(0, pos);
						}
					}
					if (_prepend != null)
					{
						command = _prepend + command;
					}
					if (_redirect != null && command.IndexOf('>') < 0)
					{
						command += _redirect;
					}
					if (_append != null)
					{
						command += _append;
					}

					SendChars(command + "\n");
					if (!_echo)
					{
						return;
					}

					if (!_dos)
					{
						Input(false, null);
						if (_promptPosition != 0)
						{
							if (_channel.CanReceive() >= 0)
							{
								throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Unable to process command.");
							}
						}
						else
						{
							_received.Remove(0, _promptLength);
							_promptPosition = -2;
						}
						return;
					}

					// cmd.exe echoes the command, the echo is consumed below
				}
				else
				{
					if (_promptPosition == -3)
					{
						_promptPosition = -2;
						Input(false, null);
					}

					if (_promptPosition != 0)
						throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot send command while running.");
					_received.Remove(0, _promptLength);
					_promptPosition = -2;
					SendChars(command + "\r");
				}

				// expect echo
				while (command.Length > 0)
				{
					string sent = Input(true, null);
					if (password)
						break;
					if (sent != string.Empty)
					{
						ProcessString(_sendCommandEscapeSequenceDetector, _sendCommandBuilder, sent);
						if (_sendCommandBuilder.Length > 0 && command.StartsWith(_sendCommandBuilder.ToString()))
						{
							command = command.Substring(_sendCommandBuilder.Length);
						}
						else if (sent != null || _connected)
						{
							throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Unable to process command.");
						}
						else if (command.ToLower() == "exit")
						{
							break;
						}
						else
						{
							throw new TerminalException(TerminalExceptionStatus.ReceivingError, "Connection closed.");
						}
					}
				}

				_promptPosition = -2;
			}
			finally
			{
				Unlock();
			}
		}

		// Process keyboard escape sequences to get on-screen command.
		private void ProcessString(Decoder decoder, StringBuilder sb, string s)
		{
			decoder.Reset();
			sb.Length = 0;
			if (s == null)
				return;

			// assume immediate echo
			int immediateRemove = 0;

			for (int i = 0; i < s.Length; i++)
			{
				// ignore echo translations
				if (s[i] == ' ')
				{
					if (i + 1 < s.Length)
					{
						char c = s[i + 1];
						if (c == '\r' || c == '\b')
						{
							i++;
							continue;
						}
					}
				}

				if (decoder.Eat(s[i]))
				{
					if (decoder.IsCUU)
					{
						immediateRemove = _channel.Width * decoder.CUUValue;
						if (i + 1 < s.Length && (s[i + 1] == '\r' || s[i + 1] == '\b'))
						{
							i++;
						}
					}
					else if (decoder.IsCUF)
					{
						sb.Append(' ', decoder.CUFValue);
					}
					else if (decoder.IsCUB)
					{
						int removeCount = decoder.CUBValue;
						if (removeCount > sb.Length)
						{
							sb.Length = 0;
						}
						else
						{
							sb.Length -= removeCount;
						}
					}
				}
				else if (immediateRemove > 0)
				{
					immediateRemove--;
				}
				else
				{
					sb.Append(s[i]);
				}
			}
		}

		private void SendChars(string command)
		{
			_channel.Send(command);
			ReceiveData();
		}

		private int ReceiveData()
		{
			// retrieve all the data from the channel
			int n = _channel.CanReceive();
			if (n > 0)
			{
				n = _channel.ReceiveAndWriteToBuffer(_received);
				_lastReceived = Environment.TickCount;
				_ending = null;
				if (_promptPosition < 0)
					_promptPosition = -2;
				return n;
			}
			if (n == 0)
			{
				return 0;
			}
			else
			{
				_connected = false;
				return -1;
			}
		}

		private bool DetectPrompt(PromptMatcher questionPromptMatcher)
		{
			// already found
			if (_promptPosition >= 0)
			{
				return true;
			}
			if (_promptPosition == -1)
			{
				return false;
			}

			// Try known shell
			if (_mode == ShellMode.WellKnownShell)
			{
				if (_magic != null)
				{
					int pos = -1;
					int max = (_received.Length + 1 - _magic.Length);
					int adjust = 0;
					for (int i = 0; i < max; i++)
					{
						if (_received[i] != _magic[0])
						{
							continue;
						}

						pos = i;
						adjust = 0;
						for (int j = 1; j < _magic.Length; j++)
						{
							char c = _received[i + j];
							if (_dos)
							{
								// echo only
								if (c == '\r' || c == '\n')
								{
									adjust++;
									continue;
								}
							}
							if (c != _magic[j - adjust])
							{
								pos = -1;
								break;
							}
						}

						if (pos >= 0)
						{
							if (_echo && !_dos && adjust == 0 && pos + _magic.Length < _received.Length && _received[pos + _magic.Length] == '$')
							{
								pos = -1;
								continue;
							}

							break;
						}
					}

					if (pos >= 0)
					{
						if (_dos)
						{
							// cmd.exe does not report exit code
							_promptPosition = pos;
							_promptLength = _magic.Length + adjust;
							_promptReal = true;
							return true;
						}
						else
						{
							StringBuilder sb = new StringBuilder();
							for (int ip = pos + _magic.Length; ip < _received.Length; ip++)
							{
								char c = _received[ip];
								if (c != '\n')
								{
									sb.Append(c);
									continue;
								}
								_promptPosition = pos;
								_promptLength = ip + 1 - pos;
								_promptReal = true;
								if (sb.Length > 0)
								{
									_exitCode = ParseInt32(sb.ToString());
								}
								return true;
							}
						}
					}
				}
				if (questionPromptMatcher == null)
				{
					// prompts can be superimposed only where escape sequences
					// are expected, STDOUT only
					_promptPosition = -1;
					return false;
				}
			}

			if (_ending == null || _ending.Length > _received.Length)
			{
				int length = _received.Length;
				_ending = _received.ToString(Math.Max(length - FindBlockLength, 0), Math.Min(length, FindBlockLength));
			}

			if (_mode == ShellMode.Prompt && _regex != null)
			{
				Match lastMatch = null;
				Match match = _regex.Match(_ending);
				while (match.Success)
				{
					lastMatch = match;
					match = _regex.Match(_ending, match.Index + Math.Max(match.Length, 1));
				}

				if (lastMatch != null)
				{
					_promptLength = _ending.Length - lastMatch.Index;
					_promptPosition = _received.Length - _promptLength;
					_promptReal = true;
					return true;
				}
			}

			_ending = _ending.Replace("\r", "");
			_ending = _ending.Replace("\n", "");

			if (questionPromptMatcher != null && questionPromptMatcher.EndsWithPrompt(_ending))
			{
				// known place for a superimposed prompt
				_promptPosition = _received.Length;
				_promptLength = 0;
				_promptReal = false;
				return true;
			}

			_promptPosition = -1;
			return false;
		}

		// process one byte
		private int ProcessOneChar(bool canRemove)
		{
			// peek
			if (_promptPosition == 0)
			{
				if (_promptReal)
				{
					return -1;
				}
				// things have changed - this is no prompt
				_promptPosition = -2;
			}

			if (canRemove && _magic != null)
			{
				bool prompt = true;

				for (int i = 0; i < _received.Length; i++)
				{
					if (i >= _magic.Length)
					{
						return -3;
					}
					if (_received[i] != _magic[i])
					{
						prompt = false;
						break;
					}
				}
				if (prompt)
				{
					return -3;
				}
			}

			char result = _received[0];
			_received.Remove(0, 1);
			if (_promptPosition > 0)
				_promptPosition--;

			return result;
		}

		// process more bytes
		private string ProcessChars(int count)
		{
			if (_promptPosition >= 0 && _promptPosition < count)
			{
				if (_promptReal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Unable to process response.");
				}
				// things have changed - this is no prompt
				_promptPosition = -2;
			}
			string str = _received.ToString(0, count);
			_received.Remove(0, count);
			if (_promptPosition > 0)
				_promptPosition -= count;

			return str;
		}

		// remove the prompt
		private void RemovePrompt()
		{
			if (_promptPosition != 0)
			{
				throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Unable to process response.");
			}
			_received.Remove(0, _promptLength);
			_promptPosition = -2;
		}

		/// <summary>
		/// Reads one symbol from the remote terminal.
		/// </summary>
		/// <returns>
		/// Returns the character read from the remote terminal.
		/// Returns <see cref="EndOfResponse"/> if no more characters are available.
		/// </returns>
		/// <exception cref="Rebex.TerminalEmulation.TerminalException">
		/// <para>Timeout value has expired when reading the response.</para>
		/// </exception>
		public char ReadChar()
		{
			if (!_stripEscapeSequences)
				return ReadCharEx();

			char result;
			do
			{
				result = ReadCharEx();
				if (result == EndOfResponse)
					return result;
			} while (_escapeSequenceDetector.Eat(result));
			return result;
		}

		private char ReadCharEx()
		{
			Lock();
			try
			{
				if (_promptPosition == -3)
					return EndOfResponse;
				_lastReceived = Environment.TickCount;
				while (true)
				{
					if (_bufferedChar != EndOfResponse && _bufferedChar != '\r')
					{
						char ch = _bufferedChar;
						_bufferedChar = EndOfResponse;
						return ch;
					}

					int n = ReceiveData();
					if (n < 0 && _received.Length == 0)
					{
						return EndOfResponse;
					}
					else if (n > 0)
					{
						_lastReceived = Environment.TickCount;
					}

					DetectPrompt(null);

					if (_received.Length > 0)
					{
						int ch;
						if (_mode != ShellMode.Prompt)
						{
							ch = ProcessOneChar(Environment.TickCount - _lastReceived > ReadCharPromptDelay);
							if (ch == -3)
							{
								// expect prompt to be synchronized
								Thread.Sleep(1);
								continue;
							}
						}
						else
						{
							ch = ProcessOneChar(false);
							// client: Set-PSReadlineOption -EditMode Vi
							// server: /usr/contrib/bin/bash --norc
							if (ch == '\n' && _received.Length < 32 && _promptPosition < 0)
							{
								// auxilliary wait for Vi mode prompt to drain off to expose &0[C
								Thread.Sleep(ReadCharNewEmptyLineDelay);
							}
						}

						// normalize line ending 
						if (ch == '\r')
						{
							_bufferedChar = '\r';
							continue;
						}

						if (_bufferedChar == '\r')
						{
							switch (ch)
							{
								case -1:
									_bufferedChar = EndOfResponse;
									ch = '\n';
									break;
								case '\n':
									_bufferedChar = EndOfResponse;
									break;
								default:
									_bufferedChar = (char)ch;
									ch = '\r';
									break;
							}
						}

						return (char)ch;
					}

					if (n == 0 && _timeout >= 0 && Environment.TickCount - _lastReceived > _timeout)
					{
						throw new TerminalException(TerminalExceptionStatus.Timeout, "Response reading timed out.");
					}

					Thread.Sleep(0);
				}
			}
			finally
			{
				Unlock();
			}
		}

		// process all data currently in the buffer

		private string Input(bool eol, params string[] questionPrompt)
		{
			string data = InputInner(eol, false, questionPrompt);
			return ProcessResult(data, eol, false);
		}

		private string InputInner(bool eol, bool acquireLock, params string[] questionPrompt)
		{
			if (_mode == ShellMode.Prompt && _prompt == null)
			{
				throw new InvalidOperationException("Cannot perform operation, please specify the Prompt property first.");
			}

			if (acquireLock)
				Lock();
			try
			{
				if (_promptPosition == -3 || _promptPosition == 0)
				{
					return null;
				}

				PromptMatcher questionPromptMatcher = PromptMatcher.Create(questionPrompt);

				// used for reading of data
				_lastReceived = Environment.TickCount;

				// lastPromptIndex - index in Builder where we
				// last found match against prompt
				int lastStartIndex = 0;

				while (true)
				{
					// retrieve all the data from the channel
					int n = ReceiveData();

					if (n < 0 && _received.Length == 0)
					{
						return null;
					}

					bool promptAvailable = DetectPrompt(questionPromptMatcher);
					if (promptAvailable && !_promptReal)
					{
						// avoid false detection of escape sequences - maybe there will be a real prompt in a little while
						Thread.Sleep(FindPromptDelay);
						if (_channel.CanReceive() != 0)
						{
							_promptPosition = -2;
							continue;
						}
					}

					if (!eol)
					{
						if (promptAvailable)
						{
							return ProcessChars(_promptPosition);
						}
					}
					else if (promptAvailable && _promptPosition < lastStartIndex)
					{
						// If the end of received data is part of the prompt
						// and whole line was already
						// worked with in previous cycles
						// user asked for the next line but
						// only the prompt has arrived so far
						if (_promptPosition == 0)
						{
							return null;
						}

						return ProcessChars(_promptPosition);
					}
					else
					{
						// User asked for continuing line so we have to find first end of
						// line starting with lastStartIndex.
						while (lastStartIndex < _received.Length)
						{
							if (lastStartIndex == _promptPosition)
							{
								// Prompt found.
								if (lastStartIndex == 0)
								{
									return null;
								}
								else
								{
									return ProcessChars(lastStartIndex);
								}
							}
							else if (_received[lastStartIndex] == '\n')
							{
								// eol found
								return ProcessChars(lastStartIndex + 1);
							}
							else
							{
								// check next char
								lastStartIndex++;
							}
						}

						if (promptAvailable && !_promptReal && _promptPosition == _received.Length)
						{
							return ProcessChars(_promptPosition);
						}
					}
					if (n < 0)
					{
						// read all
						return ProcessChars(_received.Length);
					}
					else if (n == 0)
					{
						if (_timeout >= 0 && Environment.TickCount - _lastReceived > _timeout)
						{
							throw new TerminalException(TerminalExceptionStatus.Timeout, "Response reading timed out.");
						}
						Thread.Sleep(0);
					}
				}
			}
			finally
			{
				if (acquireLock)
					Unlock();
			}
		}

		/// <summary>
		/// Reads all available data.
		/// </summary>
		/// <param name="questionPrompt">
		/// Expected question string or strings that can be received in the response instead
		/// of prompt. Strings must be normalized to contain no line-ending character nor leading
		/// or trailing whitespaces. Please avoid using generic strings (e.g. "?", ":").
		/// </param>
		/// <returns>
		/// Returns the string that contains all data up to the real prompt or a superimposed prompt.
		/// </returns>
		public string ReadAll(params string[] questionPrompt)
		{
			string result = InputInner(false, true, questionPrompt);
			return ProcessResult(result, false);
		}

		/// <summary>
		/// Reads next line.
		/// </summary>
		/// <param name="questionPrompt">
		/// Expected question string or strings that can be received in the response instead
		/// of prompt. Strings must be normalized to contain no line-ending character nor leading
		/// or trailing whitespaces. Please avoid using generic strings (e.g. "?", ":").
		/// </param>
		/// <returns>
		/// Returns the string that contains all data up to the next line-ending character.
		/// </returns>
		public string ReadLine(params string[] questionPrompt)
		{
			// read data until the enter or prompt
			string result = InputInner(true, true, questionPrompt);
			return ProcessResult(result, true);
		}

		/// <summary>
		/// Reads all available data.
		/// </summary>
		/// <returns>
		/// Returns the string that contains all data up to the real prompt.
		/// </returns>
		public string ReadAll()
		{
			return ReadAll(null);
		}

		/// <summary>
		/// Reads next line.
		/// </summary>
		/// <returns>
		/// Returns the string that contains all data up to the next line-ending character.
		/// </returns>
		public string ReadLine()
		{
			return ReadLine(null);
		}

		/// <summary>
		/// Sends a break signal to the remote terminal.
		/// </summary>
		/// <param name="breakLength">
		/// The length of break signal in milliseconds.
		/// </param>
		public void SendBreak(int breakLength)
		{
			_channel.SendBreakSignal(breakLength);
		}

		private string ProcessResult(string result, bool eol)
		{
			return ProcessResult(result, eol, true);
		}

		private string ProcessResult(string result, bool eol, bool expectCommand)
		{
			if (result == null)
			{
				return null;
			}

			result = result.Replace("\r\n", "\n");

			if (eol)
			{
				// if we are expecting EOL, remove it
				if (result[result.Length - 1] == '\n')
				{
					result = result.Substring(0, result.Length - 1);
				}
			}
			else
			{
				// remove trailing CR characters
				result = result.TrimEnd('\r');
			}

			if (_stripEscapeSequences)
			{
				if (expectCommand)
				{
					result = _escapeSequenceDetector.Parse(result);
				}
			}
			return result;
		}
	}
}

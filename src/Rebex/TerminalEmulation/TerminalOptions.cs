using System;
using System.Text;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Holds the settings of a virtual terminal: character encoding, terminal type and the way keys are sent.
	/// </summary>
	public class TerminalOptions
	{
		internal Encoding _encoding = Encoding.UTF8;
		private bool _localEcho;
		private TerminalType _terminalType = TerminalType.Ansi;
		private FunctionKeysMode _functionKeysMode = FunctionKeysMode.CommonExtended;
		private BackspaceSequence _backspaceSequence = BackspaceSequence.Del;
		private bool _forceNondestructiveBackspace;
		private NewLineSequence _newLineSequence = NewLineSequence.CR;
		private CursorKeyMode _cursorKeyMode = CursorKeyMode.Normal;
		private HomeEndKeysMode _homeEndKeysMode = HomeEndKeysMode.Standard;
		private AutoWrapMode _autoWrapMode = AutoWrapMode.On;
		private BreakSequence _breakSequence = BreakSequence.Default;

		// modes set by the remote side
		private bool _vt52;
		private bool _applicationCursorKeys;

		/// <summary>
		/// Gets or sets the character encoding used to send and receive text.
		/// </summary>
		public Encoding Encoding
		{
			get { return _encoding; }
			set { _encoding = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether sent data is shown on the terminal screen.
		/// </summary>
		public bool LocalEcho
		{
			get { return _localEcho; }
			set { _localEcho = value; }
		}

		/// <summary>
		/// Gets or sets the type of the remote terminal.
		/// </summary>
		public TerminalType TerminalType
		{
			get { return _terminalType; }
			set { _terminalType = value; }
		}

		/// <summary>
		/// Gets or sets the way function keys are sent.
		/// </summary>
		public FunctionKeysMode FunctionKeysMode
		{
			get { return _functionKeysMode; }
			set { _functionKeysMode = value; }
		}

		/// <summary>
		/// Gets or sets the character sent when the Backspace key is pressed.
		/// </summary>
		public BackspaceSequence BackspaceSequence
		{
			get { return _backspaceSequence; }
			set { _backspaceSequence = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether DEL characters in sent text are sent as backspace characters.
		/// </summary>
		public bool ForceNondestructiveBackspace
		{
			get { return _forceNondestructiveBackspace; }
			set { _forceNondestructiveBackspace = value; }
		}

		/// <summary>
		/// Gets or sets the character sequence sent when the Enter key is pressed.
		/// </summary>
		public NewLineSequence NewLineSequence
		{
			get { return _newLineSequence; }
			set { _newLineSequence = value; }
		}

		/// <summary>
		/// Gets or sets the cursor key mode.
		/// </summary>
		public CursorKeyMode CursorKeyMode
		{
			get { return _cursorKeyMode; }
			set { _cursorKeyMode = value; }
		}

		/// <summary>
		/// Gets or sets the way Home and End keys are sent.
		/// </summary>
		public HomeEndKeysMode HomeEndKeysMode
		{
			get { return _homeEndKeysMode; }
			set { _homeEndKeysMode = value; }
		}

		/// <summary>
		/// Gets or sets the line wrapping mode.
		/// </summary>
		public AutoWrapMode AutoWrapMode
		{
			get { return _autoWrapMode; }
			set { _autoWrapMode = value; }
		}

		/// <summary>
		/// Gets or sets the sequence sent on a break signal.
		/// </summary>
		public BreakSequence BreakSequence
		{
			get { return _breakSequence; }
			set { _breakSequence = value; }
		}

		// the Enter string
		internal string GetNewLineString()
		{
			return _newLineSequence == NewLineSequence.CRLF ? "\r\n" : "\r";
		}

		// Wyse60 codes of the keys that InsertKey does not handle itself
		internal string GetWyse60Key(ConsoleKey key, ConsoleModifiers modifiers)
		{
			switch (key)
			{
				case ConsoleKey.UpArrow:
					return "\x0B";
				case ConsoleKey.DownArrow:
					return "\x0A";
				case ConsoleKey.LeftArrow:
					return "\x08";
				case ConsoleKey.RightArrow:
					return "\x0C";
				default:
					return null;
			}
		}

		// VT52 mode
		internal bool VT52Mode
		{
			get { return _vt52 || _functionKeysMode == FunctionKeysMode.VT52; }
			set { _vt52 = value; }
		}

		// application cursor keys
		internal bool ApplicationCursorKeys
		{
			get { return _applicationCursorKeys || _cursorKeyMode == CursorKeyMode.Application; }
			set { _applicationCursorKeys = value; }
		}

		// Rxvt Home and End keys
		internal bool RxvtHomeEndKeys
		{
			get { return _homeEndKeysMode == HomeEndKeysMode.Rxvt; }
		}

		// a copy
		internal TerminalOptions Clone()
		{
			return (TerminalOptions)MemberwiseClone();
		}
	}
}

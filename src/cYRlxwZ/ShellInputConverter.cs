/*
 * Translates typed text and single key presses into the strings a remote terminal expects, picking
 * each sequence from the settings in Options. InsertText rewrites line endings and DEL characters
 * in a block of text. InsertKey routes each key in a fixed order: an optional Wyse60 translation
 * first, then function keys to SendFunctionKey, navigation keys to SendNavigationKey, cursor keys
 * to the prefix from EscapeSequenceIntroducer, and any other key to its own character. Options
 * must be set before either method is called, because every path reads _options and the field
 * starts out null.
 */
using System;
using System.Text;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	/// <summary>
	/// Provides methods for converting various input into a shell string.
	/// </summary>
	/// <threadsafety static="true" instance="false"/>
	internal class ShellInputConverter : IInputConverter
	{

		/// <summary>
		/// Sequence of SCO function key codes.
		/// </summary>
		private const string SCO_FunctionKeysCodes = "MNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz@[\\]^_`{";

		/// <summary>
		/// Escape terminal escape sequences.
		/// </summary>
		private const string ESC_STRING = "\x1B";

		/// <summary>
		/// Control Sequence Introducer. Begins control sequences.
		/// </summary>
		private const string CSI_STRING = "\x1B[";

		/// <summary>
		/// Operating System Command. Begins set file name, icon name escape operations.
		/// </summary>
		private const string OSC_STRING = "\x1B]";

		/// <summary>
		/// Single Shift III. Allows to access to a GL character set and only one 
		/// GR character will be invoked.
		/// </summary>
		private const string SS3_STRING = "\x1BO";

		/// <summary>
		/// Sent for a DEL character in InsertText when ForceNondestructiveBackspace is set, and for
		/// Backspace in InsertKey when the XOR test there picks it.
		/// </summary>
		private const string BS_STRING = "\b";
		private const string DEL_STRING = "\x7F";

		/// <summary>
		/// Null char.
		/// </summary>
		private const char NUL_CHAR = '\0';

		/// <summary>
		/// ASCII SOH character.
		/// </summary>
		private const char SOH_CHAR = '\x01';

		/// <summary>
		/// ASCII CR character.
		/// </summary>
		private const char CR_CHAR = '\r';

		/// <summary>
		/// ASCII DEL char.
		/// </summary>
		private const char DEL_CHAR = '\x7F';


		/// <summary>
		/// Assigned only through the Options setter, which rejects null, so once set it can't be
		/// cleared.
		/// </summary>
		private TerminalOptions _options;

        /// <summary>
        /// Terminal options.
        /// </summary>
		public TerminalOptions Options
		{
			get { return _options; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				_options = value;
			}
		}

        /// <summary>
        /// Converts text block to shell string.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <returns>Shell string.</returns>
		public string InsertText(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			// Both line-ending characters become this one string, so a CR, a lone LF and a CRLF
			// pair each produce exactly one copy of it.
			string crlf = _options.GetNewLineString();
			string backspace = _options.ForceNondestructiveBackspace ? BS_STRING : DEL_STRING;

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				// Example: for a, CR, LF, b the CR appends the line-ending string and the LF is
				// skipped because a CR precedes it, giving a, string, b; an LF followed by a CR
				// gives two copies.
				if (c == CR_CHAR)
				{
					sb.Append(crlf);
				}
				else if (c == '\n')
				{
					// CRLF - CR goes first and duplicate CRs must be avoided.
					if (i == 0 || text[i - 1] != CR_CHAR)
						sb.Append(crlf);
				}
				else if (c == DEL_CHAR)
				{
					// Every other character, control characters included, passes through
					// unchanged.
					sb.Append(backspace);
				}
				else
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}

        /// <summary>
        /// Converts <see cref="ConsoleKeyInfo"/> into a key code.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Key code.</returns>
		public string InsertKey(ConsoleKeyInfo key)
		{
			// The Wyse60 translation gets the first chance; a null result means it declined, and
			// the generic rules below apply.
			if (_options.TerminalType == TerminalType.Wyse60)
			{
				string translated = _options.GetWyse60Key(key.Key, key.Modifiers);
				if (translated != null)
					return translated;
			}

			if (key.Key >= ConsoleKey.F1 && key.Key <= ConsoleKey.F24)
				return SendFunctionKey(key);

			switch (key.Key)
			{
				case ConsoleKey.Enter:
					return _options.GetNewLineString();

				case ConsoleKey.Tab:
					// Shift+Tab sends ESC [ Z; Tab with no modifiers or with other modifiers sends
					// a TAB character.
					return IsFlag(key.Modifiers, ConsoleModifiers.Shift) ?
						CSI_STRING + "Z" : "\t";

				case ConsoleKey.Backspace:
					// == binds tighter than ^, so Shift inverts the configured choice: with
					// BackspaceSequence.Del, Backspace sends DEL and Shift+Backspace sends BS;
					// with any other setting it is the other way round.
					if (_options.BackspaceSequence == BackspaceSequence.Del ^ IsFlag(key.Modifiers, ConsoleModifiers.Shift))
						return DEL_STRING;
					else
						return BS_STRING;

				case ConsoleKey.UpArrow:
					// With neither flag set, Up becomes ESC [ A; with ApplicationCursorKeys it is ESC O A, and
					// with VT52Mode it is ESC A.
					return EscapeSequenceIntroducer + 'A';

				case ConsoleKey.DownArrow:
					return EscapeSequenceIntroducer + 'B';

				case ConsoleKey.RightArrow:
					return EscapeSequenceIntroducer + 'C';

				case ConsoleKey.LeftArrow:
					return EscapeSequenceIntroducer + 'D';

				case ConsoleKey.PageUp:
				case ConsoleKey.PageDown:
				case ConsoleKey.End:
				case ConsoleKey.Home:
				case ConsoleKey.Insert:
				case ConsoleKey.Delete:
					return SendNavigationKey(key);

				default:
					// Wyse special support: ALT+ key produces ESC + key.
					if (_options.TerminalType == TerminalType.Wyse60 &&
						IsFlag(key.Modifiers, ConsoleModifiers.Alt) &&
						key.KeyChar >= ' ' && key.KeyChar <= DEL_CHAR)
					{
						// Only printable ASCII and DEL qualify, so Alt combined with a control or
						// non-ASCII character falls through to the plain KeyChar.
						return ESC_STRING + key.KeyChar;
					}

					return key.KeyChar.ToString();
			}
		}

		/// <summary>
		/// Prefix of cursor key sequences (\x1B, \x1BO or \x1B[ depending on the options).
		/// </summary>
		private string EscapeSequenceIntroducer
		{
			get
			{
				// VT52Mode wins when both flags are set, because it is tested first.
				if (_options.VT52Mode)
					return ESC_STRING;
				else if (_options.ApplicationCursorKeys)
					return SS3_STRING;
				else
					return CSI_STRING;
			}
		}

		/// <summary>
		/// Tests whether given set of modifiers contains given modifier.
		/// </summary>
		/// <param name="modifiers">Set of modifiers.</param>
		/// <param name="modifier">Modifier to search for.</param>
		/// <returns>
		/// <b>true</b> if modifiers contains modifier to be tested, otherwise <b>false</b>.
		/// </returns>
		private static bool IsFlag(ConsoleModifiers modifiers, ConsoleModifiers modifier)
		{
			return ((modifiers & modifier) > 0);
		}

		/// <summary>
		/// Converts a navigation key into a key code.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <returns>Character representation of given key.</returns>
		private string SendNavigationKey(ConsoleKeyInfo key)
		{
			// NUL means no VT400 digit has been chosen yet; it decides below whether the fallback
			// table applies.
			char id = NUL_CHAR;

			// The stages run in order and the first match returns: RxvtHomeEndKeys (Home and End only),
			// then VT52Mode, then the FunctionKeysMode tables. Keys a stage doesn't handle drop
			// through to the next stage.
			if (_options.RxvtHomeEndKeys)
			{
				switch (key.Key)
				{
					case ConsoleKey.Home:
						return CSI_STRING + 'H';
					case ConsoleKey.End:
						return SS3_STRING + 'w';

					default:
						break;
				};

			};

			if (_options.VT52Mode)
			{
				switch (key.Key)
				{
					case ConsoleKey.Home:
						return ESC_STRING + 'H';
					case ConsoleKey.End:
						return ESC_STRING + 'E';

					case ConsoleKey.Insert:
						return ESC_STRING + 'L';
					case ConsoleKey.Delete:
						return ESC_STRING + 'M';

					case ConsoleKey.PageUp:
						return ESC_STRING + 'I';
					case ConsoleKey.PageDown:
						return ESC_STRING + 'G';

					default:
						break;
				}
			}

			// Wyse60 returns for all six keys in both branches, so nothing reaches the CSI tail;
			// Shift changes only Home, Insert and Delete.
			if (_options.FunctionKeysMode == FunctionKeysMode.Wyse60)
			{
				if (IsFlag(key.Modifiers, ConsoleModifiers.Shift))
				{
					switch (key.Key)
					{
						case ConsoleKey.Home:
							return ESC_STRING + '{';
						case ConsoleKey.End:
							return ESC_STRING + 'T';

						case ConsoleKey.Insert:
							return ESC_STRING + 'Q';
						case ConsoleKey.Delete:
							return ESC_STRING + 'R';

						case ConsoleKey.PageUp:
							return ESC_STRING + 'J';
						case ConsoleKey.PageDown:
							return ESC_STRING + 'K';

						default:
							break;
					}
				}
				else
				{
					switch (key.Key)
					{
						case ConsoleKey.Home:
							return "\x1E";
						case ConsoleKey.End:
							return ESC_STRING + 'T';

						case ConsoleKey.Insert:
							return ESC_STRING + 'E';
						case ConsoleKey.Delete:
							return ESC_STRING + 'W';

						case ConsoleKey.PageUp:
							return ESC_STRING + 'J';
						case ConsoleKey.PageDown:
							return ESC_STRING + 'K';

						default:
							break;
					}
				}

			}
			else if (_options.FunctionKeysMode == FunctionKeysMode.Sco)
			{
				// Values from SCO 3.2cDK monocon terminfo file.
				switch (key.Key)
				{
					case ConsoleKey.Home:
						return CSI_STRING + 'H';
					case ConsoleKey.End:
						return CSI_STRING + 'F';

					case ConsoleKey.Insert:
						return CSI_STRING + 'L';
					case ConsoleKey.Delete:
						return DEL_STRING;

					case ConsoleKey.PageUp:
						return CSI_STRING + 'I';
					case ConsoleKey.PageDown:
						return CSI_STRING + 'G';

					default:
						break;
				}
			}
			else if (_options.FunctionKeysMode == FunctionKeysMode.Common)
			{
				// Common mode overrides only Home and End; Insert, Delete, PageUp and PageDown use
				// the fallback table, e.g. Insert gives ESC [ 2 ~.
				switch (key.Key)
				{
					case ConsoleKey.Home:
						return CSI_STRING + 'H';
					case ConsoleKey.End:
						return CSI_STRING + 'F';

					default:
						break;
				}
			}
			else if (_options.FunctionKeysMode == FunctionKeysMode.VT400)
			{
				// VT100 terminals don't have these keys but we want to use VT200 keys.
				switch (key.Key)
				{
					// VT400 sets a digit instead of returning, and its numbering differs from the
					// fallback table: Home is 2 here (ESC [ 2 ~) but 1 there.
					case ConsoleKey.Home:
						id = '2';
						break;
					case ConsoleKey.End:
						id = '5';
						break;

					case ConsoleKey.Insert:
						id = '1';
						break;
					case ConsoleKey.Delete:
						id = '4';
						break;

					case ConsoleKey.PageUp:
						id = '3';
						break;
					case ConsoleKey.PageDown:
						id = '6';
						break;

					default:
						break;
				}
			}

			if (id == NUL_CHAR)
			{
				// Fall through to navigation keys from NumLock State = OFF mode.
				switch (key.Key)
				{
					case ConsoleKey.Home:
						id = '1';
						break;
					case ConsoleKey.End:
						id = '4';
						break;

					case ConsoleKey.Insert:
						id = '2';
						break;
					case ConsoleKey.Delete:
						id = '3';
						break;

					case ConsoleKey.PageUp:
						id = '5';
						break;
					case ConsoleKey.PageDown:
						id = '6';
						break;

					default:
						break;
				}
			}

			// Builds CSI, digit, tilde, e.g. PageDown in the default mode gives ESC [ 6 ~.
			return CSI_STRING + id + '~';
		}

		/// <summary>
		/// Converts a function key into a key code.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <returns>Character representation of given key.</returns>
		private string SendFunctionKey(ConsoleKeyInfo key)
		{
			// functionKey may be raised by 10 or 12 below to encode Shift while key.Key keeps the
			// physical key; commonOffset is reused later to count gaps in the numbering.
			ConsoleKey functionKey = key.Key;
			int commonOffset = 0;
			string modifiers = "";

			if (_options.FunctionKeysMode == FunctionKeysMode.Sco)
			{
				if (key.Key <= ConsoleKey.F12)
				{
					// Values from SCO 3.2cDK monocon terminfo file.
					commonOffset = key.Key - ConsoleKey.F1;

					// Shift adds 12 and Ctrl adds 24, so the 48 table entries form four banks of
					// 12: F3 gives index 2 (O), Shift+F3 gives 14 (a), and Ctrl+Shift+F12 gives
					// 47, the last entry. F13 and above skip this table.
					if (IsFlag(key.Modifiers, ConsoleModifiers.Shift))
						commonOffset += 12;

					if (IsFlag(key.Modifiers, ConsoleModifiers.Control))
						commonOffset += 24;

					return CSI_STRING + SCO_FunctionKeysCodes[commonOffset];
				}
			}
			else if (_options.FunctionKeysMode == FunctionKeysMode.Common ||
				_options.FunctionKeysMode == FunctionKeysMode.ScoAlternative)
			{
				// Modifier parameter: Shift 2, Alt 3, Ctrl 5, and each further modifier subtracts
				// 1 before adding, so Shift+Alt gives 4, Shift+Ctrl 6, Alt+Ctrl 7 and all three 8.
				int code = 0;
				if (IsFlag(key.Modifiers, ConsoleModifiers.Shift)) code += 2;
				if (IsFlag(key.Modifiers, ConsoleModifiers.Alt))
				{
					if (code > 0) code--;
					code += 3;
				}
				if (IsFlag(key.Modifiers, ConsoleModifiers.Control))
				{
					if (code > 0) code--;
					code += 5;
				}
				if (code > 0)
					modifiers = ";" + code;

				// Common F1 to F4 return here, e.g. Shift+F2 gives ESC O Q;2; other keys keep the
				// parameter for the CSI tail.
				if (_options.FunctionKeysMode == FunctionKeysMode.Common && key.Key <= ConsoleKey.F4)
				{
					// Common terminals support SS3 mode for functions keys 1-4.
					return SS3_STRING + (char)('P' + key.Key - ConsoleKey.F1) + modifiers;
				}
			}
			else if (_options.FunctionKeysMode == FunctionKeysMode.Wyse60 &&
				key.Key <= ConsoleKey.F16)
			{
				// Values from Wyse terminal.
				if (IsFlag(key.Modifiers, ConsoleModifiers.Shift))
				{
					// Shifted keys count up from ` and unshifted ones from @, so F1 gives SOH @ CR
					// and Shift+F16 gives SOH o CR.
					return string.Format("{0}{1}{2}",
						SOH_CHAR,
						(char)('`' + key.Key - ConsoleKey.F1),
						CR_CHAR);
				}
				else
				{
					return string.Format("{0}{1}{2}", SOH_CHAR,
						(char)('@' + key.Key - ConsoleKey.F1),
						CR_CHAR);
				}
			}


			//Special conditions for FunctionKeysMode.LinuxAlternative
			if (_options.FunctionKeysMode == FunctionKeysMode.LinuxAlternative)
			{
				// LinuxAlternative sends nothing for Ctrl, moves Shift+F1 to F8 up to F13 to F20,
				// and sends nothing for Shift+F9 and above.
				if (IsFlag(key.Modifiers, ConsoleModifiers.Control))
				{
					return "";
				}
				//Shift + F1
				else if (IsFlag(key.Modifiers, ConsoleModifiers.Shift))
				{
					//Switch function key
					if (key.Key <= ConsoleKey.F8)
						functionKey += 12;
					else
						return "";
				}
			}
			else if (modifiers.Length == 0 && IsFlag(key.Modifiers, ConsoleModifiers.Shift) &&
				key.Key >= ConsoleKey.F1 && key.Key <= ConsoleKey.F10)
			{
				// Shift moves F1 to F10 up to F11 to F20 only when no modifier parameter was
				// built, so Common and ScoAlternative keep Shift in ;2 instead.
				functionKey += 10;
			}

			//Cover all general cases
			if (_options.FunctionKeysMode == FunctionKeysMode.CommonAlternative)
			{
				// Values for common terminal with F1-10 PF mask.
				if (functionKey == ConsoleKey.F10)
					return ESC_STRING + '0';
				else if (functionKey >= ConsoleKey.F1 && functionKey <= ConsoleKey.F9)
					return ESC_STRING + (char)('1' + functionKey - ConsoleKey.F1);
			}
			else
			{
				// CommonAlternative never reaches here: above, it sends ESC 0 for F10 and ESC 1 to
				// ESC 9 for F1 to F9. Here F1 to F12 become a letter from P on, e.g. Shift+F1 (now
				// F11) gives Z; commonOffset is still 0.
				if (_options.FunctionKeysMode == FunctionKeysMode.VT100Plus ||
					_options.VT52Mode)
				{
					// If key is F1-F12, send SS3 + char on VT100+ terminals,
					// otherwise send ESC + char.
					if (functionKey <= ConsoleKey.F12)
					{
						if (_options.FunctionKeysMode == FunctionKeysMode.VT100Plus)
							return SS3_STRING + (char)('P' + functionKey - ConsoleKey.F1 - commonOffset);
						else
							return ESC_STRING + (char)('P' + functionKey - ConsoleKey.F1 - commonOffset);
					}

				}

				if (_options.FunctionKeysMode == FunctionKeysMode.Linux ||
					_options.FunctionKeysMode == FunctionKeysMode.LinuxAlternative)
				{
					// Example: F3 in a Linux mode gives ESC [ [ C.
					if (functionKey <= ConsoleKey.F5)
					{
						// Values for Linux terminal.
						return CSI_STRING + '[' + (char)('A' + functionKey - ConsoleKey.F1);
					}
				}

				if (_options.FunctionKeysMode == FunctionKeysMode.XtermR6 &&
					functionKey <= ConsoleKey.F4)
				{
					// If key is F1-F4 and XTerm R6 control sequences are supported, send
					// control sequence.
					return SS3_STRING + (char)('P' + functionKey - ConsoleKey.F1);
				}
			}

			// Skip the gaps in the function key numbering.
			if (functionKey >= (ConsoleKey.F6)) commonOffset++;
			if (functionKey >= (ConsoleKey.F11)) commonOffset++;
			if (functionKey >= (ConsoleKey.F15)) commonOffset++;
			if (functionKey >= (ConsoleKey.F17)) commonOffset++;

			// Each gap adds 1, so F1 to F5 give 11 to 15, F6 to F10 give 17 to 21, F11 to F14 give
			// 23 to 26, F15 and F16 give 28 and 29, and F17 to F24 give 31 to 38; Ctrl+F5 in
			// Common mode gives ESC [ 15;5 ~.
			if (functionKey <= ConsoleKey.F24)
			{
				// Values for all terminals without special F1 support.
				return CSI_STRING + (11 + commonOffset + functionKey - ConsoleKey.F1) + modifiers + '~';
			}

			return "";
		}

	}



}

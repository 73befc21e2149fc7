using System;
using System.Globalization;
using System.Text;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// The decoder.
	/// </summary>
	internal class Decoder
	{
		// ASCII codes handled as one byte.

		/// <summary>
		/// The ASCII NUL character.
		/// </summary>
		const char NUL_CHAR = '\x0';

		/// <summary>
		/// The ASCII ENQ character.
		/// </summary>
		const char ENQ_CHAR = '\x5';

		/// <summary>
		/// The ASCII BEL character.
		/// </summary>
		const char BEL_CHAR = '\x7';

		/// <summary>
		/// The ASCII BS character.
		/// </summary>
		const char BS_CHAR = '\x8';

		/// <summary>
		/// The ASCII HT character.
		/// </summary>
		const char HT_CHAR = '\x9';

		/// <summary>
		/// The ASCII LF character.
		/// </summary>
		const char LF_CHAR = '\xA';

		/// <summary>
		/// The ASCII VT character.
		/// </summary>
		const char VT_CHAR = '\xB';

		/// <summary>
		/// The ASCII FF character.
		/// </summary>
		const char FF_CHAR = '\xC';

		/// <summary>
		/// The ASCII CR character.
		/// </summary>
		const char CR_CHAR = '\xD';

		/// <summary>
		/// The ASCII SO character.
		/// </summary>
		const char SO_CHAR = '\xE';

		/// <summary>
		/// The ASCII SI character.
		/// </summary>
		const char SI_CHAR = '\xF';

		/// <summary>
		/// The ASCII DC1 character.
		/// </summary>
		const char DC1_CHAR = '\x11';

		/// <summary>
		/// The ASCII DC3 character.
		/// </summary>
		const char DC3_CHAR = '\x13';

		/// <summary>
		/// The ASCII CAN character.
		/// </summary>
		const char CAN_CHAR = '\x18';

		/// <summary>
		/// The ASCII SUB character.
		/// </summary>
		const char SUB_CHAR = '\x1a';

		/// <summary>
		/// The ASCII ESC character.
		/// </summary>
		const char ESC_CHAR = '\x1B';

		/// <summary>
		/// The ASCII DEL character.
		/// </summary>
		const char DEL_CHAR = '\x7F';

		/// <summary>
		/// The CSI character.
		/// </summary>
		const char CSI_CHAR = '\x9b';

		/// <summary>
		/// The CSI character 2.
		/// </summary>
		const char CSI_CHAR2 = '[';

		/// <summary>
		/// The OSC character.
		/// </summary>
		const char OSC_CHAR = '\x9d';

		/// <summary>
		/// The OSC character 2.
		/// </summary>
		const char OSC_CHAR2 = ']';

		/// <summary>
		/// The SS2 character.
		/// </summary>
		const char SS2_CHAR = '\x8e';

		/// <summary>
		/// The SS2 character 2.
		/// </summary>
		const char SS2_CHAR2 = 'N';

		/// <summary>
		/// The SS3 character.
		/// </summary>
		const char SS3_CHAR = '\x8f';

		/// <summary>
		/// The SS3 character 2.
		/// </summary>
		const char SS3_CHAR2 = 'O';

		/// <summary>
		/// The IND character.
		/// </summary>
		const char IND_CHAR = '\x84';

		/// <summary>
		/// The IND character 2.
		/// </summary>
		const char IND_CHAR2 = 'D';

		/// <summary>
		/// The NEL character.
		/// </summary>
		const char NEL_CHAR = '\x85';

		/// <summary>
		/// The NEL character 2.
		/// </summary>
		const char NEL_CHAR2 = 'E';

		/// <summary>
		/// The HTS character.
		/// </summary>
		const char HTS_CHAR = '\x88';

		/// <summary>
		/// The HTS character 2.
		/// </summary>
		const char HTS_CHAR2 = 'H';

		/// <summary>
		/// The RI character.
		/// </summary>
		const char RI_CHAR = '\x8d';

		/// <summary>
		/// The RI character 2.
		/// </summary>
		const char RI_CHAR2 = 'M';

		/// <summary>
		/// The DCS character.
		/// </summary>
		const char DCS_CHAR = '\x90';

		/// <summary>
		/// The DCS character 2.
		/// </summary>
		const char DCS_CHAR2 = 'P';

		/// <summary>
		/// The ST character.
		/// </summary>
		const char ST_CHAR = '\x9c';

		/// <summary>
		/// The ST character 2.
		/// </summary>
		const char ST_CHAR2 = '\\';

		/// <summary>
		/// The states which determine the input text.
		/// </summary>
		enum State
		{
			Data = 0,
			EscapeSeen = 1,
			OtherIntroducer = 2,
			CSI = 3,
			OSC = 4,
			DCS = 6,
			ST_Finish = 7
		}

		bool _displayControlCodes;

		bool _clearCachedData;

		State _state;

		StringBuilder _builder = new StringBuilder();

		StringBuilder _lastCsiSequence = new StringBuilder();

		public bool IsCUU
		{
			get { return (_lastCsiSequence.Length > 0 && _lastCsiSequence[_lastCsiSequence.Length - 1] == 'A'); }
		}

		public int CUUValue
		{
			get
			{
				if ((_lastCsiSequence.Length == 0) || (_lastCsiSequence[_lastCsiSequence.Length - 1] != 'A'))
				{
					return -1;
				}
				return GetArgument();
			}
		}

		public bool IsCUF
		{
			get { return (_lastCsiSequence.Length > 0 && _lastCsiSequence[_lastCsiSequence.Length - 1] == 'C'); }
		}

		public int CUFValue
		{
			get
			{
				if ((_lastCsiSequence.Length == 0) || (_lastCsiSequence[_lastCsiSequence.Length - 1] != 'C'))
				{
					return -1;
				}
				return GetArgument();
			}
		}

		public bool IsCUB
		{
			get { return (_lastCsiSequence.Length > 0 && _lastCsiSequence[_lastCsiSequence.Length - 1] == 'D'); }
		}

		public int CUBValue
		{
			get
			{
				if ((_lastCsiSequence.Length == 0) || (_lastCsiSequence[_lastCsiSequence.Length - 1] != 'D'))
				{
					return -1;
				}
				return GetArgument();
			}
		}

		private int GetArgument()
		{
			if (_lastCsiSequence.Length == 1)
			{
				return 1;
			}
			int start = 0;
			int length = _lastCsiSequence.Length - 1;
			if (_lastCsiSequence[length - 1] < '0' || _lastCsiSequence[length - 1] > '9')
			{
				length--;
			}
			if (length > 0 && (_lastCsiSequence[0] < '0' || _lastCsiSequence[0] > '9'))
			{
				start = 1;
				length--;
			}
			try
			{
				int value = Int32.Parse(_lastCsiSequence.ToString(start, length), NumberFormatInfo.InvariantInfo);
				return value < 1 ? 1 : value;
			}
			catch (FormatException)
			{
				return 1;
			}
		}

		public void Reset()
		{
			_state = State.Data;
			_lastCsiSequence.Length = 0;
		}

		public bool Eat(char c)
		{
			if (_clearCachedData)
			{
				_clearCachedData = false;
				_lastCsiSequence.Length = 0;
			}

			if (_displayControlCodes && _state == State.Data && c != ESC_CHAR)
			{
				return false;
			}

			switch (c)
			{
				case NUL_CHAR:
					return true;
				case CAN_CHAR:
				case SUB_CHAR:
					_state = State.Data;
					return true;
				case ESC_CHAR:
					if (_state == State.DCS || _state == State.OSC)
					{
						_state = State.ST_Finish;
					}
					else
					{
						_state = State.EscapeSeen;
					}
					return true;
			}

			switch (_state)
			{
				case State.Data:
					switch (c)
					{
						case ENQ_CHAR:
						case SO_CHAR:
						case SI_CHAR:
						case IND_CHAR:
						case NEL_CHAR:
						case RI_CHAR:
						case SS2_CHAR:
						case SS3_CHAR:
						{
							return true;
						}
						case CSI_CHAR:
						{
							_state = State.CSI;
							return true;
						}
						case OSC_CHAR:
						{
							_state = State.OSC;
							return true;
						}
						case DCS_CHAR:
						{
							_state = State.DCS;
							return true;
						}
						default:
						{
							break;
						}
					}
					break;

				case State.EscapeSeen:
					return EatEscapeCharacter(c);

				case State.OtherIntroducer:
					_state = State.Data;
					// both CSI and non-CSI sequences of non-standard length have length 3,
					// so we can eat whatever char us received and go to State.Data
					return true;

				case State.CSI:
					_lastCsiSequence.Append(c);
					if ((c >= '@') && (c <= '~'))
					{
						if (c == 'm')
						{
							string[] values = _lastCsiSequence.ToString(0, _lastCsiSequence.Length - 1).Split(';');
							for (int i = 0; i < values.Length; i++)
							{
								if (values[i] == "10")
								{
									_displayControlCodes = false;
								}
								if (values[i] == "11" || values[i] == "12")
								{
									_displayControlCodes = true;
								}
							}
						}

						_state = State.Data;
						_clearCachedData = true;
					}
					return true;

				case State.OSC:
				case State.DCS:
				{
					switch (c)
					{
						case BEL_CHAR:
						case ST_CHAR:
						{
							_state = State.Data;
							return true;
						}
						default:
						{
							return true;
						}
					}
				}

				case State.ST_Finish:
				{
					if (c == ST_CHAR2)
					{

						_state = State.Data;
						return true;
					}
					_state = State.EscapeSeen;
					return EatEscapeCharacter(c);
				}

				default:
					throw new TerminalException(TerminalExceptionStatus.InternalError, string.Format(CultureInfo.InvariantCulture,
						"Invalid decoder state ({0}).", _state));
			}

			return false;
		}

		bool EatEscapeCharacter(char c)
		{
			// if it's an intermediate character
			if (c >= ' ' && c <= '/')
			{
				_state = State.OtherIntroducer;
				return true;
			}

			switch (c)
			{
				case CSI_CHAR2:
					_state = State.CSI;
					return true;

				case OSC_CHAR2:
					_state = State.OSC;
					return true;

				case DCS_CHAR2:
					_state = State.DCS;
					return true;

				default:
					//anything can be sent in the future
					_state = State.Data;
					return true;
			}

		}

		public string Parse(string text)
		{
			_builder.Length = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (!Eat(text[i]))
				{
					_builder.Append(text[i]);
				}
			}
			return _builder.ToString();
		}
	}
}

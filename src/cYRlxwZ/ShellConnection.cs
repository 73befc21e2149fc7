/*
 * Wraps a shell channel for a terminal view: received bytes are decoded into characters and
 * appended to a StringBuilder, and text or raw bytes are sent back. SetChannel and SetOptions must
 * be called before receiving, because decoding reads the encoding from the options. Decoding runs
 * in one of two modes. A single-byte code page uses a 256-entry lookup table, and any other
 * encoding is split into sequences by UTF-8 lead-byte rules. Incomplete trailing sequences are
 * kept between receives. Disconnect records the exit code of remote-executed commands, and
 * GetExitCode reports it later.
 */
using System;
using System.Text;
using Rebex.TerminalEmulation;

namespace cYRlxwZ {
	internal class ShellConnection {

        #region local variables

        /// <summary>
        /// Every public method reads this field, and most of them do nothing when it is null.
        /// </summary>
        private ShellChannel _channel;

        private TerminalOptions _options;
        private Encoding _encoding;
        internal EncodingType _encodingType;

        /// <summary>
        /// Raw received bytes; the first _bufferCount bytes are an incomplete UTF-8 sequence held
        /// back from the previous receive.
        /// </summary>
        private readonly byte[] _buffer = new byte[16384];
        /// <summary>
        /// In single-byte mode this is the full byte-to-character table; in UTF-8 mode it is reused
        /// as scratch space for decoding one sequence, which may give more than one character.
        /// </summary>
        private readonly char[] _byteToChar = new char[256];
        private int _bufferCount;

        private int _exitCode;
        private bool _hasExitCode;

        #endregion local variables

        #region properties

        /// <summary>
        /// Sets the data shell channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void SetChannel(ShellChannel channel)
        {
            // Resetting the exit code state stops a code from the previous channel being reported
            // for this one.
            _channel = channel;
            _exitCode = 0;
            _hasExitCode = false;
        }

        /// <summary>
        /// Sets the options.
        /// </summary>
        /// <param name="options">The options.</param>
        public void SetOptions(TerminalOptions options)
        {
            _options = options;
        }

        #endregion properties

        #region input/output/flow

        /// <summary>
        /// Determines whether there is a data in the stream.
        /// </summary>
        public int CanReceive()
        {
            // A local copy is taken so the null check and the Poll call use the same channel
            // reference.
            ShellChannel c = _channel;
            if (c == null) return -1;

            // test if we have a data ...
            switch (c.Poll(1000))
            {
                case PollResult.NoData: return 0;
                case PollResult.DataAvailable: return 1;
            }

            // Any other poll result is treated as a closed channel; the result is -1, the same
            // value as having no channel at all.
            Disconnect();
            return -1;
        }


        public int Width {
            get {
                // Reports 0 when no channel is set, like Height below.
                return _channel != null ? _channel.TerminalWidth : 0;
            }
        }

        public int Height {
            get {
                return _channel != null ? _channel.TerminalHeight : 0;
            }
        }

        private void UpdateEncoding() {
            // Reference comparison, so the table is rebuilt only when the options hold a different
            // Encoding instance.
            if (Object.ReferenceEquals(_encoding, _options.Encoding))
                return;

            _encoding = _options.Encoding;

            if (cfDEPv.EncodingHelper.IsSingleByte(_encoding)) {
				// Decoding all 256 byte values once gives a table in which _byteToChar[b] is the
				// character for byte b.
				byte[] allBytes = new byte[256];
                for (int i = 0; i < 256; ++i)
				    allBytes[i] = (byte)i;

			    _encoding.GetChars(allBytes, 0, 256, _byteToChar, 0);

				_encodingType = EncodingType.EightBit;
            }
			else
				_encodingType = EncodingType.UTF8;
        }

        /// <summary>
        /// Receives the text from the shell channel and writes it to the text buffer.
        /// </summary>
        /// <param name="buff">The text buffer.</param>
        /// <returns>The number of characters written to the buffer.</returns>
        public int ReceiveAndWriteToBuffer(StringBuilder buff)
        {
            if (_channel == null)
                return 0;

            UpdateEncoding();

            // receive new data
            int n = _channel.Receive(_buffer, _bufferCount, _buffer.Length - _bufferCount);
            if (n == 0) {
                // closed or exception
                Disconnect();
                return 0;
            }
            _bufferCount += n;

            // test for valid UTF-8
            int chars = 0;
            int i = 0;
            while (i < _bufferCount) {
                char c;
                bool invalid = false;
                switch (_encodingType) {
                    case EncodingType.UTF8:
                        n = _buffer[i];
                        if (n < 128) {
                            c = (char)n;
                            ++i;
                        } else {
                            // The lead byte gives the sequence length: for example, 0xC3 & 0xE0 =
                            // 0xC0, so 2 bytes. Continuation bytes (0x80–0xBF) and 0xF8–0xFF
                            // appear as lead bytes here, are dropped one at a time and are not
                            // appended.
                            if ((n & 0xE0) == 0xC0) n = 2;              // 110xxxxx
                            else if ((n & 0xF0) == 0xE0) n = 3;         // 1110xxxx
                            else if ((n & 0xF8) == 0xF0) n = 4;         // 11110xxx
                            else {
                                // invalid char
                                ++i;
                                invalid = true;
                            }

                            if (!invalid) {
                                // Example: _bufferCount = 5 and a 0xC3 lead byte sits at i = 4;
                                // then 4 + 2 - 1 = 5 >= 5, so that one byte moves to index 0,
                                // _bufferCount becomes 1, and the next receive completes it.
                                if (i + n - 1 >= _bufferCount) {
                                    // not enough data
                                    n = _bufferCount - i;
                                    Array.Copy(_buffer, i, _buffer, 0, n);
                                    _bufferCount = n;
                                    // Characters decoded before the partial sequence are already
                                    // in buff, so the count returned still covers them.
                                    return chars;
                                }

                                // a character beyond the basic plane decodes to a surrogate pair;
                                // all but the last character are appended here
                                int decoded = _options._encoding.GetChars(_buffer, i, n, _byteToChar, 0);
                                buff.Append(_byteToChar, 0, decoded - 1);
                                chars += decoded - 1;
                                c = _byteToChar[decoded - 1];
                                i += n;
                            } else {
                                c = '\0'; // only to suppress compiler warning
                            }
                        }
                        break;
                    default:
                        c = _byteToChar[_buffer[i]];
                        ++i;
                        break;
                }

                if (!invalid) {
                    buff.Append(c);
                    ++chars;
                }
            }

            // Reached only after every byte was consumed, so nothing is carried over.
            _bufferCount = 0;
            return chars;
        }

        public void Send(string text)
        {
            if (_channel == null) return;
            // Encodes with the options' current encoding, which can differ from the cached receive
            // encoding until the next receive.
            byte[] data = _options.Encoding.GetBytes(text);

            _channel.Send(data, 0, data.Length);
        }

        public void Send(byte[] data) {
            // The null check comes before the channel check, so a null array throws even when no
            // channel is set.
            if (data == null)
                throw new ArgumentNullException("data");

            if (_channel == null) return;

            _channel.Send(data, 0, data.Length);
        }

        public void Disconnect()
        {
            ShellChannel c = _channel;
            if (c == null)
                return;

            // close
            c.Close();

            // get an exit code from remote-executed commands
            if ((c.Options & ShellChannelOptions.RemoteExecute) != 0) {
                _exitCode = c.ExitCode;
                _hasExitCode = true;
            }

            _channel = null;
        }

        public void ResizeShell(int width, int height)
        {
            if (_channel == null) return;

            // send SSH_MSG_CHANNEL_REQUEST message
            _channel.SetTerminalSize(width, height);
        }

        public void SendBreakSignal(int breakLength)
        {
            if (_channel == null) return;

            _channel.SendBreak(breakLength);
        }

        public int GetExitCode(int defaultExitCode)
                                 {
            // True only after Disconnect closed a remote-execute channel and SetChannel has not
            // been called since.
            if (_hasExitCode)
                return _exitCode;
            return defaultExitCode;
        }

        public Boolean TreatExtendedDataAsNormal
        {
            get
            {
                // Passes straight through to the channel, so a channel must be set first.
                return _channel.TreatExtendedDataAsNormal;
                }
            set {
                _channel.TreatExtendedDataAsNormal = value;
            }
        }
        #endregion input/output/flow
    }


}

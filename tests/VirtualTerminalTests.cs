/*
 * Tests VirtualTerminal bound to local commands: processing output into the screen, matching text
 * with Expect, raw and stripped data events, recording, resizing, local echo, disconnects and
 * answers to terminal queries. Shell binds a 40 by 10 terminal to /bin/sh and waits for its "> "
 * prompt. Run binds to a command and calls Process until the terminal reports Disconnected.
 * WaitFor calls Process until the screen contains a text or 5 seconds pass. Some tests skip the
 * channel and write to Screen directly to check parsing and resizing alone.
 */
using System;
using System.IO;
using System.Text;
using Rebex.TerminalEmulation;
using Stubs;
using Xunit;

namespace Tests
{
	public class VirtualTerminalTests
	{
		// keeps the channel it creates
		private class Factory : IShellChannelFactory
		{
			public ShellChannel Channel;
			/// <summary>
			/// Used for every channel this Factory creates; the public Channel field holds the one
			/// created last.
			/// </summary>
			private readonly LocalShellChannelFactory _factory;

			public Factory(string command, ShellChannelOptions options)
			{
				_factory = new LocalShellChannelFactory(command, options);
			}

			public ShellChannel CreateShellChannel(TerminalOptions options, int columns, int rows)
			{
				return Channel = _factory.CreateShellChannel(options, columns, rows);
			}
		}

		// a terminal bound to a local shell showing the prompt "> "
		private static VirtualTerminal Shell(Factory factory = null)
		{
			VirtualTerminal vt = new VirtualTerminal(40, 10);
			vt.Bind(factory ?? new Factory("env PS1='> ' /bin/sh", ShellChannelOptions.Shell | ShellChannelOptions.Terminal));
			// Returns only after the prompt has been seen, so the tests start with the shell idle.
			Assert.True(vt.Expect("> ", 5000));
			return vt;
		}

		// a terminal bound to a command; processes its output until it exits
		private static VirtualTerminal Run(string command, int columns, int rows, TextWriter recorder = null)
		{
			VirtualTerminal vt = new VirtualTerminal(columns, rows);
			vt.Recorder = recorder;
			vt.Bind(new LocalShellChannelFactory(command, ShellChannelOptions.RemoteExecute | ShellChannelOptions.Terminal));
			int end = Environment.TickCount + 5000;
			// Process is called in 100 ms slices until Disconnected, and the test fails if the
			// command is still running after 5 seconds.
			while (vt.Process(TimeSpan.FromMilliseconds(100)) != TerminalState.Disconnected)
				Assert.True(Environment.TickCount < end, "the command did not end");
			return vt;
		}

		// processes received data until the screen shows the text
		private static bool WaitFor(VirtualTerminal vt, string text)
		{
			int end = Environment.TickCount + 5000;
			while (!vt.Screen.ToString().Contains(text) && Environment.TickCount < end)
				vt.Process(50);
			return vt.Screen.ToString().Contains(text);
		}

		[Fact]
		public void ProcessDecodesUntilDisconnected()
		{
			VirtualTerminal vt = Run("printf 'ab\\033[3;5Hc'", 10, 4);
			// The sequence ESC[3;5H moves the cursor to row 3, column 5, so "c" follows four
			// spaces on the third row. The 4-row screen prints as four lines joined by CRLF, with
			// empty second and last rows.
			Assert.Equal("ab\r\n\r\n    c\r\n", vt.Screen.ToString());
		}

		[Fact]
		public void ProcessReportsDataAndNoData()
		{
			using (VirtualTerminal vt = Shell())
			{
				// Process with no argument returns NoDataAvailable at once when the idle shell has
				// sent nothing.
				Assert.Equal(TerminalState.NoDataAvailable, vt.Process());
				vt.SendToServer("echo x\r");
				Assert.Equal(TerminalState.DataReceived, vt.Process(5000));
			}
		}

		[Fact]
		public void ExpectMatchesTheEndOfStrippedText()
		{
			using (VirtualTerminal vt = Shell())
			{
				vt.SendToServer("echo 'a\\033[1mb'\r");
				Assert.True(vt.Expect("ab\r\n> ", 5000));
				int start = Environment.TickCount;
				// An Expect that cannot match returns false only after about its timeout: at least
				// 150 ms for a 200 ms wait.
				Assert.False(vt.Expect("zz", 200));
				Assert.InRange(Environment.TickCount - start, 150, 2000);
			}
		}

		[Fact]
		public void DataReceivedGivesRawAndStrippedText()
		{
			using (VirtualTerminal vt = Shell())
			{
				StringBuilder raw = new StringBuilder();
				StringBuilder stripped = new StringBuilder();
				vt.DataReceived += (sender, e) => { raw.Append(e.RawData); stripped.Append(e.StrippedData); };
				vt.SendToServer("echo 'a\\033[1mb'\r");
				Assert.True(vt.Expect("> ", 5000));
				Assert.Contains("a\x1b[1mb\r\n> ", raw.ToString());
				Assert.Contains("ab\r\n> ", stripped.ToString());
			}
		}

		[Fact]
		public void RecorderGetsSizeThenDataWithCheckpointsOutsideSequences()
		{
			StringWriter recorder = new StringWriter();
			Run("printf 'a\\033['; sleep 0.4; printf '1mb'; sleep 0.4; printf c", 10, 4, recorder);
			// The record starts with the 10-column and 4-row size forms, then the data. The
			// pattern allows a checkpoint only before "c", not between "a ESC[" and "1mb", even
			// though the pauses split that sequence.
			Assert.Matches("^\x1b\\[10\\$\\|\x1b\\[4\\*\\|a\x1b\\[1mb\x1b\\[37;[0-9]+\\]c$", recorder.ToString());
		}

		[Fact]
		public void SetScreenSizeTellsTheShell()
		{
			using (VirtualTerminal vt = Shell())
			{
				vt.SetScreenSize(50, 12);
				vt.SendToServer("stty size\r");
				// stty size prints rows before columns, so "12 50" confirms the new size reached
				// the shell's terminal.
				Assert.True(vt.Expect("12 50\r\n> ", 5000));
			}
		}

		[Fact]
		public void SetScreenSizeKeepsWhatFitsAndTheCursorLine()
		{
			VirtualTerminal vt = new VirtualTerminal(6, 4, 10);
			vt.Screen.WriteToTerminal("abcdef\r\n12\r\nxyz");
			vt.SetScreenSize(4, 2);
			// The screen shrinks to 4 by 2, and the two rows ending at the cursor line are kept,
			// so "abcdef" is dropped.
			Assert.Equal("12\r\nxyz", vt.Screen.ToString());
			vt.Screen.WriteToTerminal("\x1b[Hw");
			vt.SetScreenSize(8, 3);
			// ESC[H moves to the top left, so "w" replaces "1". Growing to 8 by 3 keeps both lines
			// and adds an empty row.
			Assert.Equal("w2\r\nxyz\r\n", vt.Screen.ToString());
		}

		[Theory]
		[InlineData("\x1b[8;30;100t")]
		[InlineData("\x1b[100$|\x1b[30*|")]
		public void RemoteAsksForSize(string input)
		{
			VirtualTerminal vt = new VirtualTerminal(10, 4);
			RemoteResizeEventArgs args = null;
			vt.RemoteResize += (sender, e) => args = e;
			vt.Screen.WriteToTerminal(input);
			// Both input forms should raise RemoteResize. If none is raised, args stays null and
			// the test fails here.
			Assert.Equal(100, args.Columns);
			Assert.Equal(30, args.Rows);
		}

		[Fact]
		public void LocalEchoShowsSentText()
		{
			using (VirtualTerminal vt = Shell())
			{
				vt.Options.LocalEcho = true;
				vt.SendToServer("echo x");
				// The line has no "\r", so the shell does not run it. The text appears on the
				// screen without a Process call, which shows it came from local echo.
				Assert.StartsWith("> echo x", vt.Screen.ToString());
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void UnbindAndDisposeCloseTheChannel(bool dispose)
		{
			Factory factory = new Factory("/bin/sh", ShellChannelOptions.Shell | ShellChannelOptions.Terminal);
			VirtualTerminal vt = new VirtualTerminal(40, 10);
			vt.Bind(factory);
			if (dispose)
				vt.Dispose();
			else
				vt.Unbind();
			Assert.False(factory.Channel.Connected);
		}

		[Fact]
		public void ExitedShellGivesDisconnected()
		{
			VirtualTerminal vt = Shell();
			vt.SendToServer("exit\r");
			int end = Environment.TickCount + 5000;
			while (vt.Process(100) != TerminalState.Disconnected)
				Assert.True(Environment.TickCount < end, "no disconnect");
			// Once disconnected, later Process calls keep returning Disconnected.
			Assert.Equal(TerminalState.Disconnected, vt.Process());
		}

		[Fact]
		public void AnswersCursorPositionAndDeviceAttributes()
		{
			using (VirtualTerminal vt = Shell())
			{
				// the shell's terminal echoes the answers it reads
				vt.SendToServer("printf '\\033[3;7H\\033[6n\\033[c'; read x\r");
				// The cursor report carries row 3 and column 7, the position the printf set just
				// before the query.
				Assert.True(WaitFor(vt, "^[[3;7R^[[?1;2c"));
			}
		}
	}
}

/*
 * Tests LocalShell over local pseudo-terminal channels: prompt detection, reading responses by
 * line, character or all at once, command checks, timeouts, exit codes, encodings and breaks.
 * Start builds each shell with Ctrl+C as the break and a 3000 timeout, and stores it in _shell so
 * that Dispose closes it after the test. StartSh runs /bin/sh with a fixed prompt. Its no-argument
 * form also reads up to the first prompt, because a command sent before the prompt is refused
 * unless AwaitingPrompt is set.
 */
using System;
using System.Text;
using Rebex.TerminalEmulation;
using Stubs;
using Xunit;

public class ShellTests : IDisposable
{
	/// <summary>
	/// Whichever shell a test last created. WellKnownShellGivesExitCodes assigns it by hand when it
	/// builds the shell without Start.
	/// </summary>
	private LocalShell _shell;

	// a channel that hands on the output one byte at a time, as a slow connection may
	private class ByteByByteChannel : LocalShellChannel
	{
		/// <summary>
		/// Builds its own TerminalOptions, so a shell on this channel has neither the Ctrl+C break
		/// nor the timeout that Start sets.
		/// </summary>
		public ByteByByteChannel(string command) : base(command, ShellChannelOptions.Shell, new TerminalOptions(), 200, 24)
		{
		}

		/// <summary>
		/// Ignores count and asks for at most one byte, so the shell gets its output in single-byte
		/// reads.
		/// </summary>
		public override int Receive(byte[] buffer, int offset, int count)
		{
			return base.Receive(buffer, offset, 1);
		}
	}

	// a shell over a local pseudo-terminal; Ctrl+C is the break
	private LocalShell Start(string command, ShellMode mode, ShellChannelOptions options)
	{
		TerminalOptions terminal = new TerminalOptions();
		terminal.BreakSequence = BreakSequence.ControlC;
		_shell = new LocalShell(new LocalShellChannelFactory(command, options).CreateShellChannel(terminal, 200, 24), mode);
		_shell.Timeout = 3000;
		return _shell;
	}

	// /bin/sh with the prompt "[sh]$ ", found by the given Prompt value
	private LocalShell StartSh(string prompt, ShellChannelOptions options)
	{
		// PS1 is fixed, and only the Prompt pattern changes between tests, so every pattern form
		// must find the same "[sh]$ ".
		Start("env PS1='[sh]$ ' /bin/sh", ShellMode.Prompt, options).Prompt = prompt;
		return _shell;
	}

	private LocalShell StartSh()
	{
		// Consumes the startup output through the first prompt, so the test's first SendCommand is
		// accepted.
		StartSh("[sh]$ ", ShellChannelOptions.Shell).ReadAll();
		return _shell;
	}

	public void Dispose()
	{
		if (_shell != null)
			_shell.Close();
	}

	[Fact]
	public void PromptModeRunsCommandsAndReadsTheirOutput()
	{
		LocalShell shell = StartSh();
		// ReadLine returns "one" without its newline, and ReadAll returns the rest up to the next
		// prompt. After that IsRunning is false and ReadLine returns null.
		shell.SendCommand("echo one; echo two; echo three");
		Assert.True(shell.IsRunning);
		Assert.Equal("one", shell.ReadLine());
		Assert.Equal("two\nthree\n", shell.ReadAll());
		Assert.False(shell.IsRunning);
		Assert.Null(shell.ReadLine());
	}

	[Fact]
	public void ReadCharEndsAtThePrompt()
	{
		LocalShell shell = StartSh();
		shell.SendCommand("printf 'a\\nb'");
		Assert.Equal('a', shell.ReadChar());
		Assert.Equal('\n', shell.ReadChar());
		Assert.Equal('b', shell.ReadChar());
		// The prompt after "b" is reported as Shell.EndOfResponse instead of a character.
		Assert.Equal(Shell.EndOfResponse, shell.ReadChar());
	}

	[Theory]
	[InlineData("[sh]$ ")]
	[InlineData("string:[sh]$ ")]
	[InlineData("mask:[s?]$ ")]
	[InlineData("mask:[*]$ ")]
	[InlineData(@"regex:\[s.\]\$ ")]
	[InlineData(@"regex:\[s.\]\$ $")]
	[InlineData(@"regex:.+\$ ")]
	public void PromptFormsFindThePrompt(string prompt)
	{
		LocalShell shell = StartSh(prompt, ShellChannelOptions.Shell);
		// Right after start only the prompt has arrived, so the first response is empty.
		Assert.Equal("", shell.ReadAll());
		shell.SendCommand("echo x");
		Assert.Equal("x\n", shell.ReadAll());
	}

	[Theory]
	[InlineData("a\tb")]
	[InlineData("mask:a\x01")]
	public void PromptWithControlCharacterIsRefused(string prompt)
	{
		LocalShell shell = Start("true", ShellMode.Prompt, ShellChannelOptions.RemoteExecute);
		// A tab in a plain prompt or a control character in a mask is refused when the prompt is
		// set.
		Assert.Throws<ArgumentException>(() => shell.Prompt = prompt);
	}

	[Theory]
	[InlineData("echo a\nb")]
	[InlineData("echo \x7f")]
	[InlineData("echo a \\")]
	public void CommandThatIsNotOneLineIsRefused(string command)
	{
		LocalShell shell = StartSh();
		// A newline, a DEL character and a trailing backslash are each refused, as is null, with
		// its own exception type.
		Assert.Throws<ArgumentException>(() => shell.SendCommand(command));
		Assert.Throws<ArgumentNullException>(() => shell.SendCommand(null));
	}

	[Fact]
	public void SendCommandBeforeThePromptIsRefusedUnlessAwaitingPrompt()
	{
		LocalShell shell = StartSh("[sh]$ ", ShellChannelOptions.Shell);
		// The startup prompt has not been read yet, so sending fails with OperationFailure. With
		// AwaitingPrompt the same send is accepted, and IsRunning is false before it.
		Assert.Equal(TerminalExceptionStatus.OperationFailure, Assert.Throws<TerminalException>(() => shell.SendCommand("echo x")).Status);

		shell = StartSh("[sh]$ ", ShellChannelOptions.Shell | ShellChannelOptions.AwaitingPrompt);
		Assert.False(shell.IsRunning);
		shell.SendCommand("echo x");
		Assert.Equal("x\n", shell.ReadAll());
	}

	[Fact]
	public void QuestionPromptEndsTheResponseAndPasswordIsNotAwaitedAsEcho()
	{
		LocalShell shell = StartSh();
		shell.SendCommand("printf 'Name: '; read n; stty -echo; printf 'Password: '; read p; stty echo; echo; echo \"$n $p\"");
		// The string given to ReadAll or ReadLine also ends the response, so the read returns at
		// the question as well as at the shell prompt.
		Assert.Equal("Name: ", shell.ReadAll("Name: "));
		shell.SendCommand("joe");
		Assert.Equal("Password: ", shell.ReadLine("Password: "));
		// Echo is off while the password is read, and the true argument sends it without waiting
		// for its echo.
		shell.SendCommand("secret", true);
		Assert.Equal("joe secret\n", shell.ReadAll());
	}

	[Theory]
	[InlineData(true, "\\033[1mB\\033[0m", "B\n")]
	[InlineData(false, "\\033[1mB\\033[0m", "\x1b[1mB\x1b[0m\n")]
	[InlineData(true, "\\033[11m\\016\\033[10m\\016", "\x0e\n")]
	public void StripEscapeSequences(bool strip, string printed, string expected)
	{
		LocalShell shell = StartSh();
		shell.StripEscapeSequences = strip;
		// printf turns the octal escapes into bytes, so the shell really prints escape sequences.
		// StripEscapeSequences decides whether they appear in the response.
		shell.SendCommand("printf '" + printed + "\\n'");
		Assert.Equal(expected, shell.ReadAll());
	}

	[Fact]
	public void NoResponseTimesOut()
	{
		LocalShell shell = StartSh();
		Assert.Throws<ArgumentOutOfRangeException>(() => shell.Timeout = -2);
		// -2 is refused, while 1 is accepted and makes the read of a 3-second sleep fail with a
		// Timeout status.
		shell.Timeout = 1;
		shell.SendCommand("sleep 3");
		Assert.Equal(TerminalExceptionStatus.Timeout, Assert.Throws<TerminalException>(() => shell.ReadAll()).Status);
	}

	[Theory]
	[InlineData("/bin/sh", false)]
	[InlineData("env TERM=dumb bash --norc --noprofile", false)]
	[InlineData("/bin/sh", true)]
	public void WellKnownShellGivesExitCodes(string command, bool byteByByte)
	{
		LocalShell shell = byteByByte ? new LocalShell(new ByteByByteChannel(command), ShellMode.WellKnownShell)
			: Start(command, ShellMode.WellKnownShell, ShellChannelOptions.Shell);
		// Set here so Dispose also closes the shell that is built directly on ByteByByteChannel.
		_shell = shell;
		Assert.Equal(ShellMode.WellKnownShell, shell.Mode);
		shell.SendCommand("false");
		// In WellKnownShell mode the exit code of the last command comes from GetExitCode after
		// its response is read: 1 for false, 0 for true, nonzero for a failing ls.
		Assert.Equal("", shell.ReadAll());
		Assert.Equal(1, shell.GetExitCode());
		shell.SendCommand("echo a; true");
		Assert.Equal("a\n", shell.ReadAll());
		Assert.Equal(0, shell.GetExitCode());
		shell.SendCommand("ls /nonexistent");
		Assert.Contains("/nonexistent", shell.ReadAll());
		Assert.NotEqual(0, shell.GetExitCode());
		shell.SendCommand("printf 'Name: '; read n; echo \"$n\"");
		Assert.Equal("Name: ", shell.ReadAll("Name: "));
		shell.SendCommand("joe");
		Assert.Equal("joe\n", shell.ReadAll());
	}

	[Fact]
	public void RemoteExecuteGivesOutputAndExitCode()
	{
		LocalShell shell = Start("echo out; exit 3", ShellMode.Prompt, ShellChannelOptions.RemoteExecute);
		Assert.Equal("out\n", shell.ReadAll());
		// With RemoteExecute the response ends when the command ends, and GetExitCode returns its
		// exit status.
		Assert.Equal(3, shell.GetExitCode());
	}

	[Fact]
	public void CloseDisconnects()
	{
		ShellChannel channel = new LocalShellChannelFactory().CreateShellChannel(new TerminalOptions(), 80, 24);
		LocalShell shell = new LocalShell(channel, ShellMode.Prompt);
		Assert.True(shell.Connected);
		shell.Close();
		Assert.False(shell.Connected);
		Assert.False(channel.Connected);
	}

	[Theory]
	[InlineData("utf-8", "\\303\\274", "\u00fc\n")]
	[InlineData("iso-8859-1", "\\303\\274", "\u00c3\u00bc\n")]
	[InlineData("utf-8", "\\360\\237\\230\\200", "\U0001F600\n")]
	public void EncodingDecodesTheResponse(string encoding, string printed, string expected)
	{
		LocalShell shell = StartSh();
		// The ISO-8859-1 row decodes the two UTF-8 bytes as two characters. The last row is four
		// bytes that become one character outside the Basic Multilingual Plane.
		shell.Encoding = Encoding.GetEncoding(encoding);
		shell.SendCommand("printf '" + printed + "\\n'");
		Assert.Equal(expected, shell.ReadAll());
	}

	[Fact]
	public void SendBreakInterruptsTheCommand()
	{
		LocalShell shell = StartSh();
		// exec makes the inner shell become the sleep, so the break reaches the command the test
		// waits on.
		shell.SendCommand("sh -c 'echo go; exec sleep 10'");
		Assert.Equal("go", shell.ReadLine());
		shell.SendBreak(0);
		shell.ReadAll();
		Assert.False(shell.IsRunning);
	}
}

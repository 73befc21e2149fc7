/*
 * Checks which bytes a VirtualTerminal sends to the server for keys, function keys, text and raw
 * bytes, under different TerminalOptions settings. Factory starts a local command that puts its
 * terminal in raw mode without echo, prints "ready", then writes each byte it receives as a hex
 * line. Sent binds a terminal to that command, waits for "ready", runs the send callback, then
 * sends a 0xff byte as an end marker. Read collects output until that marker comes back, and Sent
 * turns the collected lines into one space-separated hex string that each test compares with its
 * expected value.
 */
using System;
using System.Text;
using Rebex.TerminalEmulation;
using Stubs;
using Xunit;

public class SendTests
{
	// keeps the channel it creates: a command that shows in hex each byte it receives
	private class Factory : IShellChannelFactory
	{
		/// <summary>
		/// Set on each CreateShellChannel call, so after Bind the test can read from or close the
		/// channel the terminal got.
		/// </summary>
		public ShellChannel Channel;

		public ShellChannel CreateShellChannel(TerminalOptions options, int columns, int rows)
		{
			// Waiting for "ready" lets raw mode take effect before anything is sent, so the bytes
			// reach od as they were sent.
			return Channel = new LocalShellChannelFactory("stty raw -echo; echo ready; od -An -tx1 -v -w1", ShellChannelOptions.RemoteExecute).CreateShellChannel(options, columns, rows);
		}
	}

	// reads the channel until its text ends so
	private static string Read(ShellChannel channel, string end)
	{
		// The text is not cleared between passes, so the end check covers text split across
		// several receives.
		StringBuilder text = new StringBuilder();
		byte[] buffer = new byte[256];
		for (int t = Environment.TickCount; !text.ToString().EndsWith(end); )
		{
			// Fails the test once 3000 ms of tick count have passed without the ending, and shows
			// what did arrive.
			Assert.True(Environment.TickCount - t < 3000, "received: " + text);
			// Appends only when data is ready; Receive's return value limits the decoded part to
			// the bytes actually read into the buffer.
			if (channel.Poll(10000) == PollResult.DataAvailable)
				text.Append(Encoding.ASCII.GetString(buffer, 0, channel.Receive(buffer, 0, buffer.Length)));
		}
		return text.ToString();
	}

	// the bytes, in hex, that a terminal with the option set sends for the call
	private static string Sent(string option, object value, Action<VirtualTerminal> send)
	{
		// Bind calls Factory.CreateShellChannel, which stores the channel used by the two Read
		// calls.
		Factory factory = new Factory();
		using (VirtualTerminal vt = new VirtualTerminal(80, 24))
		{
			TerminalOptions options = new TerminalOptions();
			// The option name is looked up by reflection, so it must exactly match a
			// TerminalOptions property or GetProperty returns null and the call throws. A string
			// value is taken as an encoding name, so ("Encoding", "utf-8") sets an Encoding
			// object.
			typeof(TerminalOptions).GetProperty(option).SetValue(options, value is string ? Encoding.GetEncoding((string)value) : value);
			vt.Options = options;
			vt.Bind(factory);
			// This first Read consumes only the "ready" line, so the second Read sees nothing but
			// the od output of the sent bytes.
			Read(factory.Channel, "ready\n");
			send(vt);
			// None of the expected results contain ff, so this byte can safely mark the end of the
			// test's own bytes.
			vt.SendToServer(new byte[] { 0xff }, 0, 1);
			string hex = Read(factory.Channel, " ff\n");
			// od writes each byte as " xx\n". For keys that send 61 then 1b, the text is " 61\n
			// 1b\n ff\n". Cutting the last four characters drops the marker, removing newlines
			// gives " 61 1b", and Trim gives "61 1b". If nothing was sent, the result is "".
			return hex.Substring(0, hex.Length - 4).Replace("\n", "").Trim();
		}
	}

	[Fact]
	public void SendsKeys()
	{
		// The three calls are expected to produce bytes in call order: the character, then the
		// up-arrow sequence, then the F5 sequence.
		Assert.Equal("61 1b 5b 41 1b 5b 31 35 7e", Sent("LocalEcho", false, vt =>
		{
			vt.SendToServer(new ConsoleKeyInfo('a', ConsoleKey.A, false, false, false));
			vt.SendToServer(new ConsoleKeyInfo('\0', ConsoleKey.UpArrow, false, false, false));
			vt.SendToServer(FunctionKey.F5);
		}));
	}

	[Fact]
	public void SendsTextAndBytes()
	{
		// "echo\n" is expected to end in 0d, so a newline in text goes out as CR by default. The
		// byte call uses offset 1 and count 2, so only 0 and 7 are sent, and 9 and 8 are left out.
		Assert.Equal("65 63 68 6f 0d 00 07", Sent("LocalEcho", false, vt =>
		{
			vt.SendToServer("echo\n");
			vt.SendToServer(new byte[] { 9, 0, 7, 8 }, 1, 2);
		}));
	}

	[Fact]
	public void SendingIsRefusedWhenUnboundOrDisconnected()
	{
		using (VirtualTerminal vt = new VirtualTerminal(80, 24))
		{
			// The first check runs before Bind, when there is no channel. The three checks after
			// Close cover the key, text and byte overloads.
			Assert.Throws<TerminalException>(() => vt.SendToServer("x"));
			Factory factory = new Factory();
			vt.Bind(factory);
			factory.Channel.Close();
			Assert.Throws<TerminalException>(() => vt.SendToServer(new ConsoleKeyInfo('a', ConsoleKey.A, false, false, false)));
			Assert.Throws<TerminalException>(() => vt.SendToServer("x"));
			Assert.Throws<TerminalException>(() => vt.SendToServer(new byte[1], 0, 1));
		}
	}

	/// <summary>
	/// Each row gives a mode, a key, modifiers and the expected hex. (ConsoleModifiers)0 means no
	/// modifier. An empty expected string means that combination sends nothing.
	/// </summary>
	[Theory]
	[InlineData(FunctionKeysMode.CommonExtended, FunctionKey.F5, ConsoleModifiers.Control, "1b 5b 31 35 7e")]
	[InlineData(FunctionKeysMode.CommonExtended, FunctionKey.F1, ConsoleModifiers.Shift, "1b 5b 32 33 7e")]
	[InlineData(FunctionKeysMode.CommonExtended, FunctionKey.PageDown, (ConsoleModifiers)0, "1b 5b 36 7e")]
	[InlineData(FunctionKeysMode.Common, FunctionKey.F2, ConsoleModifiers.Shift, "1b 4f 51 3b 32")]
	[InlineData(FunctionKeysMode.Common, FunctionKey.F5, ConsoleModifiers.Control, "1b 5b 31 35 3b 35 7e")]
	[InlineData(FunctionKeysMode.Common, FunctionKey.End, (ConsoleModifiers)0, "1b 5b 46")]
	[InlineData(FunctionKeysMode.ScoAlternative, FunctionKey.F5, ConsoleModifiers.Alt, "1b 5b 31 35 3b 33 7e")]
	[InlineData(FunctionKeysMode.Sco, FunctionKey.F3, ConsoleModifiers.Shift, "1b 5b 61")]
	[InlineData(FunctionKeysMode.Sco, FunctionKey.Delete, (ConsoleModifiers)0, "7f")]
	[InlineData(FunctionKeysMode.Wyse60, FunctionKey.F1, (ConsoleModifiers)0, "01 40 0d")]
	[InlineData(FunctionKeysMode.Wyse60, FunctionKey.Home, (ConsoleModifiers)0, "1e")]
	[InlineData(FunctionKeysMode.Wyse60, FunctionKey.Home, ConsoleModifiers.Shift, "1b 7b")]
	[InlineData(FunctionKeysMode.VT100Plus, FunctionKey.F1, (ConsoleModifiers)0, "1b 4f 50")]
	[InlineData(FunctionKeysMode.VT52, FunctionKey.F1, (ConsoleModifiers)0, "1b 50")]
	[InlineData(FunctionKeysMode.VT52, FunctionKey.Home, (ConsoleModifiers)0, "1b 48")]
	[InlineData(FunctionKeysMode.VT400, FunctionKey.Home, (ConsoleModifiers)0, "1b 5b 32 7e")]
	[InlineData(FunctionKeysMode.Linux, FunctionKey.F3, (ConsoleModifiers)0, "1b 5b 5b 43")]
	[InlineData(FunctionKeysMode.LinuxAlternative, FunctionKey.F1, ConsoleModifiers.Control, "")]
	[InlineData(FunctionKeysMode.XtermR6, FunctionKey.F4, (ConsoleModifiers)0, "1b 4f 53")]
	[InlineData(FunctionKeysMode.CommonAlternative, FunctionKey.F10, (ConsoleModifiers)0, "1b 30")]
	public void FunctionKeys(FunctionKeysMode mode, FunctionKey key, ConsoleModifiers modifiers, string expected)
	{
		Assert.Equal(expected, Sent("FunctionKeysMode", mode, vt => vt.SendToServer(key, modifiers)));
	}

	[Theory]
	[InlineData("CursorKeyMode", CursorKeyMode.Application, ConsoleKey.UpArrow, (ConsoleModifiers)0, '\0', "1b 4f 41")]
	[InlineData("FunctionKeysMode", FunctionKeysMode.VT52, ConsoleKey.UpArrow, (ConsoleModifiers)0, '\0', "1b 41")]
	[InlineData("HomeEndKeysMode", HomeEndKeysMode.Standard, ConsoleKey.Home, (ConsoleModifiers)0, '\0', "1b 5b 31 7e")]
	[InlineData("HomeEndKeysMode", HomeEndKeysMode.Rxvt, ConsoleKey.Home, (ConsoleModifiers)0, '\0', "1b 5b 48")]
	[InlineData("HomeEndKeysMode", HomeEndKeysMode.Rxvt, ConsoleKey.End, (ConsoleModifiers)0, '\0', "1b 4f 77")]
	[InlineData("BackspaceSequence", BackspaceSequence.Backspace, ConsoleKey.Backspace, (ConsoleModifiers)0, '\b', "08")]
	[InlineData("BackspaceSequence", BackspaceSequence.Backspace, ConsoleKey.Backspace, ConsoleModifiers.Shift, '\b', "7f")]
	[InlineData("BackspaceSequence", BackspaceSequence.Del, ConsoleKey.Backspace, (ConsoleModifiers)0, '\b', "7f")]
	[InlineData("BackspaceSequence", BackspaceSequence.Del, ConsoleKey.Backspace, ConsoleModifiers.Shift, '\b', "08")]
	[InlineData("NewLineSequence", NewLineSequence.CR, ConsoleKey.Enter, (ConsoleModifiers)0, '\r', "0d")]
	[InlineData("NewLineSequence", NewLineSequence.CRLF, ConsoleKey.Enter, (ConsoleModifiers)0, '\r', "0d 0a")]
	[InlineData("TerminalType", TerminalType.Wyse60, ConsoleKey.UpArrow, (ConsoleModifiers)0, '\0', "0b")]
	[InlineData("TerminalType", TerminalType.Wyse60, ConsoleKey.A, ConsoleModifiers.Alt, 'a', "1b 61")]
	[InlineData("TerminalType", TerminalType.Ansi, ConsoleKey.A, ConsoleModifiers.Alt, 'a', "61")]
	public void KeyOptions(string option, object value, ConsoleKey key, ConsoleModifiers modifiers, char keyChar, string expected)
	{
		// Only the Shift and Alt flags are taken from modifiers, and Control is always false. This
		// is why the Backspace rows differ by Shift alone, with Shift giving the other of the two
		// bytes.
		ConsoleKeyInfo info = new ConsoleKeyInfo(keyChar, key, (modifiers & ConsoleModifiers.Shift) != 0, (modifiers & ConsoleModifiers.Alt) != 0, false);
		Assert.Equal(expected, Sent(option, value, vt => vt.SendToServer(info)));
	}

	[Theory]
	[InlineData("NewLineSequence", NewLineSequence.CR, "a\r\nb\n", "61 0d 62 0d")]
	[InlineData("NewLineSequence", NewLineSequence.CRLF, "a\nb", "61 0d 0a 62")]
	[InlineData("ForceNondestructiveBackspace", false, "\x7f", "7f")]
	[InlineData("ForceNondestructiveBackspace", true, "\x7f", "08")]
	[InlineData("Encoding", "utf-8", "\u00fc", "c3 bc")]
	[InlineData("Encoding", "iso-8859-1", "\u00fc", "fc")]
	public void TextOptions(string option, object value, string text, string expected)
	{
		// With NewLineSequence.CR, both "\r\n" and a lone "\n" become one 0d: "a\r\nb\n" gives 61
		// 0d 62 0d. The encoding rows send one character as two bytes in UTF-8 and as one byte in
		// ISO-8859-1.
		Assert.Equal(expected, Sent(option, value, vt => vt.SendToServer(text)));
	}
}

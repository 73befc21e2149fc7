/*
 * Stands in for the network channels (telnet, SSH) that a caller hands to a terminal or a shell:
 * a ShellChannel over a pseudo-terminal of this machine, running a local shell, or with
 * ShellChannelOptions.RemoteExecute one command whose exit status becomes ExitCode.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Rebex.TerminalEmulation;

namespace Stubs
{
	/// <summary>
	/// Creates channels over a local pseudo-terminal.
	/// </summary>
	public class LocalShellChannelFactory : IShellChannelFactory
	{
		private readonly string _command;
		private readonly ShellChannelOptions _options;

		/// <summary>
		/// Runs /bin/sh.
		/// </summary>
		public LocalShellChannelFactory() : this("/bin/sh", ShellChannelOptions.Shell | ShellChannelOptions.Terminal)
		{
		}

		/// <summary>
		/// Runs a shell (or with <see cref="ShellChannelOptions.RemoteExecute"/> a command) given as a /bin/sh command line.
		/// </summary>
		public LocalShellChannelFactory(string command, ShellChannelOptions options)
		{
			_command = command;
			_options = options;
		}

		/// <summary>
		/// Starts the shell or command on a new pseudo-terminal of the given size.
		/// </summary>
		public ShellChannel CreateShellChannel(TerminalOptions options, int columns, int rows)
		{
			return new LocalShellChannel(_command, _options, options, columns, rows);
		}
	}

	/// <summary>
	/// A channel over the master side of a local pseudo-terminal.
	/// </summary>
	public class LocalShellChannel : ShellChannel
	{
		private const int O_RDWR = 2, O_NOCTTY = 0x100, O_CLOEXEC = 0x80000;
		private const short POLLIN = 1;
		private static readonly IntPtr TIOCSWINSZ = new IntPtr(0x5414), FIONREAD = new IntPtr(0x541B);

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int Fd;
			public short Events;
			public short REvents;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct WinSize
		{
			public ushort Rows, Columns, XPixels, YPixels;
		}

		[DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
		[DllImport("libc")] private static extern int grantpt(int fd);
		[DllImport("libc")] private static extern int unlockpt(int fd);
		[DllImport("libc")] private static extern IntPtr ptsname(int fd);
		[DllImport("libc")] private static extern int poll(ref PollFd fds, uint count, int timeout);
		[DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, UIntPtr count);
		[DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, UIntPtr count);
		[DllImport("libc")] private static extern int ioctl(int fd, IntPtr request, ref WinSize size);
		[DllImport("libc")] private static extern int ioctl(int fd, IntPtr request, ref int count);
		[DllImport("libc")] private static extern int close(int fd);

		private readonly ShellChannelOptions _options;
		private readonly TerminalOptions _terminalOptions;
		private readonly Process _process;
		private int _master;
		private int _width;
		private int _height;

		/// <summary>
		/// Opens a pseudo-terminal and starts the command on it as its controlling terminal.
		/// </summary>
		public LocalShellChannel(string command, ShellChannelOptions options, TerminalOptions terminalOptions, int columns, int rows)
		{
			_options = options;
			_terminalOptions = terminalOptions;
			_master = posix_openpt(O_RDWR | O_NOCTTY | O_CLOEXEC);
			if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot open a pseudo-terminal.");
			SetTerminalSize(columns, rows);

			// the slave becomes stdin, stdout and stderr, and setsid -c makes it the controlling terminal
			string script = ((options & ShellChannelOptions.RemoteExecute) != 0 ? "" : "exec ") + command;
			ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c 'exec setsid -c -w /bin/sh -c \"$1\" <\"$0\" >\"$0\" 2>&1' "
				+ Quote(Marshal.PtrToStringAnsi(ptsname(_master))) + " " + Quote(script));
			info.UseShellExecute = false;
			info.EnvironmentVariables["TERM"] = terminalOptions.TerminalType == TerminalType.Wyse60 ? "wy60" : "xterm";
			_process = Process.Start(info);

			// like a remote shell channel, a shell is ready once it has written its prompt
			for (int i = 0; i < 100 && (options & ShellChannelOptions.RemoteExecute) == 0 && Poll(50000) == PollResult.NoData; i++)
			{
			}
		}

		private static string Quote(string s)
		{
			return "'" + s.Replace("'", "'\\''") + "'";
		}

		/// <summary>
		/// Gets the options the factory was given.
		/// </summary>
		public override ShellChannelOptions Options
		{
			get { return _options; }
		}

		/// <summary>
		/// Gets the exit status of the command once it has exited.
		/// </summary>
		public override int ExitCode
		{
			get { return _process.HasExited ? _process.ExitCode : 0; }
		}

		/// <summary>
		/// Gets the number of bytes that can be read now.
		/// </summary>
		public override int Available
		{
			get
			{
				int count = 0;
				if (_master >= 0)
					ioctl(_master, FIONREAD, ref count);
				return count;
			}
		}

		/// <summary>
		/// Gets whether the channel is open and its command has not ended yet or left data to read.
		/// </summary>
		public override bool Connected
		{
			get { return Poll(0) != PollResult.Closed; }
		}

		/// <summary>
		/// Gets the terminal width in columns.
		/// </summary>
		public override int TerminalWidth
		{
			get { return _width; }
		}

		/// <summary>
		/// Gets the terminal height in rows.
		/// </summary>
		public override int TerminalHeight
		{
			get { return _height; }
		}

		/// <summary>
		/// Gets the connection state.
		/// </summary>
		public override ShellChannelState GetConnectionState()
		{
			return Connected ? ShellChannelState.Connected : ShellChannelState.NotConnected;
		}

		/// <summary>
		/// Waits up to the given time for data; Closed once the command has exited and its output is read.
		/// </summary>
		public override PollResult Poll(int microSeconds)
		{
			if (_master < 0)
				return PollResult.Closed;
			PollFd fd = new PollFd();
			fd.Fd = _master;
			fd.Events = POLLIN;
			// the exit is looked at first, so the output written before it is still seen
			bool exited = _process.HasExited;
			poll(ref fd, 1, microSeconds < 0 ? -1 : microSeconds / 1000);
			if ((fd.REvents & POLLIN) != 0)
				return PollResult.DataAvailable;
			return exited ? PollResult.Closed : PollResult.NoData;
		}

		/// <summary>
		/// Sends the bytes to the terminal.
		/// </summary>
		public override int Send(byte[] buffer, int offset, int count)
		{
			if (_master < 0)
				throw new TerminalException(TerminalExceptionStatus.OperationFailure, "The channel is closed.");
			byte[] data = new byte[count];
			Array.Copy(buffer, offset, data, 0, count);
			for (int sent = 0; sent < count; )
			{
				int n = (int)write(_master, data, new UIntPtr((uint)(count - sent)));
				if (n <= 0)
					throw new TerminalException(TerminalExceptionStatus.OperationFailure, "Cannot write to the pseudo-terminal.");
				sent += n;
				Array.Copy(data, n, data, 0, count - sent);
			}
			return count;
		}

		/// <summary>
		/// Receives bytes from the terminal; 0 once it is closed.
		/// </summary>
		public override int Receive(byte[] buffer, int offset, int count)
		{
			if (_master < 0)
				return 0;
			// like a network channel, what the command writes in one burst (its output and the next
			// prompt) arrives together: what follows within 20 ms is gathered
			byte[] data = new byte[count];
			int n = 0, m;
			do
			{
				m = (int)read(_master, data, new UIntPtr((uint)(count - n)));
				if (m > 0)
					Array.Copy(data, 0, buffer, offset + n, m);
				n += Math.Max(m, 0);
			} while (m > 0 && n < count && Poll(20000) == PollResult.DataAvailable);
			return n;
		}

		/// <summary>
		/// Sets the terminal size (the command sees it, e.g. with stty size).
		/// </summary>
		public override void SetTerminalSize(int width, int height)
		{
			_width = width;
			_height = height;
			WinSize size = new WinSize();
			size.Columns = (ushort)width;
			size.Rows = (ushort)height;
			if (_master >= 0)
				ioctl(_master, TIOCSWINSZ, ref size);
		}

		/// <summary>
		/// Sends the break character of the terminal options' BreakSequence, if it has one.
		/// </summary>
		public override void SendBreak(int breakLength)
		{
			byte b;
			switch (_terminalOptions.BreakSequence)
			{
				case BreakSequence.ControlC: b = 3; break;
				case BreakSequence.ControlX: b = 24; break;
				case BreakSequence.ControlZ: b = 26; break;
				default: return;
			}
			Send(new byte[] { b }, 0, 1);
		}

		/// <summary>
		/// Ends the command and closes the terminal.
		/// </summary>
		public override void Close()
		{
			if (_master < 0)
				return;
			if (!_process.HasExited)
			{
				try
				{
					_process.Kill();
				}
				catch (InvalidOperationException)
				{
				}
				catch (System.ComponentModel.Win32Exception)
				{
					// it exited meanwhile
				}
				_process.WaitForExit();
			}
			close(_master);
			_master = -1;
		}
	}
}

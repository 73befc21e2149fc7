/*
 * Defines the channel a terminal session talks through: subclasses supply polling, byte send and
 * receive over buffer, offset and count, connection state, terminal size and closing.
 */
using cYRlxwZ;

namespace Rebex.TerminalEmulation
{
	public abstract class ShellChannel
	{

		public abstract ShellChannelOptions Options
		{
			get;
		}

		/// <summary>
		/// These virtual members default to no effect: SendBreak does nothing, ExitCode is 0, and
		/// TreatExtendedDataAsNormal reads false and ignores assignment.
		/// </summary>
		public virtual void SendBreak(int breakLength)
		{
		}

		public virtual int ExitCode
		{
			get
			{
				return 0;
			}
		}

		public abstract int Available
		{
			get;
		}

		public abstract bool Connected
		{
			get;
		}


		public virtual bool TreatExtendedDataAsNormal
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public abstract int TerminalWidth
		{
			get;
		}

		public abstract int TerminalHeight
		{
			get;
		}

		public abstract ShellChannelState GetConnectionState();

		public abstract PollResult Poll(int microSeconds);

		public abstract int Send(byte[] buffer, int offset, int count);

		public abstract int Receive(byte[] buffer, int offset, int count);

		public abstract void SetTerminalSize(int width, int height);

		public abstract void Close();
	}
}

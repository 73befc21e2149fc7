/*
 * Internal enums for terminal state: combinable mode flags, text intensity and blink, screen
 * buffer, mouse reporting, byte encoding, buffering level and which buffer a capture reads, which
 * VirtualTerminal.Save sets to CaptureBuffer.Buffer.
 */
using System;

namespace cYRlxwZ
{

	/// <summary>
	/// Each value is a distinct power of two, so modes combine and test with bitwise operators.
	/// </summary>
	[Flags]
	internal enum TerminalModes
	{
		AutoWrap              = 1,
		DosWrap               = 2,
		VT52                  = 4,
		CursorKeyApplication  = 8,
		KeypadApplication     = 16,
		KeyboardLocked        = 32
	}


	internal enum ConsoleIntensity
	{
		Normal = 0,
		Bold   = 1,
		Faint  = 2
	}

	internal enum ConsoleBlink
	{
		None   = 0,
		Slow   = 1,
		Rapid  = 2
	}

	internal enum BufferMode
	{
		Normal       = 0,
		Alternate    = 1
	}


	internal enum MouseMode
	{
		Normal      = 1,
		Hilite      = 2,
		ButtonEvent = 4,
		AnyEvent    = 8
	}

	internal enum EncodingType
	{
		EightBit    = 0,
		UTF8        = 1
	}

	internal enum BufferingLevel
	{
		None     = 0,
		Low      = 1,
		Normal   = 2,
		Auto     = 3
	}

	internal enum CaptureBuffer
	{
		Buffer = 0,
		BackBuffer = 1
	}

	internal enum MouseAction
	{
		Pressed = 0,
		Released = 1,
		Motion  = 2
	}

	[Flags]
	internal enum MouseButtons
	{
		None        = 0,
		Left        = 1,
		Right       = 2,
		Middle      = 4,
		/// <summary>
		/// All is Left | Right | Middle, that is 1 + 2 + 4.
		/// </summary>
		All         = 7
	}

}

using System;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Function and special keys; each has the value of the <see cref="ConsoleKey" /> of the same name.
	/// </summary>
	public enum FunctionKey
	{
		/// <summary>
		/// The F1 key.
		/// </summary>
		F1 = ConsoleKey.F1,
		/// <summary>
		/// The F2 key.
		/// </summary>
		F2 = ConsoleKey.F2,
		/// <summary>
		/// The F3 key.
		/// </summary>
		F3 = ConsoleKey.F3,
		/// <summary>
		/// The F4 key.
		/// </summary>
		F4 = ConsoleKey.F4,
		/// <summary>
		/// The F5 key.
		/// </summary>
		F5 = ConsoleKey.F5,
		/// <summary>
		/// The F6 key.
		/// </summary>
		F6 = ConsoleKey.F6,
		/// <summary>
		/// The F7 key.
		/// </summary>
		F7 = ConsoleKey.F7,
		/// <summary>
		/// The F8 key.
		/// </summary>
		F8 = ConsoleKey.F8,
		/// <summary>
		/// The F9 key.
		/// </summary>
		F9 = ConsoleKey.F9,
		/// <summary>
		/// The F10 key.
		/// </summary>
		F10 = ConsoleKey.F10,
		/// <summary>
		/// The F11 key.
		/// </summary>
		F11 = ConsoleKey.F11,
		/// <summary>
		/// The F12 key.
		/// </summary>
		F12 = ConsoleKey.F12,
		/// <summary>
		/// The F13 key.
		/// </summary>
		F13 = ConsoleKey.F13,
		/// <summary>
		/// The F14 key.
		/// </summary>
		F14 = ConsoleKey.F14,
		/// <summary>
		/// The F15 key.
		/// </summary>
		F15 = ConsoleKey.F15,
		/// <summary>
		/// The F16 key.
		/// </summary>
		F16 = ConsoleKey.F16,
		/// <summary>
		/// The F17 key.
		/// </summary>
		F17 = ConsoleKey.F17,
		/// <summary>
		/// The F18 key.
		/// </summary>
		F18 = ConsoleKey.F18,
		/// <summary>
		/// The F19 key.
		/// </summary>
		F19 = ConsoleKey.F19,
		/// <summary>
		/// The F20 key.
		/// </summary>
		F20 = ConsoleKey.F20,
		/// <summary>
		/// The F21 key.
		/// </summary>
		F21 = ConsoleKey.F21,
		/// <summary>
		/// The F22 key.
		/// </summary>
		F22 = ConsoleKey.F22,
		/// <summary>
		/// The F23 key.
		/// </summary>
		F23 = ConsoleKey.F23,
		/// <summary>
		/// The F24 key.
		/// </summary>
		F24 = ConsoleKey.F24,
		/// <summary>
		/// The Insert key.
		/// </summary>
		Insert = ConsoleKey.Insert,
		/// <summary>
		/// The Delete key.
		/// </summary>
		Delete = ConsoleKey.Delete,
		/// <summary>
		/// The Home key.
		/// </summary>
		Home = ConsoleKey.Home,
		/// <summary>
		/// The End key.
		/// </summary>
		End = ConsoleKey.End,
		/// <summary>
		/// The PageUp key.
		/// </summary>
		PageUp = ConsoleKey.PageUp,
		/// <summary>
		/// The PageDown key.
		/// </summary>
		PageDown = ConsoleKey.PageDown,
		/// <summary>
		/// The UpArrow key.
		/// </summary>
		UpArrow = ConsoleKey.UpArrow,
		/// <summary>
		/// The DownArrow key.
		/// </summary>
		DownArrow = ConsoleKey.DownArrow,
		/// <summary>
		/// The LeftArrow key.
		/// </summary>
		LeftArrow = ConsoleKey.LeftArrow,
		/// <summary>
		/// The RightArrow key.
		/// </summary>
		RightArrow = ConsoleKey.RightArrow
	}
}

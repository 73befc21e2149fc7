namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the way function keys (F1 - F20) and special keys are sent to the remote server.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Since DEC VT100 terminal does not provide any escape sequences for function keys, at least not
	/// ANSI-compatible, encoding of function keys differs from terminal to terminal. There are six
	/// different ways how to treat function keys (F1 - F20), and ten ways to treat special keys, but
	/// Insert and Delete keys are known to be common among all terminals.
	/// </para>
	/// </remarks>
	public enum FunctionKeysMode
	{
		/// <summary>
		/// Common extended. Function keys are treated in a nonstandard way
		/// and unusual control characters are sent to the server.
		/// </summary>
		/// <remarks>
		/// F11 to F20 are sent when shifted F11 to shifted F20 are pressed. Control combinations
		/// with function keys are sent, e.g: Control-F1.
		/// </remarks>
		CommonExtended,
		/// <summary>
		/// Common. Function keys are treated in a very common way and the sent key
		/// sequence conforms ANSI standard.
		/// </summary>
		Common,
		/// <summary>
		/// Linux. Function keys are treated in a way that Linux clients
		/// expect. Shifted function keys are local to the terminal emulator.
		/// </summary>
		/// <remarks>
		/// Since control combinations with function keys are not supported by Linux clients,
		/// none of these combinations is sent.
		/// </remarks>
		Linux,
		/// <summary>
		/// Xterm R6. Function keys are treated in a way that xterm clients
		/// expect. Shifted function keys are local to the terminal emulator.
		/// </summary>
		/// <remarks>
		/// Since control combinations with function keys are not supported by xterm clients,
		/// none of these combinations is sent.
		/// </remarks>
		XtermR6,
		/// <summary>
		/// VT400. Function keys are sent like VT320 terminal do.
		/// </summary>
		/// <remarks>
		/// Since control combinations with function keys are not supported by the VT400 client,
		/// none of these combinations is sent.
		/// </remarks>
		VT400,
		/// <summary>
		/// VT100 Plus. Function keys emulate function keys on VT100 terminal with extensions.
		/// This mode corresponds to xterm clients
		/// expect when run with TERM=vt100.
		/// Shifted function keys are local to the terminal emulator.
		/// </summary>
		/// <remarks>
		/// Since control combinations with function keys are not supported,
		/// none of these combinations is sent.
		/// </remarks>
		VT100Plus,
		/// <summary>
		/// SCO. Function keys are treated in a way that SCO clients expect.
		/// Shifted function keys are local to the terminal emulator.
		/// </summary>
		/// <remarks>
		/// Since control combinations with function keys are not supported,
		/// none of these combinations is sent. Tab, Escape and Delete keys
		/// are also not supported.
		/// </remarks>
		Sco,
		/// <summary>
		/// Common alternative. Function keys are treated in a very common way and the sent key
		/// sequence conforms ANSI standard. However F15-F16 are set to Find-More, F17-F18
		/// set to Home-End and F19-F20 set to PageUp-PageDown.
		/// </summary>
		CommonAlternative,
		/// <summary>
		/// VT52. Function keys send sequences matching the VT52 terminal.
		/// </summary>
		/// <remarks>
		/// Control combinations with function keys are not sent.
		/// </remarks>
		VT52,
		/// <summary>
		/// Alternative Linux. Function keys send same sequences as Linux,
		/// but PageUp and PageDown are sent as shifted function keys (<see cref="FunctionKey.F17"/>
		/// to <see cref="FunctionKey.F20"/>) and Home and End as normal function keys
		/// (<see cref="FunctionKey.F15"/> and <see cref="FunctionKey.F16"/>).
		/// Used by OpenSSH server.
		/// </summary>
		/// <remarks>
		/// <para>Shift is sent as modifier (1) to function keys <see cref="FunctionKey.F1"/> to
		/// <see cref="FunctionKey.F10"/>, <see cref="FunctionKey.Insert"/> and
		/// <see cref="FunctionKey.Delete"/>.
		/// </para>
		/// <para>Control is sent as modifier (5) to function keys F17, F18,
		/// <see cref="FunctionKey.Insert"/> and <see cref="FunctionKey.Delete"/>.
		/// </para>
		/// </remarks>
		LinuxAlternative,
		/// <summary>
		/// Alternative SCO. Function keys send same sequences as SCO,
		/// but PageUp and PageDown are sent as shifted function keys (<see cref="FunctionKey.F17"/>
		/// to <see cref="FunctionKey.F20"/>) and Home and End as normal function keys
		/// (<see cref="FunctionKey.F15"/> and <see cref="FunctionKey.F16"/>).
		/// </summary>
		ScoAlternative,
		/// <summary>
		/// Wyse 60. Function keys send sequences matching the Wyse 60 terminal.
		/// </summary>
		/// <remarks>
		/// Control combinations with function keys are not sent.
		/// </remarks>
		Wyse60
	}
}

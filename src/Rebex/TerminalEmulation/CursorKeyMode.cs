namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the way the virtual terminal handles cursor keys.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The DEC VT100 type terminal uses two cursor key modes: cursor key mode and ANSI mode.
	/// In VT-52 mode cursor keys send key sequences which are not ANSI-compatible.
	/// </para>
	/// <para>
	/// There are two other terminals with different cursor key modes. Cisco terminal uses
	/// only cursor key application mode, thus it sends ANSI-compatible escape key sequences at
	/// any time. This mode is called Application.
	/// Wyse(R) terminal
	/// does not have two distinct cursor key modes, but it can recognize cursor keys itself, so there
	/// is none option how cursor keys are to be sent. This mode is called Normal. Cursor key mode is
	/// not part of the ANSI/ISO-6429 standard.
	/// </para>
	/// </remarks>
	public enum CursorKeyMode
	{
		/// <summary>
		/// Cursor key or ANSI mode. Cursor keys send ANSI-compatible
		/// key sequences.
		/// </summary>
		Normal,
		/// <summary>
		/// Cursor key or Application mode. Cursor keys send
		/// application (ANSI-compatible) key sequences.
		/// </summary>
		Application
	}
}

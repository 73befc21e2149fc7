using System;

namespace Rebex.TerminalEmulation
{

	/// <summary>
	/// Determines underlining.
	/// </summary>
	public enum ConsoleUnderline
	{
		/// <summary>
		/// No underline.
		/// </summary>
		None,
		/// <summary>
		/// Single underline.
		/// </summary>
		Single,
		/// <summary>
		/// Double underline.
		/// </summary>
		Double
	}
}

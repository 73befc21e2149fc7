namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Determines the way Home and End keys are sent.
	/// </summary>
	public enum HomeEndKeysMode
	{
		/// <summary>
		/// Common. Home and End keys send standard escape sequences.
		/// </summary>
		Standard,
		/// <summary>
		/// Rxvt. Home and End keys send sequences that Rxvt terminal sends.
		/// </summary>
		Rxvt
	}
}

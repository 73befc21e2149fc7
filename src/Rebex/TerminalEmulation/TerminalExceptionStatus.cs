namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Specifies the reason for the <see cref="TerminalException"></see>.
	/// </summary>
	public enum TerminalExceptionStatus
	{
    /// <summary>
    /// The exception cause cannot be classified.
    /// </summary>
		UnclassifiableError,
    /// <summary>
    /// An error occurred while requesting an operation.
    /// </summary>
		OperationFailure,
    /// <summary>
    /// An error occurred while receiving data from the remote endpoint.
    /// </summary>
		ReceivingError,
    /// <summary>
    /// An error occurred while processing the received data.
    /// </summary>
		ProcessingError,
    /// <summary>
    /// A timeout occurred while waiting for the remote response.
    /// </summary>
		Timeout,
    /// <summary>
    /// An internal error occurred.
    /// </summary>
		InternalError
	}
}

using System;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// The exception that is thrown when a terminal operation fails.
	/// </summary>
	public class TerminalException : Exception
	{
		private readonly TerminalExceptionStatus _status;

		/// <summary>
		/// Initializes a new instance of the <see cref="TerminalException" /> class.
		/// </summary>
		/// <param name="status">The reason of the exception.</param>
		/// <param name="message">The error message.</param>
		public TerminalException(TerminalExceptionStatus status, string message) : base(message)
		{
			_status = status;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TerminalException" /> class.
		/// </summary>
		/// <param name="status">The reason of the exception.</param>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public TerminalException(TerminalExceptionStatus status, string message, Exception innerException) : base(message, innerException)
		{
			_status = status;
		}

		/// <summary>
		/// Gets the reason of the exception.
		/// </summary>
		public TerminalExceptionStatus Status
		{
			get { return _status; }
		}
	}
}

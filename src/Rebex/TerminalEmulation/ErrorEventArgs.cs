using System;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Provides data for the <see cref="TerminalControl.ProcessingError" /> event.
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		private readonly Exception _error;
		private bool _handled;

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorEventArgs" /> class.
		/// </summary>
		/// <param name="error">The error that occurred.</param>
		public ErrorEventArgs(Exception error)
		{
			_error = error;
		}

		/// <summary>
		/// Gets the error that occurred.
		/// </summary>
		public Exception Error
		{
			get { return _error; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the error was handled and is not to be rethrown.
		/// </summary>
		public bool Handled
		{
			get { return _handled; }
			set { _handled = value; }
		}
	}
}

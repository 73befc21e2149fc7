using System;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Provides data for the RemoteResize event.
	/// </summary>
	public class RemoteResizeEventArgs : EventArgs
	{
		private readonly int _columns;
		private readonly int _rows;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteResizeEventArgs" /> class.
		/// </summary>
		/// <param name="columns">The number of columns requested.</param>
		/// <param name="rows">The number of rows requested.</param>
		public RemoteResizeEventArgs(int columns, int rows)
		{
			_columns = columns;
			_rows = rows;
		}

		/// <summary>
		/// Gets the number of columns requested by the remote side.
		/// </summary>
		public int Columns
		{
			get { return _columns; }
		}

		/// <summary>
		/// Gets the number of rows requested by the remote side.
		/// </summary>
		public int Rows
		{
			get { return _rows; }
		}
	}
}

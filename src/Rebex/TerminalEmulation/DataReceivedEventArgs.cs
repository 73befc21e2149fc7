using System;

namespace Rebex.TerminalEmulation
{
	/// <summary>
	/// Provides data for the DataReceived event.
	/// </summary>
	public class DataReceivedEventArgs : EventArgs
	{
		private readonly string _rawData;
		private readonly string _strippedData;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataReceivedEventArgs" /> class.
		/// </summary>
		/// <param name="rawData">The received data including escape sequences.</param>
		/// <param name="strippedData">The received printable text.</param>
		public DataReceivedEventArgs(string rawData, string strippedData)
		{
			_rawData = rawData;
			_strippedData = strippedData;
		}

		/// <summary>
		/// Gets the received data including escape sequences.
		/// </summary>
		public string RawData
		{
			get { return _rawData; }
		}

		/// <summary>
		/// Gets the received printable text with CR, LF and TAB characters.
		/// </summary>
		public string StrippedData
		{
			get { return _strippedData; }
		}
	}
}

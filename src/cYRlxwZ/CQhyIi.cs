/*
 * The decoder: reads received text and drives the console with it, for ANSI/VT100/xterm, VT52 and
 * Wyse60 terminals.
 */
using System;
using System.Text;
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	internal class CQhyIi : rNDuBZ
	{
		private readonly bvoOIb _processor;
		private readonly bEktWr _console;
		private TerminalOptions _options;

		public CQhyIi(bvoOIb processor, bEktWr console)
		{
			_processor = processor;
			_console = console;
		}

		public TerminalOptions cYRlxwZrNDuBZBztIWu
		{
			get { return _options; }
			set { _options = value; }
		}

		public AMPJZe cYRlxwZrNDuBZAMPJZe
		{
			get { throw new NotImplementedException(); }
		}

		public bool cYRlxwZrNDuBZBNEWX
		{
			get { throw new NotImplementedException(); }
		}

		public string cYRlxwZrNDuBZuVauQ
		{
			get { throw new NotImplementedException(); }
		}

		public void BQYVja(StringBuilder message)
		{
			throw new NotImplementedException();
		}
	}
}

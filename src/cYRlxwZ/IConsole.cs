using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	internal interface IConsole
	{
		int cYRlxwZbEktWrcrWEavZ { get; set; }

		int cYRlxwZbEktWrChsVEL { get; set; }

		Rebex.TerminalEmulation.ConsoleUnderline cYRlxwZbEktWrcxVSkt { get; set; }

		ConsoleIntensity cYRlxwZbEktWrBEvWUUZ { get; set; }

		ConsoleBlink cYRlxwZbEktWrbnGJBwZ { get; set; }

		bool cYRlxwZbEktWrcQKssf { get; set; }

		bool cYRlxwZbEktWrlCvNnZ { get; set; }

		int cYRlxwZbEktWrBpXbGj { get; }

		int cYRlxwZbEktWrbyGiNX { get; }

		int cYRlxwZbEktWrbLWsjDZ { get; }

		int cYRlxwZbEktWrAAnerBZ { get; }

		int cYRlxwZbEktWrCqJPZM { get; }

		int cYRlxwZbEktWrbPYaKY { get; }

		void lOKzt(int column, int row);

		void bfwNkVZ(int column, int row);

		void ByklbC(string text);

		void AydqFdZ(int left, int top, int right, int bottom);

		void luCsnZ(int left, int top, int right, int bottom, int targetLeft, int targetTop);

		void APypHG(bool enabled);

		void NgllG(BufferMode mode, bool clear);

		void bNVhrT(BufferingLevel level);

		void biAeXvZ();

		void bQTEOi(int first, int second);

		void cFHaqSZ(int count);

		void cfYITP(int columns, int rows);
	}
}

/*
 * Declares the console operations a terminal drives: cursor position, the attributes and colors of
 * the current drawing state, the scroll region, writing, erasing and moving cells, buffers,
 * batched updates, scroll-back and remote resizing; TerminalConsole implements it.
 */
using Rebex.TerminalEmulation;

namespace cYRlxwZ
{
	internal interface IConsole
	{
		int CursorColumn { get; set; }

		int CursorRow { get; set; }

		ConsoleUnderline Underline { get; set; }

		ConsoleIntensity Intensity { get; set; }

		ConsoleBlink Blink { get; set; }

		bool Inverse { get; set; }

		bool Italic { get; set; }

		int Columns { get; }

		int Rows { get; }

		int Foreground { get; }

		int Background { get; }

		int RegionTop { get; }

		int RegionBottom { get; }

		void MoveCursor(int column, int row);

		void SetRegion(int top, int bottom);

		void Write(string text);

		void Erase(int left, int top, int right, int bottom);

		void Move(int left, int top, int right, int bottom, int targetLeft, int targetTop);

		void ShowCursor(bool enabled);

		void SwitchBuffer(BufferMode mode, bool clear);

		/// <summary>
		/// In TerminalConsole these calls nest; the level of the outermost call applies, and
		/// painting waits for the matching EndUpdate.
		/// </summary>
		void BeginUpdate(BufferingLevel level);

		void EndUpdate();

		void SetColors(int foreground, int background);

		void SetScrollBack(int count);

		void RemoteResize(int columns, int rows);
	}
}

using System;

namespace Rebex.TerminalEmulation
{

	/// <summary>
	/// Determines the format of <see cref="VirtualTerminal.Save(String,TerminalCaptureFormat)" />
	/// operation.
	/// </summary>
	public enum TerminalCaptureFormat
	{
		/// <summary>
		/// Represents plain text format.
		/// </summary>
		Text,
		/// <summary>
		/// Represents Ansi text format.
		/// </summary>
		Ansi,
		/// <summary>
		/// Represents Html text format.
		/// </summary>
		Html,
		/// <summary>
		/// Represents Microsoft bitmap image format.
		/// </summary>
		Bmp = 20,
		/// <summary>
		/// Represents Joint Photographic Experts Group image format.
		/// </summary>
		Jpeg,
		/// <summary>
		/// Represents Portable Network Graphics image format.
		/// </summary>
		Png,
		/// <summary>
		/// Represents Graphics Interchange Format image format.
		/// </summary>
		Gif,
		/// <summary>
		/// Represents Tagged Image File Format image format.
		/// </summary>
		Tiff
	}
}

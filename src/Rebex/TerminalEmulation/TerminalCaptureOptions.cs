using System;
using System.Security.Permissions;

namespace Rebex.TerminalEmulation
{

  /// <summary>
  /// Specifies <see cref="VirtualTerminal.Save(String,TerminalCaptureFormat,TerminalCaptureOptions)" />
  /// options.
  /// </summary>
  [Flags]
  public enum TerminalCaptureOptions
  {
    /// <summary>
    /// None option specified.
    /// </summary>
    None = 0,
    /// <summary>
    /// If specified, terminal cursor will not be hidden.
    /// </summary>
    DoNotHideCursor = 1,
    /// <summary>
    /// If specified, terminal image will be saved as is, i.e. the original size of the
    /// terminal window will be preserved.
    /// </summary>
    SaveTerminalResolution = 2,
    /// <summary>
    /// Save terminal history above the terminal screen.
    /// Avalable only for text formats <see cref="TerminalCaptureFormat.Ansi" />,
    /// <see cref="TerminalCaptureFormat.Text" /> and <see cref="TerminalCaptureFormat.Html" />.
    /// </summary>
    SaveHistory = 4
  }
}

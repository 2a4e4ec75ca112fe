using System;
using Xilium.CefGlue;

namespace Elvilia.Presentation.Chromium
{
  /// <summary>
  /// Has the sender-and-EventArgs shape of standard .NET event handlers.
  /// </summary>
  internal delegate void Javascript(object sender, EventArgs args);
}

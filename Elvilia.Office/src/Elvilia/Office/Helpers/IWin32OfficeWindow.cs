/*
 * Describes an Office window by its native Win32 handle and reports whether that window is
 * currently visible.
 */
using System;

namespace Elvilia.Office.Helpers
{
    public interface IWin32OfficeWindow
    {
        IntPtr Handle { get; }
        bool IsVisible();
    }
}

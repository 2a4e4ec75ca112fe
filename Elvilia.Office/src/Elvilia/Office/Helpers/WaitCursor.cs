using System;
using System.Windows.Input;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// Shows the wait cursor over the application for the life of a using block and then puts
    /// back whatever override was there before.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}

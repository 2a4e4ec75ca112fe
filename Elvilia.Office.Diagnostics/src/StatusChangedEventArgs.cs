/*
 * Carries the status a test just posted to its StatusChanged subscribers.
 */
using System;

namespace Elvilia.Office.Diagnostics
{
    public class StatusChangedEventArgs : EventArgs
    {
        public TestStatus NewStatus { get; set; }
    }
}

/*
 * Contract for a runnable diagnostic that posts progress statuses and ends with a result.
 */
using System;

namespace Elvilia.Office.Diagnostics
{
    public interface ITest
    {        
        TestResult Result { get; }        
        TestStatus Status { get; }

        void Run();

        event EventHandler<StatusChangedEventArgs> StatusChanged;
    }
    
}

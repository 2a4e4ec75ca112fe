/*
 * Holds a test's latest status and result and raises StatusChanged each time a status is posted.
 * The UpdateStatus overloads all lead into one: a bare format string defaults to Info, is run
 * through string.Format, stored in Status and then broadcast.
 */
using System.Diagnostics.CodeAnalysis;

namespace Elvilia.Office.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public abstract class TestBase : ITest
    {
        /// <summary>
        /// Internal setters: only code in this assembly can assign a result.
        /// </summary>
        public virtual TestResult Result { get; internal set; }
        public virtual TestStatus Status { get; internal set; }

        public event System.EventHandler<StatusChangedEventArgs> StatusChanged;

        public abstract void Run();

        protected void UpdateStatus(string newStatusFormat, params object[] args)
        {
            UpdateStatus(TestResult.Info, newStatusFormat, args);
        }

        protected void UpdateStatus(TestResult level, string newStatusFormat, params object[] args)
        {
            UpdateStatus(new TestStatus{
                Message = string.Format(newStatusFormat, args),
                Level = level});
        }

        protected void UpdateStatus(TestStatus newStatus)
        {
            Status = newStatus;

            StatusChanged?.Invoke(this, new StatusChangedEventArgs { NewStatus = Status });
        }

        /// <summary>
        /// Matches EventHandler, so it can be subscribed to a child test's StatusChanged and relay
        /// that child's statuses as this test's own; exceptions in the relay are swallowed so they
        /// don't escape into the child's Run.
        /// </summary>
        protected void UpdateStatus(object sender, StatusChangedEventArgs args)
        {
            try
            {
                UpdateStatus(args.NewStatus);
            }
            catch
            {
                // ignored
            }
        }
    }
}

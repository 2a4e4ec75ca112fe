using System;
using System.Diagnostics;
using NLog;

namespace Elvilia.Instrumentation.Metrics
{
  /// <summary>
  /// Times pieces of work and samples values, reporting each as a metric. This one writes each
  /// metric to the "perf" log as it is taken.
  /// </summary>
  public class Measure
  {
    internal static readonly Logger PerfLogger = LogManager.GetLogger("perf");

    /// <summary>
    /// Runs the action and reports how long it took, in milliseconds, under the name (the
    /// method's name when none is given). An exception from the action still reports the time.
    /// </summary>
    public virtual void Time(Action action, string name = null)
    {
      var stopwatch = Stopwatch.StartNew();
      try
      {
        action();
      }
      finally
      {
        Report(new Metric(name ?? action.Method.Name, stopwatch.Elapsed.TotalMilliseconds));
      }
    }

    public virtual T Time<T>(Func<T> function, string name = null)
    {
      var result = default(T);
      Time(() => { result = function(); }, name ?? function.Method.Name);
      return result;
    }

    /// <summary>
    /// The action, timed each time it runs.
    /// </summary>
    public Action TimedAction(Action action, string name = null)
    {
      return () => Time(action, name);
    }

    public virtual void Sample(double value, string name)
    {
      Report(new Metric(name, value));
    }

    /// <summary>
    /// Ends a measure that reports in the background; this one writes as it goes.
    /// </summary>
    public virtual void Stop()
    {
    }

    protected virtual void Report(IMetric metric)
    {
      Write(metric);
    }

    internal static void Write(IMetric metric)
    {
      PerfLogger.Info("{0}|{1:0.###}", metric.Name, metric.Value);
    }
  }

  internal class Metric : IMetric
  {
    public Metric(string name, double value)
    {
      Name = name;
      Value = value;
    }

    public string Name { get; private set; }
    public double Value { get; private set; }
  }
}

using System.Collections.Concurrent;

namespace Elvilia.Instrumentation.Metrics
{
  /// <summary>
  /// Queues metrics instead of writing them, so timing a piece of work on the UI thread costs no
  /// I/O there; a MetricTracer writes them out.
  /// </summary>
  public class AsyncMeasure : Measure
  {
    private readonly BlockingCollection<IMetric> _metrics = new BlockingCollection<IMetric>();

    internal BlockingCollection<IMetric> Metrics
    {
      get { return _metrics; }
    }

    protected override void Report(IMetric metric)
    {
      if (!_metrics.IsAddingCompleted)
        _metrics.TryAdd(metric);
    }

    public override void Stop()
    {
      _metrics.CompleteAdding();
    }
  }
}

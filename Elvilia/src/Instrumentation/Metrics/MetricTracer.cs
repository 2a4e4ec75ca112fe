using System.Threading;

namespace Elvilia.Instrumentation.Metrics
{
  /// <summary>
  /// Writes the metrics an AsyncMeasure queued to the "perf" log on a background thread.
  /// </summary>
  public class MetricTracer : IMetricConsumer
  {
    private readonly Measure _measure;
    private Thread _thread;

    public MetricTracer(Measure measure)
    {
      _measure = measure;
    }

    /// <summary>
    /// Starts the writer once; it ends when the measure is stopped and its queue is drained. A
    /// measure that writes by itself needs no tracer.
    /// </summary>
    public void BeginConsume()
    {
      var asyncMeasure = _measure as AsyncMeasure;
      if (asyncMeasure == null || _thread != null) return;

      _thread = new Thread(() =>
      {
        foreach (var metric in asyncMeasure.Metrics.GetConsumingEnumerable())
          Measure.Write(metric);
      }) { IsBackground = true, Name = "MetricTracer" };
      _thread.Start();
    }
  }
}

/*
 * Declares an internal consumer begun through BeginConsume, and a metric with a name and a double
 * value.
 */
namespace Elvilia.Instrumentation.Metrics
{
  internal interface IMetricConsumer
  {
    void BeginConsume();
  }

  public interface IMetric
  {
    string Name { get; }
    double Value { get; }
  }
}

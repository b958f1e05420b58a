// Stand-in for the Renrivan platform: the samples that a data connector hands back.
using FendaVia.Renrivan.TimeSeries;

namespace FendaVia.Renrivan.Runtime.DataConnector;

public abstract class DataConnectorAcquiredDataSamples
{
    protected DataConnectorAcquiredDataSamples(TimeSeriesEntity? timeSeries)
    {
        TimeSeries = timeSeries;
    }

    public TimeSeriesEntity? TimeSeries { get; }
}

public class DataConnectorAcquiredDataSamples<T> : DataConnectorAcquiredDataSamples
{
    public DataConnectorAcquiredDataSamples(TimeSeriesEntity? timeSeries, IEnumerable<DataConnectorAcquiredDataSample<T>> samples)
        : base(timeSeries)
    {
        Samples = samples.ToArray();
    }

    public IReadOnlyList<DataConnectorAcquiredDataSample<T>> Samples { get; }
}

public record DataConnectorAcquiredDataSample<T>(DateTime Time, T Value, bool IsValid);

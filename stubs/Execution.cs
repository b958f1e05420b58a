// Stand-in for the Renrivan platform: the acquisition context that the platform hands to a data connector.
using FendaVia.Renrivan.TimeSeries;

namespace FendaVia.Renrivan.Execution;

public interface IAcquisitionContextBase
{
    /// <summary>
    /// The platform's service provider.
    /// </summary>
    IServiceProvider Application { get; }

    CancellationToken CancellationToken { get; }
}

public interface IDataConnectorAcquisitionContext : IAcquisitionContextBase
{
    IEnumerable<DataConnectorAcquisitionContextTimeSeries> Sources { get; }

    void ReportError(TimeSeriesEntity? timeSeries, Exception? exception);
}

/// <summary>
/// The platform's acquisition context: it keeps the errors that the connector reports.
/// </summary>
public class DataConnectorAcquisitionContext : IDataConnectorAcquisitionContext
{
    public DataConnectorAcquisitionContext(IServiceProvider application, IEnumerable<DataConnectorAcquisitionContextTimeSeries> sources,
        CancellationToken cancellationToken = default)
    {
        Application = application;
        Sources = sources.ToArray();
        CancellationToken = cancellationToken;
    }

    public IServiceProvider Application { get; }

    public CancellationToken CancellationToken { get; }

    public IEnumerable<DataConnectorAcquisitionContextTimeSeries> Sources { get; }

    public List<(TimeSeriesEntity? TimeSeries, Exception? Exception)> Errors { get; } = new();

    public void ReportError(TimeSeriesEntity? timeSeries, Exception? exception) => Errors.Add((timeSeries, exception));
}

/// <summary>
/// A source to acquire, with the time window asked for.
/// </summary>
public class DataConnectorAcquisitionContextTimeSeries
{
    public DataConnectorAcquisitionContextTimeSeries(DataConnectorSource source, DateTime startTime, DateTime endTime)
    {
        Source = source;
        StartTime = startTime;
        EndTime = endTime;
    }

    public DataConnectorSource Source { get; }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }
}

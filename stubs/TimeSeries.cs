// Stand-in for the Renrivan platform: its time series and the sources that feed them.
using System.Runtime.Serialization;

namespace FendaVia.Renrivan.TimeSeries;

/// <summary>
/// A time series of the platform, which stores the samples that its source acquires.
/// </summary>
[DataContract(Namespace = EntityBase.DataContractNamespace)]
public class TimeSeriesEntity : EntityBase
{
}

/// <summary>
/// A data connector source that feeds a time series of values of type <typeparamref name="T"/>.
/// </summary>
[DataContract(Namespace = EntityBase.DataContractNamespace)]
public abstract class TimeSeriesDataConnectorSource<T> : DataConnectorSource
{
    public TimeSeriesEntity? TimeSeries { get; set; }
}

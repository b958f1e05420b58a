// Stand-in for the Renrivan platform: its entities, data connectors and their sources.
using System.Runtime.Serialization;
using FendaVia.Renrivan.Configuration;
using FendaVia.Renrivan.Execution;
using FendaVia.Renrivan.Runtime.DataConnector;

namespace FendaVia.Renrivan;

[DataContract(Namespace = EntityBase.DataContractNamespace)]
public abstract class EntityBase
{
    internal const string DataContractNamespace = "http://schemas.vendor.example/platform/1.0.0";

    [DataMember]
    public Guid Id { get; set; } = Guid.NewGuid();

    [DataMember]
    public string? Name { get; set; }
}

/// <summary>
/// A reference from one persisted entity to another.
/// </summary>
[DataContract(Namespace = EntityBase.DataContractNamespace)]
public class EntityReference<T> where T : EntityBase
{
    [DataMember]
    public T? Instance { get; set; }
}

[DataContract(Namespace = EntityBase.DataContractNamespace)]
public class SchedulerConfiguration
{
}

/// <summary>
/// The time zone of a data connector.
/// </summary>
public class SystemTimeZone
{
    private readonly TimeZoneInfo timeZone;

    public SystemTimeZone(TimeZoneInfo timeZone)
    {
        this.timeZone = timeZone;
    }

    public DateTime ConvertTimeFromUtc(DateTime utcTime) => TimeZoneInfo.ConvertTimeFromUtc(utcTime, timeZone);
}

/// <summary>
/// A data connector: the platform calls <see cref="Acquire"/> on each acquisition.
/// </summary>
[DataContract(Namespace = EntityBase.DataContractNamespace)]
public abstract class DataConnector : EntityBase
{
    public SchedulerConfiguration? Scheduler { get; set; }

    public SystemTimeZone? SystemTimeZone { get; set; }

    /// <summary>
    /// Runs one acquisition of the context's sources and returns the samples acquired per time series.
    /// </summary>
    public IReadOnlyList<DataConnectorAcquiredDataSamples> Acquire(IDataConnectorAcquisitionContext context) => OnAcquire(context);

    protected abstract IReadOnlyList<DataConnectorAcquiredDataSamples> OnAcquire(IDataConnectorAcquisitionContext context);
}

/// <summary>
/// A source of data that a data connector acquires.
/// </summary>
[DataContract(Namespace = EntityBase.DataContractNamespace)]
public abstract class DataConnectorSource
{
    public DataConnector? DataConnector => DataConnectorCore;

    public virtual LocalizableString DisplayName => LocalizableString.FromString(DataConnector?.Name);

    protected abstract DataConnector? DataConnectorCore { get; }
}

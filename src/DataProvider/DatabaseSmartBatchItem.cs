namespace FendaVia.Renrivan.Connectors.Database.DataProvider;

/// <summary>
/// It results from a database smart engine execution. A DatabaseSmartBatch item
/// contains a date and all <see cref="DataConnectorAcquisitionContextTimeSeries"/>
/// read at that latter date.
/// </summary>
public class DatabaseSmartBatchItem
{
    public DatabaseSmartBatchItem(DateTime date, IEnumerable<DataConnectorAcquisitionContextTimeSeries> contextTimeSeries)
    {
        this.Date = date;
        this.ContextTimeSeries = contextTimeSeries ?? Enumerable.Empty<DataConnectorAcquisitionContextTimeSeries>();
    }

    public DateTime Date { get; }

    public IEnumerable<DataConnectorAcquisitionContextTimeSeries> ContextTimeSeries { get; }
}

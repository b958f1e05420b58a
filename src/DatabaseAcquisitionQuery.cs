/*
 * Carries everything a data provider needs for one acquisition run: the owning connector, the
 * connection provider, the sample reader, the chosen time series and cancellation. The attempt
 * limit, concurrency limit and time zone are left for the caller to set after construction, as
 * OnAcquire does in its object initializer.
 */
using System.Collections.Generic;
using System.Threading;
using FendaVia.Renrivan.Connectors.Database.Connection;

namespace FendaVia.Renrivan.Connectors.Database;

public class DatabaseAcquisitionQuery
{
	public DatabaseAcquisitionQuery(DatabaseDataConnector connector, IDatabaseConnectionProvider connectionProvider, IDatabaseDataSampleReader dataSampleReader, IEnumerable<DataConnectorAcquisitionContextTimeSeries> sources = null, CancellationToken cancellationToken = default)
	{
		DatabaseDataConnector = connector;
		ConnectionProvider = connectionProvider;
		DataSampleReader = dataSampleReader;
		// The sources are copied into a new list, so a null argument yields an empty collection
		// and adding to Sources never touches the caller's sequence.
		Sources = ((sources != null) ? new List<DataConnectorAcquisitionContextTimeSeries>(sources) : new List<DataConnectorAcquisitionContextTimeSeries>());
		CancellationToken = cancellationToken;
	}

	public ICollection<DataConnectorAcquisitionContextTimeSeries> Sources { get; }

	public DatabaseDataConnector DatabaseDataConnector { get; }

	public CancellationToken CancellationToken { get; }

	public int MaxConnectionAttempts { get; set; }

	public int MaxSimultaneousQueries { get; set; }

	public IDatabaseConnectionProvider ConnectionProvider { get; set; }

	public IDatabaseDataSampleReader DataSampleReader { get; }

	public SystemTimeZone TimeZone { get; set; }
}

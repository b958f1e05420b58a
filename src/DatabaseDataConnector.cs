/*
 * A configurable connector that reads time-series samples from a database and turns them into
 * acquired samples. OnAcquire builds a DatabaseAcquisitionQuery from the connector's settings, its
 * own sources, and a connection provider and sample reader made by factories resolved from the
 * application. It then hands the query to AcquisitionDataProvider, asynchronously or synchronously
 * according to AcquisitionMode. Both paths turn exceptions into an empty result. The raw results
 * are then flattened per source, with text values mapped through DatabaseTextValuesMapping, into
 * one sample set per time series.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FendaVia.Renrivan.Common.Diagnostics;
using FendaVia.Renrivan.Common.Validation;
using FendaVia.Renrivan.Configuration;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Connectors.Database.Results;
using FendaVia.Renrivan.Execution;
using FendaVia.Renrivan.Runtime;

namespace FendaVia.Renrivan.Connectors.Database;

[DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(DatabaseResources), "DatabaseDataConnector")]
public class DatabaseDataConnector : DataConnector
{
	/// <summary>
	/// Gives both acquisition paths one return shape; the failure paths carry an empty Results
	/// sequence together with the matching flag.
	/// </summary>
	private class GetDataAcquisitionResult
	{
		public IEnumerable<DatabaseAcquisitionResult> Results { get; }

		public bool IsCanceled { get; }

		public bool HasError { get; }

		public GetDataAcquisitionResult(IEnumerable<DatabaseAcquisitionResult> results, bool isCanceled = false, bool hasError = false)
		{
			Results = results;
			IsCanceled = isCanceled;
			HasError = hasError;
		}
	}

	private static readonly TraceSource traceSource = TraceSourceExtensions.Create<DatabaseDataConnector>();

	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "DatabaseAcquisitionMode")]
	[DataMember]
	[Required]
	public AcquisitionMode AcquisitionMode { get; set; }

	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "AcquisitionDataProvider")]
	[DataMember]
	[Required]
	public DatabaseDataProviderBase AcquisitionDataProvider { get; set; }

	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "DatabaseConnection")]
	[DataMember]
	[Required]
	public DatabaseConnectionBase DatabaseConnection { get; set; }

	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "MaxConnectionAttempts")]
	[DataMember]
	[Range(1, 10)]
	public int MaxConnectionAttempts { get; set; }

	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "MaxSimultaneousQueries")]
	[DataMember]
	[Range(1, 1000)]
	public int MaxSimultaneousQueries { get; set; }

	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "DatabaseTextValuesMapping")]
	[DataMember]
	public Collection<DatabaseTextValueMapping> DatabaseTextValuesMapping { get; set; }

	/// <summary>
	/// The defaults come from DatabaseConnectorConstants: asynchronous mode, 2 attempts and 200
	/// simultaneous queries. The mapping collection starts empty rather than null, so an unmatched
	/// text is traced as a missing mapping instead of silently returning null.
	/// </summary>
	public DatabaseDataConnector()
	{
		AcquisitionMode = DatabaseConnectorConstants.DefaultAcquisitionMode;
		MaxConnectionAttempts = DatabaseConnectorConstants.DefaultMaxConnectionAttempts;
		MaxSimultaneousQueries = DatabaseConnectorConstants.DefaultSimultaneousQueries;
		base.Scheduler = new SchedulerConfiguration();
		DatabaseTextValuesMapping = new Collection<DatabaseTextValueMapping>();
	}

	protected override IReadOnlyList<DataConnectorAcquiredDataSamples> OnAcquire(IDataConnectorAcquisitionContext context)
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		traceSource.TraceInformation($"[{base.Id}][{base.Name}] Starting Database data acquisition...");
		List<DataConnectorAcquiredDataSamples> acquiredSamples = new List<DataConnectorAcquiredDataSamples>();
		// Without a provider nothing is queried, and the empty list is returned before the closing
		// timing trace is written.
		if (AcquisitionDataProvider == null)
		{
			return acquiredSamples;
		}
		// The reader and the connection provider are both built for the configured
		// DatabaseConnection.
		IDatabaseConnectionProviderFactory connectionProviderFactory = context.Application.GetService<IDatabaseConnectionProviderFactory>();
		IDatabaseDataSampleReader dataSampleReader = context.Application.GetService<IDatabaseDataSampleReaderFactory>().Create(DatabaseConnection);
		IDatabaseConnectionProvider connectionProvider = connectionProviderFactory.CreateProvider(DatabaseConnection);
		// Only DatabaseDataConnectorSource entries are passed on; other sources in the context are
		// left out of the query.
		IEnumerable<DataConnectorAcquisitionContextTimeSeries> sources = context.Sources.Where(s => s.Source is DatabaseDataConnectorSource);
		// The query constructor copies the filtered sequence, so the Where runs once here. The
		// initializer copies the tunable limits and the connector's system time zone onto the
		// query.
		DatabaseAcquisitionQuery query = new DatabaseAcquisitionQuery(this, connectionProvider, dataSampleReader, sources, context.CancellationToken)
		{
			MaxConnectionAttempts = MaxConnectionAttempts,
			MaxSimultaneousQueries = MaxSimultaneousQueries,
			TimeZone = base.SystemTimeZone
		};
		GetDataAcquisitionResult result = null;
		// An unhandled mode logs an error and yields an empty, error-flagged result, so the method
		// returns an empty list instead of throwing.
		switch (AcquisitionMode)
		{
		case AcquisitionMode.ASync:
			// OnAcquire is synchronous, so this blocks on the provider's async call.
			result = AsyncHelper.RunSynchronously(() => GetDataFromAcquisitionDataProviderAsync(query));
			break;
		case AcquisitionMode.Sync:
			result = GetDataFromAcquisitionDataProvider(query);
			break;
		default:
			traceSource.TraceError("The acquisition mode " + Enum.GetName(typeof(AcquisitionMode), AcquisitionMode) + " for the Database data acquisition is not handled.");
			result = new GetDataAcquisitionResult(Enumerable.Empty<DatabaseAcquisitionResult>(), isCanceled: false, hasError: true);
			break;
		}
		// Conversion is skipped when nothing came back, which is the case after any caught
		// exception.
		if (result.Results.Any())
		{
			acquiredSamples = ConvertDatabaseResultsIntoDataAcquiredDataSamples(context, result.Results, this);
		}
		stopwatch.Stop();
		traceSource.TraceInformation($"[{base.Id}][{base.Name}] End of Database data acquisition in {stopwatch.Elapsed}");
		return acquiredSamples;
	}

	/// <summary>
	/// Flattens the results into their items and builds one sample set per item that produced at
	/// least one value.
	/// </summary>
	private static List<DataConnectorAcquiredDataSamples> ConvertDatabaseResultsIntoDataAcquiredDataSamples(IDataConnectorAcquisitionContext context, IEnumerable<DatabaseAcquisitionResult> acquisitionResults, DataConnector connector)
	{
		traceSource.TraceVerbose($"[{connector.Id}][{connector.Name}] Transforming results in data acquired data samples");
		List<DataConnectorAcquiredDataSamples> acquiredSamples = Enumerable.Empty<DataConnectorAcquiredDataSamples>().ToList();
		foreach (DatabaseAcquisitionResultItem resultItem in acquisitionResults.SelectMany(r => r.Results))
		{
			// An errored item is reported against its time series. A DatabasePartialReadException
			// still falls through, so that item's Data is converted anyway; any other error skips
			// the item.
			if (resultItem.HasErrors)
			{
				context.ReportError(resultItem.Source.TimeSeries, resultItem.ThrownExceptionDuringAcquisition);
				if (!(resultItem.ThrownExceptionDuringAcquisition is DatabasePartialReadException))
				{
					continue;
				}
			}
			List<DataConnectorAcquiredDataSample<double>> samples = new List<DataConnectorAcquiredDataSample<double>>();
			// Samples dated DateTimeHelper.UtcMaxValueInSeconds take this end time. If no context
			// source matches the item, DateTime.MaxValue is used instead.
			DateTime endTime = context.Sources.FirstOrDefault(s => s.Source == resultItem.Source)?.EndTime ?? DateTime.MaxValue;
			foreach (DatabaseDataSample sample in resultItem.Data)
			{
				// A sample with neither text nor number is logged with the source tag and dropped.
				if (sample.TextValue == null && !sample.NumericValue.HasValue)
				{
					traceSource.TraceWarning(DatabaseResources.DatabaseEmptyDataSample, resultItem.Source.Tag);
					continue;
				}
				// Text takes precedence when both text and number are set. An unmapped text gives
				// null, and that sample is skipped below without another trace.
				double? value = ((sample.TextValue != null) ? DatabaseDataConnectorHelper.GetMappedTextValue(sample, resultItem.Source, traceSource) : sample.GetNumericValue());
				if (value.HasValue)
				{
					// Other dates are rounded to whole seconds, and the kind is then forced to
					// Unspecified.
					DateTime sampleTime = ((sample.Date != DateTimeHelper.UtcMaxValueInSeconds) ? DateTimeHelper.RoundToSeconds(sample.Date) : endTime);
					samples.Add(new DataConnectorAcquiredDataSample<double>(DateTime.SpecifyKind(sampleTime, DateTimeKind.Unspecified), value.Value, sample.IsValid));
				}
			}
			// An item whose samples were all empty or unmapped adds nothing, so the list can hold
			// fewer entries than there are sources.
			if (samples.Count > 0)
			{
				DataConnectorAcquiredDataSamples<double> timeSeriesSamples = new DataConnectorAcquiredDataSamples<double>(resultItem.Source.TimeSeries, samples);
				acquiredSamples.Add(timeSeriesSamples);
			}
		}
		return acquiredSamples;
	}

	/// <summary>
	/// Cancellation is logged as a warning and any other exception as an error, and each returns an
	/// empty result with the matching flag. The cancellation catch must stay first, because
	/// OperationCanceledException derives from Exception.
	/// </summary>
	private async Task<GetDataAcquisitionResult> GetDataFromAcquisitionDataProviderAsync(DatabaseAcquisitionQuery query)
	{
		bool isCanceled = false;
		bool hasError = false;
		try
		{
			return new GetDataAcquisitionResult(await AcquisitionDataProvider.GetDataAsync(query));
		}
		catch (OperationCanceledException ex)
		{
			traceSource.TraceWarning($"[{base.Id}][{base.Name}] Cancellation requested while acquiring data on {nameof(DatabaseDataConnector)}. Detail : {ex.Message}");
			isCanceled = true;
		}
		catch (Exception ex)
		{
			traceSource.TraceException(ex, $"[{base.Id}][{base.Name}] Error while acquiring data on {nameof(DatabaseDataConnector)}. Detail : {ex.Message}");
			traceSource.TraceError($"[{base.Id}][{base.Name}] An exception where thrown while acquiring data. See the logs for more details.");
			hasError = true;
		}
		return new GetDataAcquisitionResult(Enumerable.Empty<DatabaseAcquisitionResult>(), isCanceled, hasError);
	}

	/// <summary>
	/// In this synchronous path, HasError is true when any item of any result has errors, and
	/// IsCanceled reflects the token as GetData returns. Any exception, cancellation included,
	/// becomes an empty result flagged as an error.
	/// </summary>
	private GetDataAcquisitionResult GetDataFromAcquisitionDataProvider(DatabaseAcquisitionQuery query)
	{
		try
		{
			IEnumerable<DatabaseAcquisitionResult> results = AcquisitionDataProvider.GetData(query);
			bool hasError = results.Any(queryResult => queryResult.Results.Any(result => result.HasErrors));
			return new GetDataAcquisitionResult(results, query.CancellationToken.IsCancellationRequested, hasError);
		}
		catch (Exception ex)
		{
			traceSource.TraceException(ex, $"[{base.Id}][{base.Name}] Error while acquiring data on {nameof(DatabaseDataConnector)}. Detail : {ex.Message}");
			return new GetDataAcquisitionResult(Enumerable.Empty<DatabaseAcquisitionResult>(), isCanceled: false, hasError: true);
		}
	}
}

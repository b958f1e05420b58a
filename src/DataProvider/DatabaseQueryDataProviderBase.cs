using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider;

/// <summary>
/// Represents base class for all query-based data providers
/// </summary>
/// <remarks>
/// SYNC vs ASYNC : Des Methodes Synchrone et Asynchrone complémentaires
///
///   GetData() [SYNC]       → DatabaseQuerySyncExecutor.ExecuteQueries()
///   GetDataAsync() [ASYNC] → DatabaseQueryExecutorBlock.ExecuteQueriesAsync()
///
/// PAS DE MELANGE :
///   -------------
/// GetData()       ✗ N'appelle JAMAIS ExecuteQueriesAsync()
/// GetDataAsync()  ✗ N'appelle JAMAIS ExecuteQueries()
/// </remarks>
[DataContract(Namespace = "http://schemas.vendor.example/aquadvanced/1.0.0")]
public abstract class DatabaseQueryDataProviderBase : DatabaseDataProviderBase
{
    /// <summary>
    /// The trace source.
    /// </summary>
    private static readonly TraceSource traceSource = TraceSourceExtensions.Create<DatabaseQueryDataProviderBase>();

    /// <summary>
    /// Gets a boolean indicating if data provider supports the use of bulk read queries: a single query is generated to request the data for multiple sources.
    /// </summary>
    public abstract bool UseBulkRead { get; }

    /// <summary>
    /// Gets a boolean indicating if tags should be sent as parameters in the generated query.
    /// </summary>
    public abstract bool SendTagsAsParameters { get; }

    /// <summary>
    /// Generates a query to read data for multiple sources between a start and an end dates.
    /// </summary>
    /// <param name="sources">The sources to be queried.</param>
    /// <param name="start">The start date.</param>
    /// <param name="end">The end date.</param>
    /// <param name="timeZone">The time zone.</param>
    public abstract string GenerateBulkReadQuery(IEnumerable<DatabaseDataConnectorSource> sources, DateTime? start, DateTime? end, SystemTimeZone timeZone);

    /// <summary>
    /// Generates a query to read data for single source between a start and an end dates.
    /// </summary>
    /// <param name="sources">The source.</param>
    /// <param name="start">The start date.</param>
    /// <param name="end">The end date.</param>
    /// <param name="timeZone">The time zone.</param>
    public abstract string GenerateSingleReadQuery(IEnumerable<DatabaseDataConnectorSource> sources, DateTime? start, DateTime? end, SystemTimeZone timeZone);

    /// <inheritdoc />
    public override async Task<IEnumerable<DatabaseAcquisitionResult>> GetDataAsync(DatabaseAcquisitionQuery query)
    {
        // Only the query and its two services are checked here. The sources are checked when the
        // executor enumerates the lazy contexts.
        ValidationHelper.IsNotNull(query, nameof(query));
        ValidationHelper.IsNotNull(query.ConnectionProvider, nameof(query.ConnectionProvider));
        ValidationHelper.IsNotNull(query.DataSampleReader, nameof(query.DataSampleReader));

        // on prépare les contextes d'exécution avant l'appel à la méthode commune de lancement des requêtes.
        IEnumerable<DatabaseDataProviderQueryContext> queryContexts = PrepareQueryExecutionContexts(query);

        // appel à la méthode asynchrone commune d'exécution des requêtes.
        return await DatabaseQueryExecutorBlock.ExecuteQueriesAsync(queryContexts, query.MaxSimultaneousQueries,
            query.MaxConnectionAttempts, query.ConnectionProvider, query.DataSampleReader, query.CancellationToken);
    }

    /// <summary>
    /// Perform the acquisition of data synchronously according to the specified query.
    /// </summary>
    /// <param name="query">The query.</param>
    public override IEnumerable<DatabaseAcquisitionResult> GetData(DatabaseAcquisitionQuery query)
    {
        // Same checks as GetDataAsync. The sync executor is not given the simultaneous-query or
        // connection-attempt limits from the query.
        ValidationHelper.IsNotNull(query, nameof(query));
        ValidationHelper.IsNotNull(query.ConnectionProvider, nameof(query.ConnectionProvider));
        ValidationHelper.IsNotNull(query.DataSampleReader, nameof(query.DataSampleReader));

        // on prépare les contextes d'exécution avant l'appel à la méthode commune de lancement des requêtes.
        IEnumerable<DatabaseDataProviderQueryContext> queryContexts = PrepareQueryExecutionContexts(query);

        // appel à la méthode synchrone commune d'exécution des requêtes.
        return DatabaseQuerySyncExecutor.ExecuteQueries(queryContexts, query.ConnectionProvider, query.DataSampleReader, query.CancellationToken);
    }

    /// <summary>
    /// Prepares a sequence of query execution contexts from the specified query, based on the configuration of which query format is supported (single query or bulk reading query).
    /// </summary>
    public IEnumerable<DatabaseDataProviderQueryContext> PrepareQueryExecutionContexts(DatabaseAcquisitionQuery query)
    {
        // Validation de la requete
        ValidationHelper.IsNotNull(query, nameof(query));
        // This is an iterator, so these checks and the processing time below run on first
        // enumeration, and again on every re-enumeration.
        ValidationHelper.IsNotNull(query.Sources, nameof(query.Sources));

        // Temps technique utilisé pour vérifier si un contexte est périmé au moment de l'execution.
        DateTime processingTime = DateTimeHelper.UtcNowInSeconds;

        // s'il n'y a pas de source à traiter, on considère qu'il n'y a pas eu d'erreur et on retourne 0 résultat.
        if (!query.Sources.Any())
        {
            // No sources gives an empty sequence, not an error.
            yield break;
        }

        // Si le provider supporte le bulk read, on cherche à faire le maximum requête regroupant toutes les sources possibles.
        else if (this.UseBulkRead)
        {
            // On regroupe les sources par "batches" en fonction de leurs périodes.
            // Cela permet de regrouper les sources ayant les mêmes demandes temporelles en un seul batch, pour faire un maximum de requetes regroupant tous les tags.
            // Il en résultera un soit plusieurs paquets, soit tous les tags 
            IEnumerable<DatabaseSmartBatchItem> sourcesBatches = DatabaseDataProviderHelper.CreateSmartBatches(query.Sources, processingTime, traceSource);

            // pour chaque batch regroupant des sources ayant les mêmes périodes temporelles...
            foreach (IEnumerable<DataConnectorAcquisitionContextTimeSeries> contextsBatch in sourcesBatches.SelectMany(b => b.GetContextBatchsWithMaxSize(this.MaxBatchSize)))
            {
                // si le batch contient des contextes
                if (contextsBatch.Any())
                {
                    // on construit la requête de lecture spécifique à ce batch, regroupant des sources de même période temporelle.

                    // determine the global start and end dates that can be queried in the batch.
                    DateTime earliestStart = contextsBatch.Select(ctx => ctx.StartTime).Min();
                    // One query covers the whole batch, from its earliest start to its latest end.
                    // A source with a narrower range may therefore receive rows outside its own
                    // range.
                    DateTime latestEnd = contextsBatch.Select(ctx => ctx.EndTime).Max();

                    // OfType drops sources that are not database sources, so they are left out of
                    // the bulk query.
                    IEnumerable<DatabaseDataConnectorSource> selectedSources = contextsBatch.Select(ctx => ctx.Source).OfType<DatabaseDataConnectorSource>().Where(src => src != null);
                    // earliestStart and latestEnd are locals of this pass, so each context's
                    // lambda keeps its own range.
                    yield return new DatabaseDataProviderQueryContext(
                        selectedSources,
                        src => this.GenerateBulkReadQuery(src, earliestStart, latestEnd, query.TimeZone),
                        isBulkRead: true, sendTagParameters: SendTagsAsParameters)
                    {
                        TimeZone = query.TimeZone
                    };
                }
            }
        }

        // Si le provider ne support pas le bulk read, on crée une requête pour chaque source indépendament.
        else
        {
            // One context per source. The foreach variable is fresh on each pass, so each lambda
            // keeps its own source's start and end.
            foreach (DataConnectorAcquisitionContextTimeSeries source in query.Sources)
            {
                yield return new DatabaseDataProviderQueryContext([source.Source as DatabaseDataConnectorSource],
                    src => this.GenerateSingleReadQuery(src, source.StartTime, source.EndTime, query.TimeZone),
                    isBulkRead: false, sendTagParameters: SendTagsAsParameters)
                {
                    TimeZone = query.TimeZone
                };
            }
        }
    }
}

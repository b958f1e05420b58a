/*
 * Runs a batch of query contexts one after another over a single synchronously opened connection
 * and collects one acquisition result per context, in context order. ExecuteQueries opens the
 * connection, walks the contexts and disposes the connection at the end. The static ExecuteQueries
 * does construction, execution and result retrieval in one call. A blank generated query, an
 * exception thrown while reading, or a requested cancellation becomes an error result for that
 * context's sources, and the loop moves on to the next context.
 */
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider;

public class DatabaseQuerySyncExecutor
{
    private static readonly TraceSource traceSource = TraceSourceExtensions.Create<DatabaseQuerySyncExecutor>();
    private readonly IDatabaseConnectionProvider connectionProvider;
    private readonly IDatabaseDataSampleReader dataSampleReader;
    /// <summary>
    /// The token is captured once and used in two ways: it is checked before each context, and it
    /// is passed into each read so that a long read can also stop.
    /// </summary>
    private readonly CancellationToken cancellationToken;

    private readonly DatabaseDataProviderQueryContext[] queryContexts;
    /// <summary>
    /// Nothing clears this list, so calling ExecuteQueries twice on the same instance appends a
    /// second set of results.
    /// </summary>
    private readonly List<DatabaseAcquisitionResult> results = new List<DatabaseAcquisitionResult>();

    public Guid Id { get; } = Guid.NewGuid();

    public DatabaseQuerySyncExecutor(IEnumerable<DatabaseDataProviderQueryContext> contexts, IDatabaseConnectionProvider connectionProvider,
        IDatabaseDataSampleReader dataSampleReader,
        CancellationToken cancellationToken = default)
    {
        this.connectionProvider = connectionProvider;
        this.dataSampleReader = dataSampleReader;
        this.cancellationToken = cancellationToken;
        this.queryContexts = contexts.ToArray();
    }

    /// <summary>
    /// Returns a copy as an array, so callers cannot change the executor's list.
    /// </summary>
    public IEnumerable<DatabaseAcquisitionResult> Results => results.ToArray();

    public static IEnumerable<DatabaseAcquisitionResult> ExecuteQueries(IEnumerable<DatabaseDataProviderQueryContext> contexts,
        IDatabaseConnectionProvider connectionProvider, IDatabaseDataSampleReader dataSampleReader,
        CancellationToken cancellationToken = default)
    {
        DatabaseQuerySyncExecutor executor = new(contexts, connectionProvider, dataSampleReader, cancellationToken);
        executor.ExecuteQueries();
        return executor.Results;
    }

    /// <summary>
    /// After cancellation, every remaining context still gets its own OperationCanceledException
    /// error result. With five contexts and cancellation after the second, the outcome is two query
    /// results and three cancellation errors.
    /// </summary>
    public void ExecuteQueries()
    {
        using DbConnection connection = connectionProvider.CreateConnection();
        // One open connection is shared by all contexts, which satisfies the reader's requirement
        // that the connection be opened.
        connection.Open();
        foreach (DatabaseDataProviderQueryContext item in queryContexts)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                results.Add(DatabaseAcquisitionResult.CreateErrorResult(new OperationCanceledException(
                    $"[{nameof(DatabaseQuerySyncExecutor)}][{nameof(ExecuteQueries)}] A cancellation is requested", cancellationToken),
                    item.Sources));
            }
            else
            {
                results.Add(ExecuteQuery(connection, item));
            }
        }
    }

    private DatabaseAcquisitionResult ExecuteQuery(DbConnection connection, DatabaseDataProviderQueryContext context)
    {
        string sql = context.GenerateSqlQuery();
        // A blank query is never sent to the database; the context's sources get an error result
        // built for a failed SQL generation.
        if (string.IsNullOrWhiteSpace(sql))
        {
            traceSource.TraceError(
                $"[{nameof(DatabaseQuerySyncExecutor)}][{nameof(ExecuteQuery)}][Context: {context.Id}]  Query execution aborted for context {context} because no sql query could be generated!");
            return DatabaseAcquisitionResult.CreateErrorResult(DatabaseDataConnectorException.CreateErrorWhenGeneratingSqlQuery(context), context.Sources);
        }

        // When the context does not send tags, the sequence is empty and the reader adds no
        // parameters to the command.
        IEnumerable<string> tagParameters = context.SendTagParameters ? DatabaseDataProviderHelper.GetTags(context) : Enumerable.Empty<string>();

        try
        {
            traceSource.TraceVerbose(
                $"[{nameof(DatabaseQuerySyncExecutor)}][{nameof(ExecuteQuery)}][Context: {context.Id}] Starting query context execution for {context} having {context.TagCount} tags");
            // The elapsed time is used only for the verbose success log.
            Stopwatch sw = Stopwatch.StartNew();
            DatabaseTaggedDataSamples samples = dataSampleReader.Select(connection, sql, tagParameters, cancellationToken);
            sw.Stop();

            traceSource.TraceVerbose(
                $"[{nameof(DatabaseQuerySyncExecutor)}][{nameof(ExecuteQuery)}][Context: {context.Id}]  Query successfully executed for context {context} in {sw.Elapsed}");
            return new DatabaseAcquisitionResult(DatabaseDataProviderHelper.TransformIntoResultItems(samples, context));
        }
        catch (Exception e)
        {
            {
                // Each tag value is wrapped in brackets for the log, so tags A and B appear as
                // "[A][B]".
                StringBuilder tagParametersValuesConcatenated = new();
                tagParameters.ForEach(tagParam =>
                {
                    tagParametersValuesConcatenated.Append('[').Append(tagParam).Append(']');
                });
                traceSource.TraceException(e,
                    $"[{nameof(DatabaseQuerySyncExecutor)}][{nameof(ExecuteQuery)}][Context: {context.Id}] threw an exception for the query {sql} and the parameters {tagParametersValuesConcatenated}.");
            }
            // The exception is handed back as data for the context's sources instead of being
            // rethrown, so the loop keeps going.
            return DatabaseAcquisitionResult.CreateErrorResult(e, context.Sources);
        }
    }
}

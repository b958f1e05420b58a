using System.Collections.Concurrent;
using System.Data.Common;
using System.Diagnostics;
using System.Threading.Tasks.Dataflow;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.Results;
using Polly;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider;

/// <summary>
/// Helper class dedicated to implement the execution of data provider contexts.
/// </summary>
public class DatabaseQueryExecutorBlock
{
    /// <summary>
    /// The trace source.
    /// </summary>
    private static readonly TraceSource traceSource = TraceSourceExtensions.Create<DatabaseQueryExecutorBlock>();
    private readonly IDatabaseConnectionProvider connectionProvider;
    private readonly IDatabaseDataSampleReader dataSampleReader;
    private readonly CancellationToken cancellationToken;
    private readonly int maxSimultaneousQueries;
    private readonly int maxConnectionAttempts;
    private readonly ActionBlock<DatabaseDataProviderQueryContext> executeQueryActionBlock;
    /// <summary>
    /// Concurrent bags are needed because up to maxSimultaneousQueries handlers add to them at the
    /// same time.
    /// </summary>
    private readonly ConcurrentBag<DatabaseAcquisitionResult> globalResults;
    private readonly ConcurrentBag<QueryExecutionError> errors;

    /// <summary>
    /// Gets id of the executor.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseQueryExecutorBlock"/> class.
    /// </summary>
    /// <param name="connectionProvider">The connection provider.</param>
    /// <param name="dataSampleReader">The data sample reader.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="simultaneousQueries">The simultaneous number of queries allowed to execute at the same time.</param>
    /// <param name="maxConnectionAttempts">The maximum number of times a query must be tried in case of failure.</param>
    public DatabaseQueryExecutorBlock(IDatabaseConnectionProvider connectionProvider, IDatabaseDataSampleReader dataSampleReader, CancellationToken cancellationToken = default, int? simultaneousQueries = null, int? maxConnectionAttempts = null)
    {
        this.connectionProvider = connectionProvider;
        this.dataSampleReader = dataSampleReader;
        this.cancellationToken = cancellationToken;
        // A null, zero or negative value falls back to the default, because a lifted comparison
        // with null is false. For example, null, 0 and -3 all give the default, and 4 gives 4.
        this.maxSimultaneousQueries = simultaneousQueries > 0 ? simultaneousQueries.Value : DatabaseConnectorConstants.DefaultSimultaneousQueries;
        this.maxConnectionAttempts = maxConnectionAttempts > 0 ? maxConnectionAttempts.Value : DatabaseConnectorConstants.DefaultMaxConnectionAttempts;
        this.globalResults = new ConcurrentBag<DatabaseAcquisitionResult>();
        this.errors = new ConcurrentBag<QueryExecutionError>();
        // The block is created last because InitActionBlock reads the parallelism, attempt count
        // and token set above. A parallelism of 0 would be rejected by the dataflow options.
        this.executeQueryActionBlock = this.InitActionBlock();
    }

    /// <summary>
    /// Task that completes once processing is finished.
    /// </summary>
    public Task ProcessingFinished => this.executeQueryActionBlock.Completion;

    /// <summary>
    /// Gets an enumerable of results in progress.
    /// </summary>
    public IEnumerable<DatabaseAcquisitionResult> Results => this.globalResults.ToArray();

    /// <summary>
    /// Gets an enumerable of errors that occured during processing.
    /// </summary>
    public IEnumerable<QueryExecutionError> Errors => this.errors.ToArray();

    /// <summary>
    /// Gets a flag that indicates if errors have been detected during query execution.
    /// </summary>
    public bool HasErrors => this.errors.Any();

    /// <summary>
    /// Execute asynchronously the specified contexts. 
    /// </summary>
    /// <param name="contexts">The contexts.</param>
    /// <param name="maxSimultaneousQueries">The max simultaneous queries.</param>
    /// <param name="maxConnectionAttempts">The max connection attempts.</param>
    /// <param name="connectionProvider">The connection provider.</param>
    /// <param name="dataSampleReader">The data sample reader.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public static async Task<IEnumerable<DatabaseAcquisitionResult>> ExecuteQueriesAsync(
        IEnumerable<DatabaseDataProviderQueryContext> contexts,
        int maxSimultaneousQueries,
        int maxConnectionAttempts,
        IDatabaseConnectionProvider connectionProvider,
        IDatabaseDataSampleReader dataSampleReader,
        CancellationToken cancellationToken = default)
    {
        // on crée l'objet qui va gérer l'exécution asynchrone de chaque contexte.
        DatabaseQueryExecutorBlock executor = new(connectionProvider, dataSampleReader, cancellationToken, maxSimultaneousQueries, maxConnectionAttempts);

        // enqueue la context pour exécution.
        foreach (DatabaseDataProviderQueryContext context in contexts)
        {
            // Each context is guarded on its own. A refused or failing enqueue is recorded in
            // errors, and the remaining contexts are still submitted.
            try
            {
                traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueriesAsync][{executor.Id}][{context.Id}] Enqueing {context} in the query executor queue...");

                // on soumet la requête pour exécution. Le traitement va démarrer inconditionnellement à la réception du contexte.
                if (!executor.EnqueueQueryExecution(context))
                {
                    traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueriesAsync][{executor.Id}][{context.Id}] Context refused...");

                    // Post returns false when the block declines the item. Throwing sends that
                    // case to the catch below, so it is recorded like any other enqueuing failure.
                    throw new InvalidOperationException($"[DatabaseQueryExecutorBlock][ExecuteQueriesAsync][{executor.Id}][{context.Id}] The action block did not accept the query.");
                }
            }
            catch (Exception unhandledException)
            {
                traceSource.TraceException(unhandledException, $"[Database Data Connector][{executor.Id}][{context.Id}] The context query execution could not be queued. Detail: {unhandledException.Message}");

                // on crée un log d'erreur pour nous permettre de contrôler s'il s'est produit une erreur lors de l'exécution des requêtes.
                executor.errors.Add(new QueryExecutionError(context, DatabaseDataConnectorException.CreateContextExecutionEnqueuingDenied(context, unhandledException)));
            }
        }

        // on empêche l'ajout de nouvelles requêtes dans le bloc.
        traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueriesAsync][{executor.Id}] Closing executor queue...");
        // Completing must come after every context is posted. Without it, Completion never
        // finishes and the await below never returns. Any Post after this point is declined.
        executor.CloseQueue();

        // on attend la fin du traitement de toutes les requêtes.
        // le traitement est assuré à la fois par le paramètre de parallélisme
        // * le bloc ne lance pas plus de requêtes simulaneement que la valeur MaxDegreeOfParallelism
        // et par Polly
        // * il est capable de relancer les requêtes qui ont échoué dues à des problèmes de réseaux etc. de façon temporaires.
        traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueriesAsync][{executor.Id}] Awaiting end of query executor processing...");
        // If the token is canceled, this await throws OperationCanceledException, and the results
        // gathered so far are not returned.
        await executor.ProcessingFinished;
        traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueriesAsync][{executor.Id}] Query executor processing finished");

        // on teste si des erreurs se sont produit lors de l'exécution des requêtes.
        if (executor.HasErrors)
        {
            traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueriesAsync][{executor.Id}] Errors have been detected in the query executor");

            // on enregistre dans results une entité qui va contenir le résultat d'erreur si des requêtes ont échoué.
            // la première étape consiste donc à trouver les sources dont on a déjà des résultats avec les requêtes qui ont réussi.
            HashSet<DatabaseDataConnectorSource> sourcesAlreadyHavingAResult = new(executor.Results.SelectMany(r => r.Results).Select(ri => ri.Source));

            // à partir des erreurs, on crée des résultat partiel pour les sources qui n'ont pas encore de résultat (que s'ils n'en ont pas déjà car on les exclut de la liste à l'étape imédiatement suivante du pipeline).
            IEnumerable<DatabaseAcquisitionResultItem> errorResultItems = executor.errors.Select(err => new { err.UnhandledException, SourcesWithoutResults = err.Context.Sources.Except(sourcesAlreadyHavingAResult) }).SelectMany(err => err.SourcesWithoutResults.Select(src => new DatabaseAcquisitionResultItem(src, null, err.UnhandledException))).ToArray();

            // For example, failed contexts A (S1, S2) and B (S3), with S1 already covered, give
            // items for S2 and S3 only. Except runs per error, so a source shared by two failed
            // contexts without a result gets two items. When nothing is left, no extra result is
            // added.
            if (errorResultItems.Any())
            {
                // All recovered error items go into a single extra result. The ToArray above makes
                // the query run once, before the bag is changed.
                executor.globalResults.Add(new DatabaseAcquisitionResult(errorResultItems));
            }
        }

        // finalement on retourne les résultats.
        return executor.Results;
    }

    /// <summary>
    /// Initializes the action block.
    /// </summary>
    private ActionBlock<DatabaseDataProviderQueryContext> InitActionBlock()
    {
        traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][InitActionBlock][{this.Id}] Creation of the ActionBlock");
        return new ActionBlock<DatabaseDataProviderQueryContext>(
            async (ctx) =>
            {
                // The returned result is discarded, because the called method itself adds to the
                // result and error bags passed in.
                await ExecuteQueryWithRetryPolicyAsync(ctx, this.connectionProvider, this.dataSampleReader, globalResults, errors, this.cancellationToken, this.maxConnectionAttempts, this.Id);
            },
            new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = this.maxSimultaneousQueries,
                CancellationToken = this.cancellationToken,
            });
    }

    /// <summary>
    /// Executes a query with retry policy asynchronously.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="connectionProvider">The connection provider</param>
    /// <param name="dataSampleReader">The data sample reader.</param>
    /// <param name="globalResults">The global results bag.</param>
    /// <param name="globalErrors">The global errors bag.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="maxAttempt">The max attempt.</param>
    /// <param name="executorId">The id of the executor.</param>
    public static async Task<DatabaseAcquisitionResult> ExecuteQueryWithRetryPolicyAsync(
        DatabaseDataProviderQueryContext context,
        IDatabaseConnectionProvider connectionProvider,
        IDatabaseDataSampleReader dataSampleReader,
        ConcurrentBag<DatabaseAcquisitionResult> globalResults,
        ConcurrentBag<QueryExecutionError> globalErrors,
        CancellationToken cancellationToken,
        int maxAttempt,
        Guid executorId)
    {
        // Starts at 1 for the first try and is raised by the retry callback, so the final failure
        // log shows how many attempts ran.
        int totalAttempt = 1;
        DatabaseAcquisitionResult results = null;
        Exception unhandledException = null;
        bool failed = false;
        try
        {
            // Only DbException and InvalidOperationException are retried; any other exception
            // fails on the first attempt. maxAttempt - 1 retries means one try plus retries: with
            // 3, the waits are 100 ms then 200 ms. With 1, nothing is retried.
            results = await Policy<DatabaseAcquisitionResult>
                .Handle<DbException>()
                .Or<InvalidOperationException>()
                .Or<DbException>()
                .WaitAndRetryAsync(maxAttempt - 1, numAttempt =>
                {
                    // numAttempt is the 1-based retry number, so the attempt about to run is
                    // numAttempt + 1.
                    totalAttempt = numAttempt + 1;
                    traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Execute query for context {context} - Attempt number {totalAttempt} / {maxAttempt}");
                    return TimeSpan.FromMilliseconds(numAttempt * 100);
                })
                .ExecuteAsync(async (ct) =>
                {
                    // Each failed attempt is logged here, not only the last. The rethrow lets the
                    // policy decide whether to retry.
                    try
                    {
                        // On success this call adds its own result to globalResults. SQL
                        // generation and null-reader failures return error results instead of
                        // throwing, so they are never retried.
                        return await ExecuteQueryAsync(context, connectionProvider, dataSampleReader, globalResults, ct);
                    }
                    catch (Exception exAsync)
                    {
                        traceSource.TraceException(exAsync, $"[DatabaseQueryExecutorBlock][ExecuteQueryWithRetryPolicyAsync][Context: {context.Id}] Error during execution inside Polly policy. Message : {exAsync.Message}");
                        throw;
                    }
                }, cancellationToken);
        }
        catch (OperationCanceledException cancelEx)
        {
            // OperationCanceledException is not handled by the policy, so it arrives here
            // directly. unhandledException stays null on this path.
            traceSource.TraceWarning($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Operation canceled while processing {context}. Detail: {cancelEx.Message}");
            failed = true;
        }
        catch (Exception ex)
        {
            // The SQL is regenerated for the log through a guarded call, so a generator that
            // throws cannot replace the exception being handled.
            string safeSql = RetrieveGeneratedSqlSafely(context);
            traceSource.TraceException(ex, $"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Final failure on executing query for context {context} on {totalAttempt} attempt.\r\nDetail: {ex.Message}.\r\nSQL : {safeSql}");
            unhandledException = ex;
            failed = true;
        }

        // A final failure records both an error result covering all the context's sources and an
        // entry in the errors bag, which sets HasErrors for the executor.
        if (failed)
        {
            DatabaseAcquisitionResult failureResults = DatabaseAcquisitionResult.CreateErrorResult(unhandledException, context.Sources);
            globalResults.Add(failureResults);
            globalErrors.Add(new QueryExecutionError(context, unhandledException));
            results = failureResults;
        }

        return results;
    }

    /// <summary>
    /// Implements the execution of a query described by a context.
    /// </summary>
    /// <param name="context">The execution context.</param>
    /// <param name="connectionProvider">The connection provider</param>
    /// <param name="dataSampleReader">The data sample reader.</param>
    /// <param name="globalResults">The container of results where this query will store its results.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public static async Task<DatabaseAcquisitionResult> ExecuteQueryAsync(
        DatabaseDataProviderQueryContext context,
        IDatabaseConnectionProvider connectionProvider,
        IDatabaseDataSampleReader dataSampleReader,
        ConcurrentBag<DatabaseAcquisitionResult> globalResults,
        CancellationToken cancellationToken)
    {
        // if no sql query could be generated, we abort the context execution
        string sql = context.GenerateSqlQuery();
        // Empty or whitespace SQL ends the context without opening a connection or throwing, and
        // nothing is added to the errors bag.
        if (string.IsNullOrWhiteSpace(sql))
        {
            traceSource.TraceError($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}]  Query execution aborted for context {context} because no sql query could be generated!");
            DatabaseAcquisitionResult sqlErrorResult = DatabaseAcquisitionResult.CreateErrorResult(DatabaseDataConnectorException.CreateErrorWhenGeneratingSqlQuery(context), context.Sources);
            // globalResults may be null when this method is called directly; the result is then
            // only returned.
            globalResults?.Add(sqlErrorResult);
            return sqlErrorResult;
        }

        traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Starting query context execution for {context} having {context.TagCount} tags");
        Stopwatch watch = Stopwatch.StartNew();

        DatabaseTaggedDataSamples samples;
        try
        {
            traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Creating new instance of DatabaseConnection");

            // Each attempt gets its own connection. The using disposes it even when OpenAsync or
            // SelectAsync throws.
            using (DbConnection connection = connectionProvider.CreateConnection())
            {
                traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Opening connection...");

                await connection.OpenAsync(cancellationToken);

                // cette méthode va extraire si besoin les tags de la requête
                IEnumerable<string> tags = context.SendTagParameters ? DatabaseDataProviderHelper.GetTags(context) : Enumerable.Empty<string>();

                traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Getting the data...");

                // on utilise le DataSampleReader fourni par l'utilisateur pour exécuter la requête en lui passant en paramètre la connection, la requête et les tags à y insérer.
                samples = await dataSampleReader.SelectAsync(connection, sql, tags, cancellationToken);
            }
        }
        catch (Exception exAsync)
        {
            traceSource.TraceException(exAsync, $"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}] Error during execution of {context}. Message : {exAsync.Message}");

            // The original exception is rethrown unchanged so the retry policy can match its type.
            throw;
        }

        // The stopwatch is read only on success and covers opening the connection plus reading the
        // data.
        watch.Stop();
        traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}]  Query successfully executed for context {context} in {watch.Elapsed}");

        // A null from the reader becomes an error result rather than an exception, so it is not
        // retried.
        if (samples == null)
        {
            traceSource.TraceError($"[DatabaseQueryExecutorBlock][ExecuteQueryAsync][Context: {context.Id}]  Query execution returned a unexpected null result! The result should be a non null enumerable.");
            DatabaseAcquisitionResult readerErrorResult = DatabaseAcquisitionResult.CreateErrorResult(DatabaseDataConnectorException.CreateBadResponseFromDataSampleReader(sql), context.Sources);
            globalResults?.Add(readerErrorResult);
            return readerErrorResult;
        }


        DatabaseAcquisitionResult results = new(DatabaseDataProviderHelper.TransformIntoResultItems(samples, context));
        globalResults?.Add(results);
        return results;
    }

    /// <summary>
    /// submit a query execution for the passed context. 
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>
    ///   <c>true</c> if the context was accepted by the action block, <c>false</c> otherwise.
    /// </returns>
    /// <exception cref="System.InvalidOperationException">The context cannot be enqueued because the queue is not accepting queries anymore.</exception>
    public bool EnqueueQueryExecution(DatabaseDataProviderQueryContext context)
    {
        // A finished block would make Post return false. This check throws instead, and
        // ExecuteQueriesAsync records the throw as an enqueuing error. Canceled and faulted tasks
        // also report IsCompleted.
        if (this.ProcessingFinished.IsCanceled || this.ProcessingFinished.IsCompleted || this.ProcessingFinished.IsFaulted)
        {
            throw new InvalidOperationException("The context cannot be enqueued because the queue is not accepting queries anymore.");
        }

        return this.executeQueryActionBlock.Post(context);
    }

    /// <summary>
    /// Indicates that no new context will come by completing the queue.
    /// </summary>
    public void CloseQueue()
    {
        traceSource.TraceVerbose($"[DatabaseQueryExecutorBlock][CloseQueue][{this.Id}] Completing ActionBlock");
        // Contexts already posted still run. Only new posts are declined, and Completion ends
        // after the last handler.
        this.executeQueryActionBlock.Complete();
    }

    /// <summary>
    /// Returns null rather than throwing, because it is only used while an exception is already
    /// being logged.
    /// </summary>
    private static string RetrieveGeneratedSqlSafely(DatabaseDataProviderQueryContext context)
    {
        try
        {
            return context.GenerateSqlQuery();
        }
        catch (Exception)
        {
            return null;
        }
    }
}

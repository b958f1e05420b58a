/*
 * Runs DatabaseQueryExecutorBlock.ExecuteQueriesAsync over one bulk query for tags A and B, with a
 * fake reader that always fails. It checks the retry count and that the failure reaches each
 * source's item. The in-memory SQLite connection only gives the executor a connection; the fake
 * reader ignores it.
 */
using System.Data.Common;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Connectors.Database.Results;
using Microsoft.Data.Sqlite;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

public class DatabaseQueryExecutorBlockTests
{
    /// <summary>
    /// A reader whose query always fails, by throwing or by answering null, counting the tries.
    /// </summary>
    private sealed class FailingReader : IDatabaseDataSampleReader
    {
        /// <summary>
        /// A public field so that Interlocked.Increment can take it by reference, should tries run
        /// concurrently.
        /// </summary>
        public int Tries;
        public bool AnswersNull;

        public DbProviderFactory DbProviderFactory => SqliteFactory.Instance;

        public Task<DatabaseTaggedDataSamples> SelectAsync(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
            CancellationToken cancellationToken = default)
        {
            Interlocked.Increment(ref Tries);
            return AnswersNull ? Task.FromResult<DatabaseTaggedDataSamples>(null!) : throw new InvalidOperationException("query failed");
        }

        /// <summary>
        /// The other overloads throw NotSupportedException, so a call to any of them would show
        /// that exception instead of query failed.
        /// </summary>
        public Task<DatabaseTaggedDataSamples> SelectAsync(DbConnection connection, string sql, CancellationToken cancellationToken = default) =>
            throw new NotSupportedException();

        public DatabaseTaggedDataSamples Select(DbConnection connection, string sql, CancellationToken cancellationToken = default) =>
            throw new NotSupportedException();

        public DatabaseTaggedDataSamples Select(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
            CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private static readonly DatabaseDataConnectorSource[] Sources = new[] { "A", "B" }.Select(tag => new DatabaseDataConnectorSource { Tag = tag }).ToArray();

    private static async Task<DatabaseAcquisitionResultItem[]> Execute(FailingReader reader)
    {
        // Two connection attempts are allowed, which the first test expects to see as exactly two
        // tries.
        IEnumerable<DatabaseAcquisitionResult> results = await DatabaseQueryExecutorBlock.ExecuteQueriesAsync(
            [new DatabaseDataProviderQueryContext(Sources, _ => "SELECT 1", isBulkRead: true, sendTagParameters: false)],
            maxSimultaneousQueries: 1, maxConnectionAttempts: 2,
            new DatabaseConnectionProvider(SqliteFactory.Instance, "Data Source=:memory:"), reader);

        DatabaseAcquisitionResultItem[] items = results.SelectMany(result => result.Results).ToArray();
        // Each source must get its own item, in the order of Sources.
        Assert.Equal(Sources, items.Select(item => item.Source));
        return items;
    }

    [Fact]
    public async Task A_query_that_keeps_failing_is_tried_MaxConnectionAttempts_times_then_reported_per_source()
    {
        FailingReader reader = new();

        DatabaseAcquisitionResultItem[] items = await Execute(reader);

        Assert.Equal(2, reader.Tries);
        // After the last try, the reader's own exception is kept on each item.
        Assert.All(items, item => Assert.Equal("query failed", item.ThrownExceptionDuringAcquisition?.Message));
    }

    [Fact]
    public async Task A_null_answer_of_the_reader_is_reported_per_source()
    {
        DatabaseAcquisitionResultItem[] items = await Execute(new FailingReader { AnswersNull = true });

        // A null answer, unlike a thrown exception, must turn into a
        // DatabaseDataConnectorException on each item.
        Assert.All(items, item => Assert.IsType<DatabaseDataConnectorException>(item.ThrownExceptionDuringAcquisition));
    }
}

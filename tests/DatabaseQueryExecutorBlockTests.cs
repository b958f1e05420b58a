using System.Data.Common;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Connectors.Database.Results;
using Microsoft.Data.Sqlite;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

public class DatabaseQueryExecutorBlockTests
{
    /// <summary>
    /// A reader whose query always fails, counting the tries.
    /// </summary>
    private sealed class FailingReader : IDatabaseDataSampleReader
    {
        public int Tries;

        public DbProviderFactory DbProviderFactory => SqliteFactory.Instance;

        public Task<DatabaseTaggedDataSamples> SelectAsync(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
            CancellationToken cancellationToken = default)
        {
            Interlocked.Increment(ref Tries);
            throw new InvalidOperationException("query failed");
        }

        public Task<DatabaseTaggedDataSamples> SelectAsync(DbConnection connection, string sql, CancellationToken cancellationToken = default) =>
            throw new NotSupportedException();

        public DatabaseTaggedDataSamples Select(DbConnection connection, string sql, CancellationToken cancellationToken = default) =>
            throw new NotSupportedException();

        public DatabaseTaggedDataSamples Select(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
            CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    [Fact]
    public async Task A_query_that_keeps_failing_is_tried_MaxConnectionAttempts_more_times_then_reported_per_source()
    {
        DatabaseDataConnectorSource[] sources = new[] { "A", "B" }.Select(tag => new DatabaseDataConnectorSource { Tag = tag }).ToArray();
        FailingReader reader = new();

        IEnumerable<DatabaseAcquisitionResult> results = await DatabaseQueryExecutorBlock.ExecuteQueriesAsync(
            [new DatabaseDataProviderQueryContext(sources, _ => "SELECT 1", isBulkRead: true, sendTagParameters: false)],
            maxSimultaneousQueries: 1, maxConnectionAttempts: 2,
            new DatabaseConnectionProvider(SqliteFactory.Instance, "Data Source=:memory:"), reader);

        Assert.Equal(3, reader.Tries);
        DatabaseAcquisitionResultItem[] items = results.SelectMany(result => result.Results).ToArray();
        Assert.Equal(sources, items.Select(item => item.Source));
        Assert.All(items, item => Assert.Equal("query failed", item.ThrownExceptionDuringAcquisition?.Message));
    }
}

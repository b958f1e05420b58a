/*
 * Drives the database connector end to end over SQLite files made by Host. Each test builds a
 * connector with a template or custom-query provider, runs one acquisition over the one-day window
 * and compares the samples and errors, keyed by tag. Some tests also prepare query contexts
 * directly to see how tags are split into queries. The last test round-trips the settings through
 * DataContractSerializer.
 */
using System.Runtime.Serialization;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Connectors.Database.Results;
using FendaVia.Renrivan.Execution;
using FendaVia.Renrivan.Runtime;
using FendaVia.Renrivan.Runtime.DataConnector;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

/// <summary>
/// One test per use of the connector, through the registration and the platform's acquisition call.
/// </summary>
public class AcquisitionTests
{
    /// <summary>
    /// All three states of tag P lie inside the window; the mapping test maps on and OFF through
    /// texts of another case and leaves FAULT unmapped.
    /// </summary>
    private const string States = """
        CREATE TABLE States (Tag TEXT, Time TEXT, State TEXT);
        INSERT INTO States VALUES ('P', '2026-12-01 01:00:00', 'on'), ('P', '2026-12-01 02:00:00', 'OFF'), ('P', '2026-12-01 03:00:00', 'FAULT');
        """;

    /// <summary>
    /// The Measures rows of A inside the window, with times parsed by Host.Sample; the third-day
    /// row of A, value 9, must be left out.
    /// </summary>
    private static readonly DataConnectorAcquiredDataSample<double>[] A =
        [Host.Sample("2026-12-01 01:00:00", 1.5), Host.Sample("2026-12-01 02:00:00", 2.5)];

    private static readonly DataConnectorAcquiredDataSample<double>[] B = [Host.Sample("2026-12-01 03:00:00", 3)];

    /// <summary>
    /// Builds the query the connector would hand to its provider, one source per tag over the Host
    /// window, so that the prepared contexts can be inspected; the two middle arguments are passed
    /// as null.
    /// </summary>
    private static DatabaseAcquisitionQuery Query(DatabaseDataConnector connector, params string[] tags) =>
        new(connector, null!, null!, tags.Select(tag => new DataConnectorAcquisitionContextTimeSeries(
            new DatabaseDataConnectorSource { DatabaseDataConnector = connector, Tag = tag }, Host.Start, Host.End)));

    [Fact]
    public void Template_bulk_read_gets_several_tags_in_one_query_within_the_window()
    {
        DatabaseTemplateQueryDataProvider provider = Host.Template();
        DatabaseDataConnector connector = Host.Connector(Host.Measures, provider);

        // None has no rows, so it must give neither samples nor an error, yet it still counts
        // among the tags of the bulk query.
        Acquisition result = Host.Acquire(connector, ["A", "B", "None"]);

        Assert.Equal(A, result.Samples["A"]);
        Assert.Equal(B, result.Samples["B"]);
        Assert.Equal(["A", "B"], result.Samples.Keys.Order());
        Assert.Empty(result.Errors);
        // Single proves that all three tags go into one context.
        DatabaseDataProviderQueryContext context = Assert.Single(provider.PrepareQueryExecutionContexts(Query(connector, "A", "B", "None")));
        Assert.True(context.IsBulkRead);
        Assert.Equal(3, context.TagCount);
    }

    [Fact]
    public void Template_single_read_gets_each_tag_in_its_own_query()
    {
        DatabaseTemplateQueryDataProvider provider = Host.Template(bulk: false);
        DatabaseDataConnector connector = Host.Connector(Host.Measures, provider);

        Acquisition result = Host.Acquire(connector, ["A", "B"]);

        Assert.Equal(A, result.Samples["A"]);
        Assert.Equal(B, result.Samples["B"]);
        DatabaseDataProviderQueryContext[] contexts = provider.PrepareQueryExecutionContexts(Query(connector, "A", "B")).ToArray();
        // Without bulk read each context holds exactly one source, in the order of the tags.
        Assert.Equal(["A", "B"], contexts.Select(context => Assert.Single(context.Sources).Tag));
        Assert.All(contexts, context => Assert.False(context.IsBulkRead));
    }

    /// <summary>
    /// The first form names every tag through {tags} and returns a tag column. The second names one
    /// tag through {tag} and returns no tag column, so its rows belong to the tag its query ran
    /// for. Both bounds are inclusive, and the third-day row of A still falls outside.
    /// </summary>
    [Theory]
    [InlineData("SELECT Tag AS tag, Time AS time, Value AS value FROM Measures WHERE Tag IN ({tags}) AND Time >= {start} AND Time <= {end}")]
    [InlineData("SELECT Time AS time, Value AS value FROM Measures WHERE Tag = {tag} AND Time BETWEEN {start} AND {end}")]
    public void Custom_query_replaces_its_tokens_and_sends_the_tags_as_parameters(string customQuery)
    {
        DatabaseDataConnector connector = Host.Connector(Host.Measures, new DatabaseCustomQueryDataProvider { CustomQuery = customQuery });

        Acquisition result = Host.Acquire(connector, ["A", "B"]);

        Assert.Equal(A, result.Samples["A"]);
        Assert.Equal(B, result.Samples["B"]);
        Assert.Empty(result.Errors);
    }

    [Fact]
    public void ASync_and_Sync_modes_give_the_same_samples()
    {
        Acquisition async = Host.Acquire(Host.Connector(Host.Measures, Host.Template(), AcquisitionMode.ASync), ["A", "B"]);
        Acquisition sync = Host.Acquire(Host.Connector(Host.Measures, Host.Template(), AcquisitionMode.Sync), ["A", "B"]);

        Assert.Equal(A, sync.Samples["A"]);
        Assert.Equal(B, sync.Samples["B"]);
        // The async and sync results are compared key by key and sample by sample.
        Assert.Equal(async.Samples, sync.Samples);
    }

    [Fact]
    public void Text_values_are_mapped_without_case_and_unmapped_texts_are_left_out()
    {
        DatabaseDataConnector connector = Host.Connector(States, new DatabaseCustomQueryDataProvider
        {
            CustomQuery = "SELECT Tag AS tag, Time AS time, State AS value FROM States WHERE Tag IN ({tags})",
        });
        // These texts differ in case from the stored on and OFF, so the expected samples prove a
        // match that ignores case.
        connector.DatabaseTextValuesMapping.Add(new DatabaseTextValueMapping { Text = "ON", Value = 1 });
        connector.DatabaseTextValuesMapping.Add(new DatabaseTextValueMapping { Text = "off", Value = 0 });

        Acquisition result = Host.Acquire(connector, ["P"]);

        // FAULT has no mapping, so its row gives no sample and, by the next assert, no error
        // either.
        Assert.Equal([Host.Sample("2026-12-01 01:00:00", 1), Host.Sample("2026-12-01 02:00:00", 0)], result.Samples["P"]);
        Assert.Empty(result.Errors);
    }

    [Theory]
    [InlineData(AcquisitionMode.ASync)]
    [InlineData(AcquisitionMode.Sync)]
    public void A_failing_query_or_one_without_SQL_is_reported_for_each_time_series(AcquisitionMode mode)
    {
        DatabaseTemplateQueryDataProvider provider = Host.Template();
        // The table does not exist, so SQLite fails the query; the test expects SQLite's own
        // exception, reported once per time series.
        provider.Table = "Missing";

        Acquisition result = Host.Acquire(Host.Connector(Host.Measures, provider, mode), ["A", "B"]);

        Assert.Empty(result.Samples);
        Assert.Equal(["A", "B"], result.Errors.Keys.Order());
        Assert.All(result.Errors.Values, error => Assert.Contains("no such table: Missing", Assert.IsType<SqliteException>(error).Message));

        // A custom query of white space only gives a DatabaseDataConnectorException per time
        // series instead of a database error.
        Acquisition withoutSql = Host.Acquire(Host.Connector(Host.Measures, new DatabaseCustomQueryDataProvider { CustomQuery = " " }, mode), ["A", "B"]);

        Assert.Empty(withoutSql.Samples);
        Assert.Equal(["A", "B"], withoutSql.Errors.Keys.Order());
        Assert.All(withoutSql.Errors.Values, error => Assert.IsType<DatabaseDataConnectorException>(error));
    }

    [Fact]
    public void Odbc_reads_the_same_database_through_the_SQLite3_driver()
    {
        DatabaseDataConnector connector = Host.Connector(Host.Measures, Host.Template());
        // Reuses the path of the SQLite file just created, so ODBC reads the same rows; this needs
        // an ODBC driver registered under the name SQLite3.
        string path = new SqliteConnectionStringBuilder(connector.DatabaseConnection.ConnectionString).DataSource;
        connector.DatabaseConnection = new OdbcDatabaseConnection { ConnectionString = $"Driver=SQLite3;Database={path}" };

        Acquisition result = Host.Acquire(connector, ["A", "B"]);

        Assert.Equal(A, result.Samples["A"]);
        Assert.Equal(B, result.Samples["B"]);
        Assert.Empty(result.Errors);
    }

    [Fact]
    public void An_unreachable_SQL_Server_is_reported_for_each_time_series()
    {
        DatabaseDataConnector connector = Host.Connector(Host.Measures, Host.Template());
        connector.MaxConnectionAttempts = 1;
        // Nothing is expected to listen on port 1 of the loopback address; Connect Timeout limits
        // a try to two seconds and Encrypt=false leaves out encryption.
        connector.DatabaseConnection = new SqlServerDatabaseConnection { ConnectionString = "Server=tcp:127.0.0.1,1;Connect Timeout=2;Encrypt=false" };

        Acquisition result = Host.Acquire(connector, ["A", "B"]);

        Assert.Empty(result.Samples);
        Assert.Equal(["A", "B"], result.Errors.Keys.Order());
        Assert.All(result.Errors.Values, error => Assert.IsType<SqlException>(error));
    }

    [Fact]
    public void Sync_mode_reports_a_cancelled_acquisition_for_each_time_series()
    {
        // The token is already cancelled when the acquisition starts; only Sync mode is covered
        // here.
        Acquisition result = Host.Acquire(Host.Connector(Host.Measures, Host.Template(), AcquisitionMode.Sync), ["A", "B"],
            cancellationToken: new CancellationToken(canceled: true));

        Assert.Empty(result.Samples);
        Assert.Equal(["A", "B"], result.Errors.Keys.Order());
        Assert.All(result.Errors.Values, error => Assert.IsType<OperationCanceledException>(error));
    }

    [Fact]
    public void A_sample_without_a_time_takes_the_end_of_its_window()
    {
        DatabaseTemplateQueryDataProvider provider = Host.Template();
        provider.TimeField = null;

        Acquisition result = Host.Acquire(Host.Connector(Host.Measures, provider), ["B"]);

        // B's single value takes Host.End; SpecifyKind changes only the kind, which DateTime
        // equality ignores.
        Assert.Equal([new DataConnectorAcquiredDataSample<double>(DateTime.SpecifyKind(Host.End, DateTimeKind.Unspecified), 3, true)], result.Samples["B"]);
    }

    [Fact]
    public void Settings_written_and_read_back_keep_the_connection_the_provider_and_the_mappings()
    {
        RuntimeInitializationContext registration = new();
        registration.RegisterDatabaseConnector();
        // The registered types serve as known types, which DataContractSerializer needs to write
        // and read the connection and the provider through their base-typed properties.
        DataContractSerializer serializer = new(typeof(DatabaseDataConnector), registration.RegisteredObjects);
        DatabaseDataConnector connector = new()
        {
            AcquisitionMode = AcquisitionMode.Sync,
            DatabaseConnection = new OdbcDatabaseConnection { ConnectionString = "Driver=SQLite3;Database=x.db" },
            AcquisitionDataProvider = new DatabaseTemplateQueryDataProvider
            {
                Schema = null, Table = "T", TimeField = "Stamp", EnableBulkRead = true, TagsFormatting = DatabaseAliasFormatting.Brackets, MaxBatchSize = 0,
            },
        };
        connector.DatabaseTextValuesMapping.Add(new DatabaseTextValueMapping { Text = "ON", Value = 1 });
        using MemoryStream stream = new();
        serializer.WriteObject(stream, connector);
        stream.Position = 0;

        DatabaseDataConnector read = (DatabaseDataConnector)serializer.ReadObject(stream)!;

        Assert.Equal(AcquisitionMode.Sync, read.AcquisitionMode);
        Assert.Equal("Driver=SQLite3;Database=x.db", Assert.IsType<OdbcDatabaseConnection>(read.DatabaseConnection).ConnectionString);
        DatabaseTemplateQueryDataProvider provider = Assert.IsType<DatabaseTemplateQueryDataProvider>(read.AcquisitionDataProvider);
        // TagField, ValueField and AliasFormatting were never set, so the tuple expects Tag,
        // ValueText and null for them after the round trip.
        Assert.Equal((null, "T", "Stamp", "Tag", "ValueText", true, null, DatabaseAliasFormatting.Brackets, 0),
            (provider.Schema, provider.Table, provider.TimeField, provider.TagField, provider.ValueField, provider.EnableBulkRead,
                provider.AliasFormatting, provider.TagsFormatting, provider.MaxBatchSize));
        Assert.Equal(("ON", 1d), (read.DatabaseTextValuesMapping.Single().Text, read.DatabaseTextValuesMapping.Single().Value));
    }
}

/*
 * Plays the platform's role for the acquisition tests. It writes a SQL script into a new SQLite
 * file, builds a connector over it, registers the connector as the platform would and runs one
 * acquisition over a fixed window. Results come back keyed by time series name, which is the tag.
 */
using FendaVia.Renrivan.Connectors.Database;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Execution;
using FendaVia.Renrivan.Runtime;
using FendaVia.Renrivan.Runtime.DataConnector;
using FendaVia.Renrivan.TimeSeries;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

/// <summary>
/// Does the platform's part in the tests: a SQLite database in a temporary folder, the registration and one acquisition.
/// </summary>
internal static class Host
{
    public static readonly DateTime Start = new(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
    public static readonly DateTime End = Start.AddDays(1);

    /// <summary>
    /// Times are stored as text; the last A row lies two days after Start, beyond End, so the
    /// window must drop it.
    /// </summary>
    public const string Measures = """
        CREATE TABLE Measures (Tag TEXT, Time TEXT, Value REAL);
        INSERT INTO Measures VALUES ('A', '2026-12-01 01:00:00', 1.5), ('A', '2026-12-01 02:00:00', 2.5),
            ('B', '2026-12-01 03:00:00', 3), ('A', '2026-12-03 00:00:00', 9);
        """;

    public static string CreateDatabase(string sql)
    {
        string path = Path.Combine(Path.GetTempPath(), $"renrivan-{Guid.NewGuid():N}.db");
        using SqliteConnection connection = new($"Data Source={path};Pooling=False");
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = sql;
        // One call runs both statements of the script.
        command.ExecuteNonQuery();
        return path;
    }

    /// <summary>
    /// Each call creates a fresh database file, so no two connectors share rows.
    /// </summary>
    public static DatabaseDataConnector Connector(string sql, DatabaseDataProviderBase provider, AcquisitionMode mode = AcquisitionMode.ASync) => new()
    {
        Name = "db",
        AcquisitionMode = mode,
        AcquisitionDataProvider = provider,
        DatabaseConnection = new SqliteDatabaseConnection { ConnectionString = $"Data Source={CreateDatabase(sql)};Pooling=False" },
    };

    public static DatabaseTemplateQueryDataProvider Template(bool bulk = true) => new()
    {
        Schema = null,
        Table = "Measures",
        ValueField = "Value",
        EnableBulkRead = bulk,
        TagsFormatting = DatabaseAliasFormatting.SingleQuotes,
    };

    /// <summary>
    /// Registers the connector, acquires the tags over the window and returns the samples and the errors per time series name.
    /// </summary>
    public static Acquisition Acquire(DatabaseDataConnector connector, string[] tags, EntityApplicationModuleConfigurationBase? registration = null,
        CancellationToken cancellationToken = default)
    {
        registration ??= new RuntimeInitializationContext();
        // Each case calls the RegisterDatabaseConnector of its own context type; a context of any
        // other type registers nothing.
        switch (registration)
        {
            case RuntimeInitializationContext runtime:
                runtime.RegisterDatabaseConnector();
                break;
            case EntityApplicationModuleInitializationContext module:
                module.RegisterDatabaseConnector();
                break;
        }

        // Each tag becomes a source whose time series is named after it, which is how the results
        // are keyed by tag below.
        DataConnectorAcquisitionContext context = new(registration.Services.BuildServiceProvider(),
            tags.Select(tag => new DataConnectorAcquisitionContextTimeSeries(
                new DatabaseDataConnectorSource { DatabaseDataConnector = connector, Tag = tag, TimeSeries = new TimeSeriesEntity { Name = tag } },
                Start, End)),
            cancellationToken);

        IReadOnlyList<DataConnectorAcquiredDataSamples> acquired = connector.Acquire(context);
        return new Acquisition(
            acquired.Cast<DataConnectorAcquiredDataSamples<double>>().ToDictionary(s => s.TimeSeries!.Name!, s => s.Samples.ToArray()),
            context.Errors.ToDictionary(e => e.TimeSeries!.Name!, e => e.Exception!));
    }

    /// <summary>
    /// DateTime.Parse gives an unspecified kind, but equality compares ticks only, so these samples
    /// still equal ones with UTC times.
    /// </summary>
    public static DataConnectorAcquiredDataSample<double> Sample(string time, double value, bool isValid = true) =>
        new(DateTime.Parse(time), value, isValid);
}

internal record Acquisition(Dictionary<string, DataConnectorAcquiredDataSample<double>[]> Samples, Dictionary<string, Exception> Errors);

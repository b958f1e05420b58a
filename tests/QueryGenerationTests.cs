/*
 * Checks the SQL text that the template and custom query providers build from tagged sources, a
 * time window and a time zone. Sources are built by a helper that shares one connector and
 * connection across all tags. The template test changes provider settings between calls and checks
 * that the output follows each change. The custom-query theory runs once per connection type,
 * because each connection writes its own tag parameter markers.
 */
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

public class QueryGenerationTests
{
    /// <summary>
    /// A fixed two-hour offset with no daylight rules, so the expected timestamps do not depend on
    /// the test machine's zone.
    /// </summary>
    private static readonly SystemTimeZone PlusTwoHours = new(TimeZoneInfo.CreateCustomTimeZone("+2", TimeSpan.FromHours(2), "+2", "+2"));

    /// <summary>
    /// Gives every tag its own source, but all of them share a single connector and therefore a
    /// single connection.
    /// </summary>
    private static DatabaseDataConnectorSource[] Sources(DatabaseConnectionBase connection, params string[] tags)
    {
        DatabaseDataConnector connector = new() { DatabaseConnection = connection };
        return tags.Select(tag => new DatabaseDataConnectorSource { DatabaseDataConnector = connector, Tag = tag }).ToArray();
    }

    [Fact]
    public void Template_queries_follow_the_schema_the_time_field_and_the_formattings()
    {
        DatabaseDataConnectorSource[] sources = Sources(new SqliteDatabaseConnection(), "A", "B");
        // Brackets wrap the column aliases, as in [time], and double quotes wrap the tag literals,
        // as in "A".
        DatabaseTemplateQueryDataProvider provider = new() { AliasFormatting = DatabaseAliasFormatting.Brackets, TagsFormatting = DatabaseAliasFormatting.DoubleQuotes };

        Assert.Equal("""
            SELECT Time as [time], Tag as [tag], ValueText as [value]
            FROM dbo.DataValues
            WHERE Tag IN ("A", "B") 
            AND Time >= '2026-12-01 02:00:00'
            AND Time <= '2026-12-02 02:00:00'

            """, provider.GenerateBulkReadQuery(sources, Host.Start, Host.End, PlusTwoHours));

        // Clearing these settings drops the dbo prefix, the time filter lines and all quoting from
        // the next query.
        provider.Schema = "";
        provider.TimeField = null;
        provider.AliasFormatting = DatabaseAliasFormatting.None;
        provider.TagsFormatting = null;
        Assert.Equal("""
            SELECT ValueText as value
            FROM DataValues
            WHERE Tag = A

            """, provider.GenerateSingleReadQuery(sources.Take(1), Host.Start, Host.End, PlusTwoHours));
        // A single read with two sources is rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => provider.GenerateSingleReadQuery(sources, Host.Start, Host.End));
    }

    /// <summary>
    /// The ODBC connection writes positional question marks, while the other two write named,
    /// numbered parameters.
    /// </summary>
    [Theory]
    [InlineData(typeof(SqliteDatabaseConnection), "@Tag0, @Tag1")]
    [InlineData(typeof(SqlServerDatabaseConnection), "@Tag0, @Tag1")]
    [InlineData(typeof(OdbcDatabaseConnection), "?, ?")]
    public void Custom_queries_write_the_tag_parameters_of_their_connection_and_the_window_in_its_time_zone(Type connection, string parameters)
    {
        DatabaseDataConnectorSource[] sources = Sources((DatabaseConnectionBase)Activator.CreateInstance(connection)!, "A", "B");
        DatabaseCustomQueryDataProvider provider = new() { CustomQuery = "IN ({tags}) FROM {start} TO {end}" };

        Assert.Equal($"IN ({parameters}) FROM '2026-12-01 02:00:00' TO '2026-12-02 02:00:00'",
            provider.GenerateBulkReadQuery(sources, Host.Start, Host.End, PlusTwoHours));

        // The single-read call throws while the query still has no {tag} placeholder.
        Assert.Throws<InvalidOperationException>(() => provider.GenerateSingleReadQuery(sources.Take(1), Host.Start, Host.End));
        provider.CustomQuery = "= {tag}";
        // Only the first marker is expected for the one tag, e.g. "@Tag0" or "?".
        Assert.Equal($"= {parameters.Split(", ")[0]}", provider.GenerateSingleReadQuery(sources.Take(1), Host.Start, Host.End));
    }
}

/*
 * Runs SQL on an already opened connection and turns every returned row into either a tagged data
 * sample or a read error, in synchronous and asynchronous forms. Each public path creates a
 * command, optionally binds tag values as parameters, logs the query, executes a reader and hands
 * it to the shared row loop. That loop resolves the column getters once from the reader's metadata
 * and reuses them for every row. The query methods are private and are reached only through the
 * explicit IDatabaseDataSampleReader implementation, while the two row-reading methods are public
 * and static.
 */
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

public class DatabaseDataSampleReader : IDatabaseDataSampleReader
{
    private static readonly TraceSource traceSource = TraceSourceExtensions.Create<DatabaseDataSampleReader>();

    /// <summary>
    /// The provider factory creates the parameters, so their type matches the provider of the
    /// connection the commands run on.
    /// </summary>
    public DatabaseDataSampleReader(DbProviderFactory dbProviderFactory)
    {
        this.DbProviderFactory = dbProviderFactory;
    }

    public DbProviderFactory DbProviderFactory { get; }

    /// <summary>
    /// Reads the reader to its end. Each row is added either to the samples or to the errors, never
    /// both, so samples plus errors equal the number of rows read.
    /// </summary>
    public static async Task<DatabaseTaggedDataSamples> ReadDatabaseDataSamplesAsync(DbDataReader reader, CancellationToken cancellationToken = default)
    {
        Validation.ValidationHelper.IsNotNull(reader, nameof(reader));
        List<DatabaseTaggedDataSample> results = new();
        List<DatabaseReadError> errors = new();
        DatabaseFieldMetaData[] headers = DatabaseFieldMetaDataHelper.FindReaderFieldMetadata(reader);
        DatabaseReaderFieldValueGetters valueGetters = new(headers);

        // This is a 1-based row counter that advances on failed rows too, so an error with index 3
        // points to the third row returned.
        long virtualIndex = 1;
        while (await reader.ReadAsync(cancellationToken))
        {
            ReadNextDataSample(reader, valueGetters, results, virtualIndex, errors);
            virtualIndex++;
        }

        return new DatabaseTaggedDataSamples(results, errors);
    }

    public static DatabaseTaggedDataSamples ReadDatabaseDataSamples(DbDataReader reader, CancellationToken cancellationToken = default)
    {
        Validation.ValidationHelper.IsNotNull(reader, nameof(reader));
        List<DatabaseTaggedDataSample> results = new();
        List<DatabaseReadError> errors = new();
        DatabaseFieldMetaData[] headers = DatabaseFieldMetaDataHelper.FindReaderFieldMetadata(reader);
        DatabaseReaderFieldValueGetters valueGetters = new(headers);

        long virtualIndex = 1;
        // Cancellation is checked before each row rather than passed to the reader.
        while (!cancellationToken.IsCancellationRequested && reader.Read())
        {
            ReadNextDataSample(reader, valueGetters, results, virtualIndex, errors);
            virtualIndex++;
        }

        // When cancellation stops the loop, or is requested just after the last row, the method
        // throws here and discards the partial samples instead of returning them.
        cancellationToken.ThrowIfCancellationRequested();
        return new DatabaseTaggedDataSamples(results, errors);
    }

    private static async Task<DatabaseTaggedDataSamples> SelectAsync(DbConnection connection, string sql, CancellationToken cancellationToken = default)
    {
        DatabaseConnectionHelper.AssertDbConnectionOpened(connection);
        using DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        traceSource.TraceVerbose("Launching raw query : {0}", sql);

        using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken);

        return await ReadDatabaseDataSamplesAsync(reader, cancellationToken);
    }

    private static DatabaseTaggedDataSamples Select(DbConnection connection, string sql, CancellationToken cancellationToken = default)
    {
        DatabaseConnectionHelper.AssertDbConnectionOpened(connection);
        using DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        traceSource.TraceVerbose("Launching raw query : {0}", sql);

        using DbDataReader reader = command.ExecuteReader();

        return ReadDatabaseDataSamples(reader, cancellationToken);
    }

    private async Task<DatabaseTaggedDataSamples> SelectAsync(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
        CancellationToken cancellationToken = default)
    {
        DatabaseConnectionHelper.AssertDbConnectionOpened(connection);
        using DbCommand command = connection.CreateCommand();
        command.CommandText = parameterizedSql;
        int index = 0;
        foreach (string tagParam in tagParameters)
        {
            DbParameter param = DbProviderFactory.CreateParameter($"Tag{index}", tagParam);
            command.Parameters.Add(param);

            index++;
        }

        // Only parameter values go into the log, not their names.
        string parameterLog = FormatParametersForLogging(command.Parameters);

        traceSource.TraceVerbose("Launching parameterized query : {0}\r\nwith following parameters : {1}", parameterizedSql, parameterLog);

        using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
        return await ReadDatabaseDataSamplesAsync(reader, cancellationToken);
    }

    private DatabaseTaggedDataSamples Select(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
        CancellationToken cancellationToken = default)
    {
        DatabaseConnectionHelper.AssertDbConnectionOpened(connection);
        using DbCommand command = connection.CreateCommand();
        command.CommandText = parameterizedSql;
        int index = 0;
        foreach (string tagParam in tagParameters)
        {
            DbParameter param = DbProviderFactory.CreateParameter($"Tag{index}", tagParam);
            command.Parameters.Add(param);

            index++;
        }

        string parameterLog = FormatParametersForLogging(command.Parameters);

        traceSource.TraceVerbose("Launching parameterized query : {0}\r\nwith following parameters : {1}", parameterizedSql, parameterLog);

        using DbDataReader reader = command.ExecuteReader();
        return ReadDatabaseDataSamples(reader, cancellationToken);
    }

    #region Implementation of IDatabaseDataSampleReader

    /// <summary>
    /// These explicit members only forward to the private methods, so callers must hold the
    /// instance as IDatabaseDataSampleReader to query.
    /// </summary>
    Task<DatabaseTaggedDataSamples> IDatabaseDataSampleReader.SelectAsync(DbConnection connection, string sql, CancellationToken cancellationToken)
    {
        return SelectAsync(connection, sql, cancellationToken);
    }

    Task<DatabaseTaggedDataSamples> IDatabaseDataSampleReader.SelectAsync(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
        CancellationToken cancellationToken)
    {
        return SelectAsync(connection, parameterizedSql, tagParameters, cancellationToken);
    }

    DatabaseTaggedDataSamples IDatabaseDataSampleReader.Select(DbConnection connection, string sql, CancellationToken cancellationToken)
    {
        return Select(connection, sql, cancellationToken);
    }

    DatabaseTaggedDataSamples IDatabaseDataSampleReader.Select(DbConnection connection, string parameterizedSql, IEnumerable<string> tagParameters,
        CancellationToken cancellationToken)
    {
        return Select(connection, parameterizedSql, tagParameters, cancellationToken);
    }

    #endregion

    /// <summary>
    /// Builds a sample only when all four getters succeed; otherwise it records an error holding
    /// whatever values were read.
    /// </summary>
    private static void ReadNextDataSample(DbDataReader reader, DatabaseReaderFieldValueGetters valueGetters, List<DatabaseTaggedDataSample> results,
        long virtualIndex, List<DatabaseReadError> errors)
    {
        // Non-short-circuit & makes all four getters run on every row. With &&, one failed getter
        // would skip the rest, their out values would not be definitely assigned in the else
        // branch, and the error could not show them.
        if (valueGetters.TryGetDate(reader, out DateTime date) & valueGetters.TryGetTag(reader, out string? tag) &
            valueGetters.TryGetTextValue(reader, out string? textValue) & valueGetters.TryGetNumericValue(reader, out double? numericValue))
        {
            DatabaseTaggedDataSample sample = new(date, tag, true)
            {
                NumericValue = numericValue,
                TextValue = textValue
            };
            results.Add(sample);
        }
        else
        {
            // The stack trace comes from the getters' last recorded exception and is null when
            // none was kept.
            DatabaseReadError error = new(virtualIndex, valueGetters.LastExceptionThrown?.StackTrace, tag, date, numericValue, textValue);
            errors.Add(error);
        }
    }

    /// <summary>
    /// Joins the parameter values with " | ", so the values A and B log as "A | B". A null or empty
    /// collection yields an empty string.
    /// </summary>
    private static string FormatParametersForLogging(DbParameterCollection? parameters)
    {
        const string paramsSeparator = " | ";

        if (parameters == null || parameters.Count < 1)
        {
            return string.Empty;
        }

        StringBuilder sb = new();
        for (int index = 0; index < parameters.Count; index++)
        {
            if (index > 0)
            {
                sb.Append(paramsSeparator);
            }

            DbParameter param = parameters[index];

            sb.Append(param.Value);
        }

        return sb.ToString();
    }
}

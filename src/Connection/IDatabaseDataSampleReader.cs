using Microsoft.Extensions.DependencyInjection;
using FendaVia.Renrivan.Connectors.Database.Results;
using System.Data.Common;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

/// <summary>
/// Read data samples from a database.
/// </summary>
public interface IDatabaseDataSampleReader
{
    /// <summary>
    /// The ADO.NET provider factory this reader works with. A DbProviderFactory creates
    /// connections, commands and parameters of one provider, so callers can use it to build
    /// provider-specific objects, such as the DbConnection passed to Select or SelectAsync. The
    /// property has a getter only, so the factory cannot be replaced through this interface.
    /// </summary>
    public DbProviderFactory DbProviderFactory { get; }

    /// <summary>
    /// Perform a select statement againt a database, returning the resulting tagged data samples. 
    /// NOTE: The first column is used as the tag name.
    /// </summary>
    /// <param name="connection">A connection to the database.</param>
    /// <param name="sql">
    /// The select statement to execute. The first column is used as the tag name, the second is the timestamp, the third is the value, 
    /// and the fourth is an optional quality value. Other columns are ignored.
    /// </param>
    /// <returns>The results of the select statement.</returns>
    public Task<DatabaseTaggedDataSamples> SelectAsync(
       DbConnection connection,
       string sql,
       CancellationToken cancellationToken = default);

    /// <summary>
    /// Perform a parameterized select statement against a database, returning the resulting tagged data samples. 
    /// NOTE: The first column is used as the tag name.
    /// </summary>
    /// <param name="connection">A connection to the database.</param>
    /// <param name="parameterizedSql">
    /// The parameterized select statement to execute. The {0} auto-parameter is used to pass through one tag name per row.
    /// The first column is used as the tag name, the second is the timestamp, the third is the value, 
    /// and the fourth is an optional quality value. Other columns are ignored.
    /// </param>
    /// <param name="tagParameters">The tag names to pass as substitution parameters at the {0} location in the parameterized SQL.</param>
    /// <returns>The results of the select statement.</returns>
    public Task<DatabaseTaggedDataSamples> SelectAsync(
       DbConnection connection,
       string parameterizedSql,
       IEnumerable<string> tagParameters,
       CancellationToken cancellationToken = default);

    /// <inheritdoc cref="SelectAsync(DbConnection, string, CancellationToken)"/>
    public DatabaseTaggedDataSamples Select(
       DbConnection connection,
       string sql,
       CancellationToken cancellationToken = default);

    /// <inheritdoc cref="SelectAsync(DbConnection, string, IEnumerable{string}, CancellationToken)"/>
    public DatabaseTaggedDataSamples Select(
       DbConnection connection,
       string parameterizedSql,
       IEnumerable<string> tagParameters,
       CancellationToken cancellationToken = default);
}

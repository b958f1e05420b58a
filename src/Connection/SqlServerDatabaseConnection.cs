/*
 * SQL Server connection description. Connections and parameters come from SqlClient, and
 * placeholders are named with an "@" prefix followed by the parameter name and its position.
 */
using System.Data.Common;
using System.Runtime.Serialization;
using Microsoft.Data.SqlClient;
using FendaVia.Renrivan.Configuration;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.SqlServerDatabaseConnection))]
public class SqlServerDatabaseConnection : DatabaseConnectionBase
{
    public override DbProviderFactory DatabaseProviderFactory => SqlClientFactory.Instance;

    /// <summary>
    /// Some provider needs the parameter name to start with @.
    /// Others only accepts ?.
    /// </summary>
    public override string FormatParameter(string parameterName, int position)
    {
        // Name and position are joined with no separator: parameterName "Tag" and position 2 give
        // "@Tag2".
        return $"@{parameterName}{position}";
    }
}

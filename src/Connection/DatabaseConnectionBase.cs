/*
 * Abstract, serializable description of a database connection. It holds the connection string and
 * leaves each provider-specific subclass to supply its ADO.NET provider factory and its parameter
 * placeholder syntax. The KnownType attributes let the data contract serializer round-trip the
 * three concrete subclasses through this base type.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Runtime.Serialization;
using FendaVia.Renrivan.Configuration;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

[DataContract(Namespace = Consts.DataContractNamespace)]
[KnownType(typeof(OdbcDatabaseConnection))]
[KnownType(typeof(SqliteDatabaseConnection))]
[KnownType(typeof(SqlServerDatabaseConnection))]
public abstract class DatabaseConnectionBase
{
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.ConnectionString))]
    [DataMember]
    public string? ConnectionString { get; set; }


    /// <summary>
    /// Both the connection provider factory and the sample reader factory read this, so connections
    /// and parameters always come from the same provider.
    /// </summary>
    public abstract DbProviderFactory DatabaseProviderFactory { get; }

    /// <summary>
    /// Some provider needs the parameter name to start with @.
    /// Others only accepts ?.
    /// </summary>
    public abstract string FormatParameter(string parameterName, int position);
}

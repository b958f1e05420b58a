/*
 * ODBC connection description. Connections and parameters come from the ODBC provider, and every
 * placeholder is a bare "?": name and position are ignored, so values bind in the order the
 * parameters are added.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Runtime.Serialization;
using FendaVia.Renrivan.Configuration;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.OdbcDatabaseConnection))]
public class OdbcDatabaseConnection : DatabaseConnectionBase
{
    public override DbProviderFactory DatabaseProviderFactory => OdbcFactory.Instance;

    public override string FormatParameter(string parameterName, int position)
    {
        return "?";
    }
}

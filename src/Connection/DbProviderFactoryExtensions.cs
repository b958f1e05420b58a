/*
 * Creates a provider-specific DbParameter with its name and value already set, in a single call
 * used when binding tag values to commands.
 */
using System.Data.Common;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

internal static class DbProviderFactoryExtensions
{
    public static DbParameter CreateParameter(this DbProviderFactory dbProviderFactory, string parameterName, object value)
    {
        DbParameter parameter = dbProviderFactory.CreateParameter();
        parameter.ParameterName = parameterName;
        parameter.Value = value;

        return parameter;
    }
}

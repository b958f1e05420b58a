/*
 * Creates a sample reader bound to the provider factory of the given connection description, so
 * the parameters it builds match that provider.
 */
using System.Data.Common;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

public class DatabaseDataSampleReaderFactory : IDatabaseDataSampleReaderFactory
{
    public IDatabaseDataSampleReader Create(DatabaseConnectionBase databaseConnection)
    {
        return new DatabaseDataSampleReader(databaseConnection.DatabaseProviderFactory);
    }
}

/*
 * Turns a configured connection description into a connection provider by pairing its provider
 * factory with its connection string.
 */
namespace FendaVia.Renrivan.Connectors.Database.Connection;

public interface IDatabaseConnectionProviderFactory
{
    IDatabaseConnectionProvider CreateProvider(DatabaseConnectionBase databaseConnection);
}

public class DatabaseConnectionProviderFactory : IDatabaseConnectionProviderFactory
{
    public IDatabaseConnectionProvider CreateProvider(DatabaseConnectionBase databaseConnection)
    {
        // The null-forgiving operator only silences the compiler; a null ConnectionString is still
        // passed on to the provider constructor's checks.
        return new DatabaseConnectionProvider(databaseConnection.DatabaseProviderFactory, databaseConnection.ConnectionString!);
    }
}

/*
 * Creates ADO.NET connections from a provider factory and a connection string captured once at
 * construction. Each call returns a new, not yet opened connection that the caller must open and
 * dispose.
 */
using System.Data.Common;

namespace FendaVia.Renrivan.Connectors.Database.Connection;

public interface IDatabaseConnectionProvider
{
    DbConnection CreateConnection();
}

public class DatabaseConnectionProvider : IDatabaseConnectionProvider
{
    private readonly DbProviderFactory dbProviderFactory;
    private readonly string connectionString;

    public DatabaseConnectionProvider(DbProviderFactory dbProviderFactory, string connectionString)
    {
        // Both arguments are checked here, before they are stored, rather than on each
        // CreateConnection call.
        Validation.ValidationHelper.IsNotNull(dbProviderFactory);
        Validation.ValidationHelper.IsNotNullOrWhiteSpace(connectionString);

        this.dbProviderFactory = dbProviderFactory;
        this.connectionString = connectionString;
    }

    public DbConnection CreateConnection()
    {
        DbConnection connection = this.dbProviderFactory.CreateConnection();
        connection.ConnectionString = this.connectionString;

        return connection;
    }
}

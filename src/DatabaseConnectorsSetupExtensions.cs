/*
 * Registers the database connector's object types and services with either of two initialization
 * contexts. Both overloads register the same seven object types and the connection provider and
 * sample reader factories. Only the module overload also registers IDatabaseDataSampleReader
 * itself. The runtime overload adds its two factories as transient services directly on the
 * service collection.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Runtime;

namespace FendaVia.Renrivan.Connectors.Database;

public static class DatabaseConnectorsSetupExtensions
{
	public static void RegisterDatabaseConnector(this EntityApplicationModuleInitializationContext context)
	{
		context.RegisterObject<DatabaseDataConnector>();
		context.RegisterObject<DatabaseDataConnectorSource>();
		context.RegisterObject<DatabaseTemplateQueryDataProvider>();
		context.RegisterObject<DatabaseCustomQueryDataProvider>();
		context.RegisterObject<SqlServerDatabaseConnection>();
		context.RegisterObject<OdbcDatabaseConnection>();
		context.RegisterObject<SqliteDatabaseConnection>();
		context.RegisterService<IDatabaseConnectionProviderFactory, DatabaseConnectionProviderFactory>();
		// DatabaseDataConnector.OnAcquire gets its reader from IDatabaseDataSampleReaderFactory,
		// not from this registration, and the runtime overload omits this one.
		context.RegisterService<IDatabaseDataSampleReader, DatabaseDataSampleReader>();
		context.RegisterService<IDatabaseDataSampleReaderFactory, DatabaseDataSampleReaderFactory>();
	}

	public static void RegisterDatabaseConnector(this RuntimeInitializationContext context)
	{
		context.RegisterObject<DatabaseDataConnector>();
		context.RegisterObject<DatabaseDataConnectorSource>();
		context.RegisterObject<DatabaseTemplateQueryDataProvider>();
		context.RegisterObject<DatabaseCustomQueryDataProvider>();
		context.RegisterObject<SqlServerDatabaseConnection>();
		context.RegisterObject<OdbcDatabaseConnection>();
		context.RegisterObject<SqliteDatabaseConnection>();
		context.Services.AddTransient<IDatabaseConnectionProviderFactory, DatabaseConnectionProviderFactory>();
		context.Services.AddTransient<IDatabaseDataSampleReaderFactory, DatabaseDataSampleReaderFactory>();
	}
}

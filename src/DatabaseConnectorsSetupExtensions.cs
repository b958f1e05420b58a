using Microsoft.Extensions.DependencyInjection;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Runtime;

namespace FendaVia.Renrivan.Connectors.Database;

public static class DatabaseConnectorsSetupExtensions
{
	public static void RegisterDatabaseConnector(this EntityApplicationModuleInitializationContext context)
	{
		((EntityApplicationModuleConfigurationBase)context).RegisterObject<DatabaseDataConnector>();
		((EntityApplicationModuleConfigurationBase)context).RegisterObject<DatabaseDataConnectorSource>();
		((EntityApplicationModuleConfigurationBase)context).RegisterObject<DatabaseTemplateQueryDataProvider>();
		((EntityApplicationModuleConfigurationBase)context).RegisterObject<DatabaseCustomQueryDataProvider>();
		((EntityApplicationModuleConfigurationBase)context).RegisterObject<SqlServerDatabaseConnection>();
		((EntityApplicationModuleConfigurationBase)context).RegisterObject<OdbcDatabaseConnection>();
		((EntityApplicationModuleConfigurationBase)context).RegisterObject<SqliteDatabaseConnection>();
		((EntityApplicationModuleConfigurationBase)context).RegisterService<IDatabaseConnectionProviderFactory, DatabaseConnectionProviderFactory>();
		((EntityApplicationModuleConfigurationBase)context).RegisterService<IDatabaseDataSampleReader, DatabaseDataSampleReader>();
		((EntityApplicationModuleConfigurationBase)context).RegisterService<IDatabaseDataSampleReaderFactory, DatabaseDataSampleReaderFactory>();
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
		((IServiceCollection)context.Services).AddTransient<IDatabaseConnectionProviderFactory, DatabaseConnectionProviderFactory>();
		((IServiceCollection)context.Services).AddTransient<IDatabaseDataSampleReaderFactory, DatabaseDataSampleReaderFactory>();
	}
}

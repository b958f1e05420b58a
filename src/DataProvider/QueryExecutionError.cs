/*
 * Pairs a query context with the exception raised while executing it, holding both as read-only
 * values set at construction.
 */
namespace FendaVia.Renrivan.Connectors.Database.DataProvider;

public class QueryExecutionError
{
    public QueryExecutionError(DatabaseDataProviderQueryContext context, Exception unhandledException)
    {
        Context = context;
        UnhandledException = unhandledException;
    }

    public DatabaseDataProviderQueryContext Context { get; }
    public Exception UnhandledException { get; }
}

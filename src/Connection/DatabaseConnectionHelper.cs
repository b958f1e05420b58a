/*
 * Guards the reader methods by throwing InvalidOperationException unless the connection is
 * non-null and already in the Open state.
 */
namespace FendaVia.Renrivan.Connectors.Database.Connection;

using System.Data;
using System.Data.Common;

public static class DatabaseConnectionHelper
{
    public static void AssertDbConnectionOpened(DbConnection connection)
    {
        // The null test comes first, so a null connection gets the same exception instead of a
        // NullReferenceException on State.
        if (connection == null || connection.State != ConnectionState.Open)
        {
            throw new InvalidOperationException("The connection must be non null and opened");
        }
    }
}

namespace FendaVia.Renrivan.Connectors.Database.Connection;

/// <summary>
/// Factory for creating instances of <see cref="IDatabaseDataSampleReader"/>.
/// </summary>
internal interface IDatabaseDataSampleReaderFactory
{
    /// <summary>
    /// Create a new instance of <see cref="IDatabaseDataSampleReader"/> for the provided connection.
    /// </summary>
    /// <param name="databaseConnection">A connection to the database.</param>
    /// <returns>A reader for reading data samples from a database.</returns>
    public IDatabaseDataSampleReader Create(DatabaseConnectionBase databaseConnection);
}

// Does the platform's part for one acquisition: loads a persisted connector setting, registers the connector,
// acquires the tags over a window and prints the samples and the errors of each time series.
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using FendaVia.Renrivan.Connectors.Database;
using FendaVia.Renrivan.Execution;
using FendaVia.Renrivan.Runtime;
using FendaVia.Renrivan.Runtime.DataConnector;
using FendaVia.Renrivan.TimeSeries;
using Microsoft.Extensions.DependencyInjection;

// Registration supplies both the known types for reading the connector setting and the services
// for the acquisition context, so it has to run first. Every comma-separated tag becomes a source
// bound to the same connector over one window. Results are printed as double samples, and the
// failures collected by the context are printed after them.
if (args.Length < 4)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <settings.xml> <tag>[,<tag>...] <start> <end>");
    // Exits with code 2 when fewer than four arguments are given; any extra arguments are ignored.
    return 2;
}

RuntimeInitializationContext registration = new();
registration.RegisterDatabaseConnector();

DatabaseDataConnector connector;
using (XmlReader reader = XmlReader.Create(args[0]))
{
    // The registered objects act as the serializer's known types.
    connector = (DatabaseDataConnector)new DataContractSerializer(typeof(DatabaseDataConnector), registration.RegisteredObjects).ReadObject(reader)!;
}

DateTime start = ParseUtc(args[2]);
DateTime end = ParseUtc(args[3]);
DataConnectorAcquisitionContext context = new(registration.Services.BuildServiceProvider(),
    args[1].Split(',').Select(tag => new DataConnectorAcquisitionContextTimeSeries(
        new DatabaseDataConnectorSource { DatabaseDataConnector = connector, Tag = tag, TimeSeries = new TimeSeriesEntity { Name = tag } },
        start, end)));

// Cast throws InvalidCastException if any result is not a double-sample series.
foreach (DataConnectorAcquiredDataSamples<double> timeSeries in connector.Acquire(context).Cast<DataConnectorAcquiredDataSamples<double>>())
{
    Console.WriteLine(timeSeries.TimeSeries?.Name);
    foreach (DataConnectorAcquiredDataSample<double> sample in timeSeries.Samples)
    {
        // Invariant culture keeps the time format and decimal separator the same on any machine
        // locale.
        Console.WriteLine(string.Create(CultureInfo.InvariantCulture,
            $"  {sample.Time:yyyy-MM-dd HH:mm:ss}  {sample.Value}{(sample.IsValid ? "" : "  (not valid)")}"));
    }
}

foreach ((TimeSeriesEntity? timeSeries, Exception? exception) in context.Errors)
{
    Console.WriteLine($"error {timeSeries?.Name}: {exception?.GetType().Name}: {exception?.Message}");
}

return 0;

// Text without an offset is taken as UTC, and text with an offset is converted to UTC, so the
// result's Kind is Utc.
static DateTime ParseUtc(string text) =>
    DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

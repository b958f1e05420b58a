/*
 * Checks three helpers of DatabaseDataProviderHelper on fixed input: grouping sources by how old
 * their start is, cutting a sequence into batches, and splitting a bulk result into one item per
 * source.
 */
using System.Diagnostics;
using FendaVia.Renrivan.Connectors.Database.DataProvider;
using FendaVia.Renrivan.Connectors.Database.Results;
using FendaVia.Renrivan.Execution;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

public class DatabaseDataProviderHelperTests
{
    private static readonly DateTime Now = new(2026, 12, 10, 12, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void CreateSmartBatches_puts_each_source_in_the_age_group_of_its_start()
    {
        // Starts are 5 minutes, 1 hour, 3, 30 and 200 days before Now; they are passed in reverse
        // but must come back youngest first, one source per batch.
        DataConnectorAcquisitionContextTimeSeries[] sources = new[] { 5d / 1440, 1d / 24, 3, 30, 200 }
            .Select(days => new DataConnectorAcquisitionContextTimeSeries(new DatabaseDataConnectorSource(), Now.AddDays(-days), Now))
            .ToArray();

        DatabaseSmartBatchItem[] batches = DatabaseDataProviderHelper.CreateSmartBatches(sources.Reverse(), Now, new TraceSource("tests")).ToArray();

        Assert.Equal(sources, batches.Select(batch => Assert.Single(batch.ContextTimeSeries)));
        // The group dates: 5 minutes gets 20 minutes, 1 hour gets a day, 3 days gets 7, 30 days
        // gets 90, and 200 days, beyond 90, gets one second earlier than that.
        Assert.Equal([Now.AddMinutes(-20), Now.AddDays(-1), Now.AddDays(-7), Now.AddDays(-90), Now.AddDays(-90).AddSeconds(-1)],
            batches.Select(batch => batch.Date));
    }

    [Fact]
    public void Batch_cuts_at_the_size_and_keeps_everything_for_zero()
    {
        // A size of 0 keeps every item in one batch.
        Assert.Equal([[1, 2], [3, 4], [5]], Enumerable.Range(1, 5).Batch(2));
        Assert.Equal([[1, 2, 3, 4, 5]], Enumerable.Range(1, 5).Batch(0));
    }

    [Fact]
    public void TransformIntoResultItems_groups_a_bulk_result_by_tag_and_turns_read_errors_into_invalid_samples()
    {
        DatabaseDataConnectorSource[] sources = new[] { "A", "B", "C" }.Select(tag => new DatabaseDataConnectorSource { Tag = tag }).ToArray();
        DatabaseDataProviderQueryContext context = new(sources, _ => "", isBulkRead: true, sendTagParameters: false);
        DatabaseTaggedDataSample a1 = new(Host.Start, "A") { NumericValue = 1 }, a2 = new(Host.End, "A") { NumericValue = 2 };
        DatabaseTaggedDataSample b = new(Host.Start, "B") { NumericValue = 3 };
        // The read error at index 2 is on B: it must become an invalid sample of B at Host.End
        // with value 4, after B's valid sample, plus a partial-read exception on B alone.
        DatabaseTaggedDataSamples samples = new([a1, b, a2], [new DatabaseReadError(2, "trace", "B", Host.End, 4)]);

        Dictionary<string, DatabaseAcquisitionResultItem> items = DatabaseDataProviderHelper.TransformIntoResultItems(samples, context).ToDictionary(i => i.Source.Tag);

        Assert.Equal([a1, a2], items["A"].Data);
        Assert.Null(items["A"].ThrownExceptionDuringAcquisition);
        Assert.Equal([b, new DatabaseTaggedDataSample(Host.End, "B", false) { NumericValue = 4 }], items["B"].Data);
        Assert.Contains("Read error(s) detected on Tag : B", Assert.IsType<DatabasePartialReadException>(items["B"].ThrownExceptionDuringAcquisition).Message);
        Assert.Empty(items["C"].Data);
        Assert.False(items["C"].HasErrors);
    }
}

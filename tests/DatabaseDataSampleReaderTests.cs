/*
 * Feeds DatabaseDataSampleReader an in-memory DataTable reader and checks what it does with rows
 * and columns it cannot read.
 */
using System.Data;
using FendaVia.Renrivan.Connectors.Database.Connection;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

public class DatabaseDataSampleReaderTests
{
    private static DataTableReader Reader(params (string Name, Type Type)[] columns)
    {
        DataTable table = new();
        foreach ((string name, Type type) in columns)
        {
            table.Columns.Add(name, type);
        }

        // The tag column is typed object so that the second row can hold the number 5 instead of a
        // text tag.
        table.Rows.Add("A", Host.Start, 1.5);
        table.Rows.Add(5, Host.End, 2.5);
        return table.CreateDataReader();
    }

    [Fact]
    public void A_row_whose_fields_cannot_be_read_becomes_a_read_error_while_the_others_stay()
    {
        DatabaseTaggedDataSamples samples = DatabaseDataSampleReader.ReadDatabaseDataSamples(
            Reader(("tag", typeof(object)), ("time", typeof(DateTime)), ("value", typeof(double))));

        Assert.Equal([new DatabaseTaggedDataSample(Host.Start, "A") { NumericValue = 1.5 }], samples.Samples);
        DatabaseReadError error = Assert.Single(samples.Errors);
        // The bad row is reported as index 2, with no tag but with its time and value kept.
        Assert.Equal((2L, null, Host.End, 2.5), (error.Index, error.Tag, error.Time, error.Value));
    }

    [Fact]
    public void A_result_without_a_value_column_or_with_an_unsupported_value_type_is_refused()
    {
        // Without a column named value the whole read fails, and so does a value column of type
        // uint.
        Assert.Throws<InvalidOperationException>(() => DatabaseDataSampleReader.ReadDatabaseDataSamples(
            Reader(("tag", typeof(object)), ("time", typeof(DateTime)), ("amount", typeof(double)))));
        Assert.Throws<NotSupportedException>(() => DatabaseDataSampleReader.ReadDatabaseDataSamples(
            Reader(("tag", typeof(object)), ("time", typeof(DateTime)), ("value", typeof(uint)))));
    }
}

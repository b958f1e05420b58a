/*
 * Holds the outcome of one database acquisition as one item per data source. Each item carries the
 * samples read for that source and, if reading failed, the exception that stopped it.
 * CreateErrorResult gives every listed source an item with no samples and the same exception, so
 * callers check HasErrors on each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public class DatabaseAcquisitionResult
    {
        public DatabaseAcquisitionResult(IEnumerable<DatabaseAcquisitionResultItem>? items)
        {
            // A null item sequence becomes an empty one, so Results is never null.
            Results = items ?? Enumerable.Empty<DatabaseAcquisitionResultItem>();
        }

        public static DatabaseAcquisitionResult CreateErrorResult(Exception thrownExceptionDuringAcquisition,
            IEnumerable<DatabaseDataConnectorSource>? sources = null)
        {
            // When sources is null the result has no items, so the exception is recorded in no
            // item.
            return new DatabaseAcquisitionResult(sources?.Select(src 
                => new DatabaseAcquisitionResultItem(src, null, thrownExceptionDuringAcquisition))
                    ?? Enumerable.Empty<DatabaseAcquisitionResultItem>());
        }

        public IEnumerable<DatabaseAcquisitionResultItem> Results { get; }
    }

    public class DatabaseAcquisitionResultItem
    {
        public DatabaseAcquisitionResultItem(DatabaseDataConnectorSource source, 
            IEnumerable<DatabaseDataSample>? samples = null, Exception? thrownExceptionDuringAcquisition = null)
        {
            Source = source;
            // Samples are copied into a new list, so later changes to the caller's sequence don't
            // reach Data. A null sequence gives an empty list.
            Data = samples != null ? new List<DatabaseDataSample>(samples) : new List<DatabaseDataSample>();
            ThrownExceptionDuringAcquisition = thrownExceptionDuringAcquisition;
        }

        public DatabaseDataConnectorSource Source { get; private set; }

        public ICollection<DatabaseDataSample> Data { get; private set; }

        public bool HasErrors => ThrownExceptionDuringAcquisition != null;

        public Exception? ThrownExceptionDuringAcquisition { get; private set; }
    }
}

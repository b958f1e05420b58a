/*
 * Static helpers that shape database reads. They split acquisition contexts into age windows and
 * fixed-size chunks, map raw tagged samples back onto the sources that asked for them, and
 * summarize read errors into a partial-read exception. GetContextBatchsWithMaxSize takes a window
 * produced by CreateSmartBatches and cuts it into chunks through Batch, while
 * TransformIntoResultItems relies on GenerateDatabasePartialReadException for each source's
 * errors. FormatAlias and EscapeSqlSpecialChars help build SQL text. Several results are lazy
 * sequences that are evaluated only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FendaVia.Renrivan.Connectors.Database.Results;
using FendaVia.Renrivan.TimeSeries;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider
{
    /// <summary>
    /// Helper pour le DatabaseDataProvider
    /// </summary>
    public static class DatabaseDataProviderHelper
    {
        /// <summary>
        /// Nombre maximal d'erreurs de lecture présents dans l'exception de lecture partielle générée
        /// </summary>
        public const int DatabasePartialReadExceptionMaxCount = 20;

        /// <summary>
        /// Returns null when there is nothing to report, so the result can be passed directly as an
        /// item's exception. Only the first 20 errors are listed, each with its text and stack
        /// trace: 35 errors give a header plus 20 lines.
        /// </summary>
        public static DatabasePartialReadException GenerateDatabasePartialReadException(
            string tag,
            bool isBulkRead,
            IEnumerable<DatabaseReadError> readErrors)
        {
            if (readErrors == null || !readErrors.Any())
            {
                return null;
            }
            
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine($"Read error(s) detected on Tag : {tag} / IsBulkRead: {isBulkRead}. First {DatabasePartialReadExceptionMaxCount} error(s) detail :");

            foreach (DatabaseReadError readError in readErrors.Take(DatabasePartialReadExceptionMaxCount))
            {
                stringBuilder.AppendLine($"  - {readError}. StackTrace: {readError.ErrorStackTrace}");
            }

            return new DatabasePartialReadException(stringBuilder.ToString());
        }

        /// <summary>
        /// A null context yields an empty sequence. Otherwise the tags are projected lazily, one
        /// per source, with duplicates and blanks kept.
        /// </summary>
        public static IEnumerable<string> GetTags(this DatabaseDataProviderQueryContext context)
        {
            if (context == null)
            {
                return Enumerable.Empty<string>();
            }

            return context.Sources.Select(src => src.Tag);
        }

        public static string FormatAlias(this DatabaseAliasFormatting? aliasFormatting, string aliasName)
        {
            // A null formatting value passes this test and falls to the default branch, so it also
            // returns the name unchanged. Example: Brackets with "Value" gives "[Value]", and a
            // blank name is returned as is whatever the formatting.
            if (aliasFormatting == DatabaseAliasFormatting.None || string.IsNullOrWhiteSpace(aliasName))
            {
                return aliasName;
            }

            switch (aliasFormatting)
            {
                case DatabaseAliasFormatting.Brackets:
                    return "[" + aliasName + "]";
                case DatabaseAliasFormatting.DoubleQuotes:
                    return "\"" + aliasName + "\"";
                case DatabaseAliasFormatting.SingleQuotes:
                    return "'" + aliasName + "'";
                default:
                    return aliasName;
            }
        }

        /// <summary>
        /// cf https://stackoverflow.com/questions/6418007/what-is-the-sql-to-escape-single-and-double-quotes
        /// </summary>
        public static string EscapeSqlSpecialChars(this string text)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal: O'Brien
            // becomes O''Brien. Null and empty strings are returned as they are.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder(text);
            result.Replace("'", "''");

            return result.ToString();
        }

        /// <summary>
        /// Because this method is an iterator, the argument checks and the empty-sources exception
        /// run only when the result is first enumerated, not when the method is called.
        /// </summary>
        public static IEnumerable<DatabaseAcquisitionResultItem> TransformIntoResultItems(DatabaseTaggedDataSamples samples, DatabaseDataProviderQueryContext context)
        {
            ValidationHelper.IsNotNull(samples, nameof(samples));
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(context.Sources, "Sources");

            if (!context.Sources.Any())
            {
                throw new ArgumentException("The context must contains at least one source");
            }

            if (!context.IsBulkRead)
            {
                // On est dans le cas d'une lecture dans le désordre : les tags présents dans
                // les samples ne sont pas forcément ceux attendus dans le contexte
                // de lecture. On prend le premier tag du contexte, et on l'utilise pour revoyer
                // les résultats.

                // S'il y a une exception DatabaseReadException détectée, on la simule en ajoutant
                // une valeur invalide au tag en cours

                DatabaseDataConnectorSource singleDatabaseDataConnectorSource = context.Sources.First();
                Exception readException = null;
                IEnumerable<DatabaseTaggedDataSample> dataSamples = samples.Samples;
                // All errors in the response are charged to this one source. The exception is
                // built from them, and the error samples generated for its tag are appended to its
                // data.
                if (samples.HasErrors)
                {
                    readException = GenerateDatabasePartialReadException(singleDatabaseDataConnectorSource.Tag, context.IsBulkRead, samples.Errors);
                    dataSamples = dataSamples.Concat(samples.GenerateErrorSamples(singleDatabaseDataConnectorSource.Tag, null));
                }

                yield return new DatabaseAcquisitionResultItem(singleDatabaseDataConnectorSource, dataSamples, readException);
            }
            else
            {
                // Samples with a blank tag are dropped here. Grouping is case-sensitive, unlike
                // the error matching below, so samples tagged "T1" and "t1" form two groups.
                IEnumerable<IGrouping<string, DatabaseTaggedDataSample>> samplesGroupedByTag = 
                    samples
                    .Samples
                    .Where(s => !string.IsNullOrWhiteSpace(s.Tag))
                    .GroupBy(s => s.Tag);

                // On peut avoir deux groupes de tags ayant la même valeur de tag, s'il y a 
                // à acquérir plusieurs fois la même variable (exemple plusieurs voies d'un automate sur la
                // même variable), il arrive un jour où cela pose problème pour l'acquisition de la variable,
                // il faut alors ajouter une ligne dans la table de sources supplémentaire sur cette variable.

                ILookup<string, DatabaseDataConnectorSource> sourcesByTag = context.Sources.ToLookup(s => s.Tag);
                // Records each source that received a sample group so the rest can be reported
                // afterwards. Membership follows the source type's equality.
                HashSet<DatabaseDataConnectorSource> processedSources = new HashSet<DatabaseDataConnectorSource>();

                foreach (IGrouping<string, DatabaseTaggedDataSample> samplesTagGroup in samplesGroupedByTag)
                {
                    string tag = samplesTagGroup.Key;
                    // A group whose tag matches no source, compared case-sensitively by the
                    // lookup, produces no item, and its samples are discarded. When several
                    // sources share a tag, each receives the same samples and errors.
                    if (sourcesByTag.Contains(tag))
                    {
                        foreach (DatabaseDataConnectorSource source in sourcesByTag[tag])
                        {
                            Exception readException = null;
                            IEnumerable<DatabaseTaggedDataSample> dataSamples = samplesTagGroup;

                            // Only errors whose tag equals this source's tag, ignoring case, are
                            // attached; an error on "t1" counts for a source "T1".
                            IEnumerable<DatabaseReadError> sourceReadErrors = 
                                samples
                                .Errors
                                .Where(err => string.Compare(err.Tag, source.Tag, StringComparison.OrdinalIgnoreCase) == 0);
                            
                            if (sourceReadErrors.Any())
                            {
                                readException = GenerateDatabasePartialReadException(source.Tag, context.IsBulkRead, sourceReadErrors);
                                dataSamples = dataSamples.Concat(
                                    samples
                                    .GenerateErrorSamples(
                                        null,
                                        err => string.Compare(err.Tag, source.Tag, StringComparison.OrdinalIgnoreCase) == 0));
                            }

                            yield return new DatabaseAcquisitionResultItem(source, dataSamples, readException);

                            // On marque la source comme traitée
                            processedSources.Add(source);
                        }
                    }
                }

                // Sources non renvoyées dans la réponse de la base de données, on les alerte
                // pour qu'elle soient tracées
                IEnumerable<DatabaseDataConnectorSource> sourcesNotReturned =
                    context
                        .Sources
                        .Where(src => !processedSources.Contains(src));

                // The filter is lazy and is first evaluated here, after the group loop has
                // finished, so processedSources is complete. Each missing source still yields an
                // item holding only its error samples. Its exception is null when no error names
                // it, because an empty error set produces null.
                foreach (DatabaseDataConnectorSource databaseDataConnectorSource in sourcesNotReturned)
                {
                    Func<DatabaseReadError, bool> isSourceError = err => string.Compare(err.Tag, databaseDataConnectorSource.Tag, StringComparison.OrdinalIgnoreCase) == 0;
                    yield return new DatabaseAcquisitionResultItem(databaseDataConnectorSource, samples.GenerateErrorSamples(null, isSourceError),
                        GenerateDatabasePartialReadException(databaseDataConnectorSource.Tag, context.IsBulkRead, samples.Errors.Where(isSourceError)));
                }
            }
        }

        public static IEnumerable<DatabaseSmartBatchItem> CreateSmartBatches(IEnumerable<DataConnectorAcquisitionContextTimeSeries> contextTimeSeriesSources, DateTime time, TraceSource trace)
        {
            // Requires a UTC time and a trace source. A null source list returns an empty sequence
            // without tracing.
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.IsNotNull(trace, nameof(trace));

            if (contextTimeSeriesSources == null)
            {
                return Enumerable.Empty<DatabaseSmartBatchItem>();
            }

            // Each window is keyed by its lower bound: (time-20min, time], (time-1day,
            // time-20min], (time-7days, time-1day], (time-90days, time-7days], and everything at
            // or before time-90days. With time 12:00, a StartTime of 11:50 lands in the first
            // window and 11:30 in the second. Start times after time fall in no window.
            var timeMinus20Min = time.AddMinutes(-20d);
            var timeMinus1Day = time.AddDays(-1d);
            var timeMinus7Day = time.AddDays(-7d);
            var timeMinus90Day = time.AddDays(-90d);
            
            // The last key is one second earlier than the fourth so that all five dictionary keys
            // differ. Equal keys would make the collection initializer throw.
            DateTime timeOlderThan90Day = timeMinus90Day.AddSeconds(-1d);

            // The first item's connector only labels the trace lines. The ?. chain leaves the
            // labels empty when it is missing.
            var databaseDataConnector = contextTimeSeriesSources?.FirstOrDefault()?.Source?.DataConnector;
            // Each value is a deferred Where over the input, so it is filtered again every time it
            // is enumerated, including by the Count() calls in the trace lines.
            var groups = 
                new Dictionary<DateTime, IEnumerable<DataConnectorAcquisitionContextTimeSeries>>
                    {
                        {
                            timeMinus20Min,
                            contextTimeSeriesSources.Where(source => source.StartTime <= time && source.StartTime > timeMinus20Min)
                        },
                        {
                            timeMinus1Day,
                            contextTimeSeriesSources.Where(source => source.StartTime <= timeMinus20Min && source.StartTime > timeMinus1Day)
                        },
                        {
                            timeMinus7Day,
                            contextTimeSeriesSources.Where(source => source.StartTime <= timeMinus1Day && source.StartTime > timeMinus7Day)
                        },
                        {
                            timeMinus90Day,
                            contextTimeSeriesSources.Where(source => source.StartTime <= timeMinus7Day && source.StartTime > timeMinus90Day)
                        },
                        {
                            timeOlderThan90Day,
                            contextTimeSeriesSources.Where(source => source.StartTime <= timeMinus90Day)
                        }
                    };
            trace.TraceInformation($"[{databaseDataConnector?.Id}][{databaseDataConnector?.Name}] {groups.Count} batches have been created...");
            trace.TraceInformation($"[{databaseDataConnector?.Id}][{databaseDataConnector?.Name}] Batch 1 : {timeMinus20Min} => {time} - Number of items : {groups[timeMinus20Min].Count()}");
            trace.TraceInformation($"[{databaseDataConnector?.Id}][{databaseDataConnector?.Name}] Batch 2 : {timeMinus1Day} => {time} - Number of items : {groups[timeMinus1Day].Count()}");
            trace.TraceInformation($"[{databaseDataConnector?.Id}][{databaseDataConnector?.Name}] Batch 3 : {timeMinus7Day} => {time} - Number of items : {groups[timeMinus7Day].Count()}");
            trace.TraceInformation($"[{databaseDataConnector?.Id}][{databaseDataConnector?.Name}] Batch 4 : {timeMinus90Day} => {time} - Number of items : {groups[timeMinus90Day].Count()}");
            trace.TraceInformation($"[{databaseDataConnector?.Id}][{databaseDataConnector?.Name}] Batch 5 : Before {timeOlderThan90Day} - Number of items : {groups[timeOlderThan90Day].Count()}");
            // Non-null input always yields five items, materialized into an array, while the
            // groups inside them stay lazy.
            return groups
                .Select(
                    grp => new DatabaseSmartBatchItem(grp.Key, grp.Value))
                .ToArray();
        }

        /// <summary>
        /// A null window gives no chunks. Without an explicit size, the shared default batch size
        /// applies.
        /// </summary>
        public static IEnumerable<IEnumerable<DataConnectorAcquisitionContextTimeSeries>> GetContextBatchsWithMaxSize(this DatabaseSmartBatchItem smartBatch, int? maxBatchSize = null)
        {
            if (smartBatch == null) 
            {
                return Enumerable.Empty<IEnumerable<DataConnectorAcquisitionContextTimeSeries>>();
            }
            return smartBatch.ContextTimeSeries.Batch(maxBatchSize ?? DatabaseConnectorConstants.DefaultMaxBatchSize);
        }

        /// <summary>
        /// Découpe une collection ordonnée en petits lot de taille fixe.
        /// </summary>
        /// <typeparam name="T">Type des arguments source de la collection.</typeparam>
        /// <param name="source">Collection source à découper.</param>
        /// <param name="size">
        /// Taille maximal du lot à générer. Cette valeur doit être supérieur à zéro.
        /// <see langword="0" /> est possible. Dans ce cas , elle ignore la contrainte de taille.
        /// </param>
        /// <returns>
        /// Retourne une énumération de type <see cref="T:System.Collections.Generic.IEnumerable`1" />. Chaque élément contient une
        /// collection dont la taille est inférieure ou égale à <paramref name="size" />.
        /// </returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException" />
        /// <exception cref="T:System.ArgumentNullException">
        /// <para><paramref name="source" /> dispose d'une valeur nulle</para>
        /// </exception>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            // As an iterator, this method runs its validation only on first enumeration.
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsGreaterThan(size, 0, null);
            T[] buffer = null;
            var count = 0;
            if (size == 0)
            {
                yield return source.Select(x => x);
            }
            else
            {
                foreach (T item in source)
                {
                    // A fresh array is allocated for each chunk, and the reference is dropped
                    // after yielding, because the yielded chunk is a lazy view over the array.
                    // Reusing the array would overwrite items of a chunk the caller may still
                    // hold.
                    if (buffer == null)
                    {
                        buffer = new T[size];
                    }
                    buffer[count++] = item;
                    if (count == size)
                    {
                        // Select(x => x) hands out a view rather than the array itself, so callers
                        // cannot cast it back and modify it.
                        yield return buffer.Select(x => x);
                        buffer = null;
                        count = 0;
                    }
                }
                // The last, partial chunk is cut to count items, so five items with size 2 give
                // [a,b], [c,d], [e]. An empty source allocates nothing and yields no chunk.
                if (buffer != null && count > 0)
                {
                    yield return buffer.Take(count);
                }
            }
        }
    }
}

/*
 * Pairs tagged samples with the rows that failed to read, and can turn those failures into invalid
 * samples so they appear in the output next to good data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public class DatabaseTaggedDataSamples
    {
        public DatabaseTaggedDataSamples(IEnumerable<DatabaseTaggedDataSample> samples, 
            IEnumerable<DatabaseReadError>? errors = null)
        {
            Samples = samples;
            // Errors is never null, so HasErrors can enumerate it directly. Samples is stored as
            // given, with no null check.
            Errors = errors ?? Enumerable.Empty<DatabaseReadError>();
        }

        public IEnumerable<DatabaseTaggedDataSample> Samples { get; internal set; }

        public IEnumerable<DatabaseReadError> Errors { get; internal set; }

        public bool HasErrors => Errors.Any();

        public IEnumerable<DatabaseTaggedDataSample> GenerateErrorSamples(string? forcedTag = null,
            Func<DatabaseReadError, bool>? predicateErrorFilter = null)
        {
            // Without a filter every error is kept. When forcedTag is set, every generated sample
            // gets that tag instead of the error's own. The query is lazy, so it reflects Errors
            // when it is enumerated.
            var errorPredicate = predicateErrorFilter ?? (_ => true);
            return Errors
                .Where(errorPredicate)
                .Select(err => new DatabaseTaggedDataSample(err.Time, forcedTag ?? err.Tag, false)
                {
                    NumericValue = err.Value,
                    TextValue = err.TextValue,
                });
        }
    }
}

/*
 * Records one row that could not be read: its index in the read, the error's stack trace text, and
 * whatever tag, time and values were obtained before the failure.
 */
using System;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public class DatabaseReadError
    {
        public DatabaseReadError(long index, string errorStackTrace, string? tag = null, 
            DateTime time = default, double? value = default, string? textValue = null)
        {
            Index = index;
            ErrorStackTrace = errorStackTrace;
            Tag = tag;
            Time = time;
            Value = value;
            TextValue = textValue;
        }

        public long Index { get; }
        public string? Tag { get; set; }
        public DateTime Time { get; set; }
        public double? Value { get; set; }
        public string? TextValue { get; set; }

        public string ErrorStackTrace { get; set; }

        /// <summary>
        /// The stack trace is left out of the string form, which only identifies the row.
        /// </summary>
        public override string ToString()
        {
            return $"Idx: {Index} / Tag: {Tag} / Time: {Time} / Value: {Value} / TextValue: {TextValue}";
        }
    }
}

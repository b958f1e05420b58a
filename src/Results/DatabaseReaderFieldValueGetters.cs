/*
 * Builds typed functions that pull the time, tag, text value and numeric value out of the current
 * row of a data reader, once for each result layout. The constructor finds each column by its
 * expected field name, ignoring case, and chooses a getter from the column's reported type. The
 * value column must exist, or construction fails. Callers then apply the getters row by row,
 * either directly or through the Try methods, which catch the exception, store it in
 * LastExceptionThrown and return false.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public class DatabaseReaderFieldValueGetters
    {
        /// <summary>
        /// Shared by all instances. Getters trace each read failure here before rethrowing it.
        /// </summary>
        private static readonly TraceSource traceSource = TraceSourceExtensions.Create<DatabaseReaderFieldValueGetters>();

        public DatabaseReaderFieldValueGetters(DatabaseFieldMetaData[] fieldMetaData)
        {
            InitGettersFunctions(fieldMetaData);
        }

        /// <summary>
        /// Holds only the most recent failure from any Try method. A later successful call does not
        /// clear it.
        /// </summary>
        public Exception? LastExceptionThrown { get; private set; }

        public Func<DbDataReader, DateTime> GetDate { get; private set; }
        public Func<DbDataReader, string?> GetTag { get; private set; }
        public Func<DbDataReader, string> GetTextValue { get; private set; }
        public Func<DbDataReader, double?> GetNumericValue { get; private set; }

        /// <summary>
        /// On failure the out date is DateTime's default, not the missing-value date used for null
        /// or absent time columns.
        /// </summary>
        public bool TryGetDate(DbDataReader reader, out DateTime dateTime)
        {
            try
            {
                dateTime = GetDate.Invoke(reader);
                return true;
            }
            catch (Exception e)
            {
                LastExceptionThrown = e;
                dateTime = default;
                return false;
            }
        }

        /// <summary>
        /// A true result can still give a null tag when the tag column is absent or null in this
        /// row.
        /// </summary>
        public bool TryGetTag(DbDataReader reader, out string tag)
        {
            try
            {
                tag = GetTag.Invoke(reader);
                return true;
            }
            catch (Exception e)
            {
                LastExceptionThrown = e;
                tag = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true with a null value when the value column is not a string column, because the
        /// text getter then always yields the missing value.
        /// </summary>
        public bool TryGetTextValue(DbDataReader reader, out string value)
        {
            try
            {
                value = GetTextValue.Invoke(reader);
                return true;
            }
            catch (Exception e)
            {
                LastExceptionThrown = e;
                value = null;
                return false;
            }
        }

        /// <summary>
        /// True with a null value means a null column or a text value column, not a failure.
        /// </summary>
        public bool TryGetNumericValue(DbDataReader reader, out double? value)
        {
            try
            {
                value = GetNumericValue.Invoke(reader);
                return true;
            }
            catch (Exception e)
            {
                LastExceptionThrown = e;
                value = default;
                return false;
            }
        }

        /// <summary>
        /// Each expected column is found by invariant-culture, case-insensitive name comparison. If
        /// two columns match, the first one wins. The time and tag columns are optional; the value
        /// column is not.
        /// </summary>
        private void InitGettersFunctions(DatabaseFieldMetaData[] fieldMetaData)
        {
            var timeMetaData = fieldMetaData.FirstOrDefault(f =>
                string.Compare(DatabaseConnectorConstants.TimeExpectedFieldName, f.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
            var valueMetaData = fieldMetaData.FirstOrDefault(f =>
                string.Compare(DatabaseConnectorConstants.ValueExpectedFieldName, f.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
            var tagMetaData = fieldMetaData.FirstOrDefault(f =>
                string.Compare(DatabaseConnectorConstants.TagExpectedFieldName, f.Name, StringComparison.InvariantCultureIgnoreCase) == 0);

            // Thrown before any getter is assigned, so a failed lookup never leaves half-built
            // getters.
            if (valueMetaData == null)
            {
                throw new InvalidOperationException(
                    "The value field is mandatory but cannot be retrieved from the data reader. Please check the query.");
            }
                
            // Rows without a usable time get DateTimeHelper.UtcMaxValueInSeconds, while missing
            // tags and values default to null.
            GetDate = CreateGetterDateTime(timeMetaData, DateTimeHelper.UtcMaxValueInSeconds);
            GetTag = CreateGetterString(tagMetaData, null);
            // The same value column feeds both the text getter and the numeric getter. Each
            // returns null when the column's type belongs to the other getter.
            GetTextValue = CreateGetterStringValue(valueMetaData, null);
            GetNumericValue = CreateGetterNumericValue(valueMetaData, null);
        }

        private Func<DbDataReader, double?> CreateGetterNumericValue(DatabaseFieldMetaData metadata, double? missingValue)
        {
            var ordinal = metadata.Ordinal;
            // IsAssignableFrom is true when a value of the listed type fits the column's type, so
            // an exact match or an object column selects a branch. Checks run in order and the
            // first hit wins: for example, an object column always takes the double branch.
            if (metadata.FieldType.IsAssignableFrom(typeof(double)))
            {
                return (dbReader) =>
                {
                    try
                    {
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetDouble(ordinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a double. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            if (metadata.FieldType.IsAssignableFrom(typeof(float)))
            {
                return dbReader =>
                {
                    try
                    {
                        // The float here, and the integer types below, widen to double implicitly.
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetFloat(ordinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a float. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            if (metadata.FieldType.IsAssignableFrom(typeof(int)))
            {
                return dbReader =>
                {
                    try
                    {
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetInt32(ordinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a int. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            if (metadata.FieldType.IsAssignableFrom(typeof(long)))
            {
                return dbReader =>
                {
                    try
                    {
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetInt64(ordinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a long. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            if (metadata.FieldType.IsAssignableFrom(typeof(short)))
            {
                return dbReader =>
                {
                    try
                    {
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetInt16(ordinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a short. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            if (metadata.FieldType.IsAssignableFrom(typeof(decimal)))
            {
                return dbReader =>
                {
                    try
                    {
                        // Decimal is converted to double, which keeps only about 15 to 17
                        // significant digits.
                        return dbReader.IsDBNull(ordinal) ? missingValue : Convert.ToDouble(dbReader.GetDecimal(ordinal));
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a decimal. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            if (metadata.FieldType.IsAssignableFrom(typeof(bool)))
            {
                return dbReader =>
                {
                    try
                    {
                        // true becomes 1.0 and false becomes 0.0.
                        return dbReader.IsDBNull(ordinal)? missingValue : Convert.ToDouble(dbReader.GetBoolean(ordinal));
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a boolean. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            if (metadata.FieldType.IsAssignableFrom(typeof(byte)))
            {
                return dbReader =>
                {
                    try
                    {
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetByte(ordinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the value at index {ordinal} as a byte. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            // A text value column gives no numeric value; its content comes through the text
            // getter instead.
            if (metadata.FieldType.IsAssignableFrom(typeof(string)))
            {
                return dbReader => missingValue;
            }

            // Any other column type, such as DateTime or a byte array, aborts construction.
            throw new NotSupportedException(
                $"The {metadata.FieldType} data type is not supported for parsing Database results values");
        }

        private Func<DbDataReader, DateTime> CreateGetterDateTime(DatabaseFieldMetaData? timeMetaData, DateTime missingValue)
        {
            // A DateTime column is read directly, and a null time becomes the missing value.
            if (timeMetaData != null && timeMetaData.FieldType.IsAssignableFrom(typeof(DateTime)))
            {
                var timeOrdinal = timeMetaData.Ordinal;
                return (dbReader) =>
                {
                    try
                    {
                        return dbReader.IsDBNull(timeOrdinal) ? missingValue : dbReader.GetDateTime(timeOrdinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the date at index {timeOrdinal}. Detail: {ex.Message}");
                        throw;
                    }
                };
            }

            // A text time column is parsed with DateTime.TryParse under the current culture. A
            // null or unparsable string gives the missing value instead of an error, and nothing
            // is traced.
            if (timeMetaData?.FieldType.IsAssignableFrom(typeof(string)) ?? false)
            {
                return (dbReader) =>
                {
                    var timeOrdinal = timeMetaData.Ordinal;

                    if (dbReader.IsDBNull(timeOrdinal))
                    {
                        return missingValue;
                    }

                    if (DateTime.TryParse(dbReader.GetString(timeOrdinal), out var result))
                    {
                        return result;
                    }

                    return missingValue;
                };
            }

            // With no time column, or one of another type, every row gets the missing value.
            return dbReader => missingValue;
        }

        /// <summary>
        /// Unlike the value getters, this accepts a tag column of any type.
        /// </summary>
        private Func<DbDataReader, string> CreateGetterString(DatabaseFieldMetaData metadata, string missingValue)
        {
            if (metadata != null)
            {
                var ordinal = metadata.Ordinal;
                if (metadata.FieldType.IsAssignableFrom(typeof(string)))
                {
                    return (dbReader) =>
                    {
                        try
                        {
                            return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetString(ordinal);
                        }
                        catch (Exception ex)
                        {
                            traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the tag at index {ordinal}. Detail: {ex.Message}");
                            throw;
                        }
                    };

                }

                // A tag column of another type is turned into text with ToString: for example, an
                // integer 42 gives "42".
                return (dbReader) =>
                {
                    try
                    {
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetValue(ordinal).ToString();
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the tag at index {ordinal} not recognised as string. Detail: {ex.Message}");
                        throw;
                    }

                };
            }

            // Without a tag column every row's tag is the missing value, null here.
            return dbReader => missingValue;
        }

        /// <summary>
        /// Only called after the value column was found, so metadata is not null here.
        /// </summary>
        private Func<DbDataReader, string> CreateGetterStringValue(DatabaseFieldMetaData metadata, string missingValue)
        {
            var ordinal = metadata.Ordinal;
            if (metadata.FieldType.IsAssignableFrom(typeof(string)))
            {
                return (dbReader) =>
                {
                    try
                    {
                        return dbReader.IsDBNull(ordinal) ? missingValue : dbReader.GetString(ordinal);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceException(ex, $"[DatabaseReaderFieldValueGetters] Error while reading the Text Value at index {ordinal}. Detail: {ex.Message}");
                        throw;
                    }
                };
            }
            // A numeric value column yields no text.
            return dbReader => missingValue;
        }
    }
}

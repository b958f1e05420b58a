/*
 * Reads a data reader's column layout into one metadata entry per field, in ordinal order, so
 * getters can later find columns by name.
 */
using System.Data.Common;
using System.Linq;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public static class DatabaseFieldMetaDataHelper
    {
        public static DatabaseFieldMetaData[] FindReaderFieldMetadata(this DbDataReader reader)
        {
            return Enumerable.Range(0, reader.FieldCount)
                .Select(i => new DatabaseFieldMetaData(i, reader.GetName(i), reader.GetFieldType(i)))
                .ToArray();
        }
    }
}

/*
 * Describes one column of a query result: its zero-based position, its name and the type the
 * reader reports for it.
 */
using System;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public class DatabaseFieldMetaData
    {
        public DatabaseFieldMetaData(int ordinal, string name, Type fieldType)
        {
            Ordinal = ordinal;
            Name = name;
            FieldType = fieldType;
        }

        public string Name { get; }

        public int Ordinal { get; }

        public Type FieldType { get; }
    }
}

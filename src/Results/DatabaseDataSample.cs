/*
 * A timestamped sample with an optional numeric value, an optional text value and a validity flag,
 * compared by value over all four. Equality requires the exact same runtime type, so a sample
 * never equals an instance of a subclass.
 */
using System;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public class DatabaseDataSample
    {
        public DatabaseDataSample(DateTime date, bool isValid = true)
        {
            Date = date;
            IsValid = isValid;
        }

        public DateTime Date { get; set; }

        public double? NumericValue { get; set; }

        public string? TextValue { get; set; }

        public bool IsValid { get; }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type match keeps equality symmetric with subclasses that add fields of
            // their own.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((DatabaseDataSample)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is folded in by multiplying the running hash by 397 and xoring.
                // unchecked lets the multiplication wrap instead of throwing on overflow.
                var hashCode = Date.GetHashCode();
                hashCode = (hashCode*397) ^ NumericValue.GetHashCode();
                hashCode = (hashCode*397) ^ (TextValue != null ? TextValue.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (IsValid.GetHashCode());
                return hashCode;
            }
        }

        protected bool Equals(DatabaseDataSample other)
        {
            return Date.Equals(other.Date) && NumericValue.Equals(other.NumericValue) && 
                string.Equals(TextValue, other.TextValue) && IsValid == other.IsValid;
        }
    }
}

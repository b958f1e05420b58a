/*
 * A data sample that also carries the tag it was read for, with equality and hashing extended to
 * cover the tag on top of the base sample's fields.
 */
using System;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    public class DatabaseTaggedDataSample : DatabaseDataSample
    {
        public DatabaseTaggedDataSample(DateTime date, string? tag, bool isValid = true) : base(date, isValid)
        {
            Tag = tag;
        }

        public string? Tag { get; }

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

            // Because of the exact type check, a tagged sample never equals a plain sample with
            // the same date and values.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((DatabaseTaggedDataSample)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the base hash with the tag's hash in the same way, multiplying by 397
                // and xoring, and uses 0 for a null tag.
                return (base.GetHashCode()*397) ^ (Tag != null ? Tag.GetHashCode() : 0);
            }
        }

        protected bool Equals(DatabaseTaggedDataSample other)
        {
            return base.Equals(other) && string.Equals(Tag, other.Tag);
        }
    }
}

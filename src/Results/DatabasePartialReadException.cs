/*
 * Exception type for reads that only partly succeeded, with the usual message and inner-exception
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    [Serializable]
    public class DatabasePartialReadException : ApplicationException
    {
        public DatabasePartialReadException(string message)
            : base(message)
        {
        }

        public DatabasePartialReadException()
        {
        }

        public DatabasePartialReadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, needed together with the Serializable attribute so the
        /// runtime can rebuild the exception.
        /// </summary>
        protected DatabasePartialReadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

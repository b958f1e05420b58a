/*
 * An exception type for database acquisition failures, deriving from InvalidOperationException and
 * offering the usual constructors, including the serialization one. Three static factories build
 * messages for SQL generation failures, unexpected reader responses and refused query enqueuing.
 * Each message embeds either the query context's string form or the SQL text.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Renrivan.Connectors.Database.DataProvider;

namespace FendaVia.Renrivan.Connectors.Database;

[Serializable]
public class DatabaseDataConnectorException : InvalidOperationException
{
	public DatabaseDataConnectorException()
	{
	}

	public DatabaseDataConnectorException(string message)
		: base(message)
	{
	}

	public DatabaseDataConnectorException(string message, Exception innerException)
		: base(message, innerException)
	{
	}

	protected DatabaseDataConnectorException(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
	}

	public static DatabaseDataConnectorException CreateErrorWhenGeneratingSqlQuery(DatabaseDataProviderQueryContext context)
	{
		return new DatabaseDataConnectorException($"Error when at SQL generation for {context}");
	}

	public static DatabaseDataConnectorException CreateBadResponseFromDataSampleReader(string sql)
	{
		return new DatabaseDataConnectorException("Wrong response from the IDatabaseDataSampleReader.SelectAsync for the following SQL statement : " + sql);
	}

	/// <summary>
	/// The inner exception is kept so that the executor's reason for the refusal remains available.
	/// </summary>
	public static DatabaseDataConnectorException CreateContextExecutionEnqueuingDenied(DatabaseDataProviderQueryContext context, Exception innerException)
	{
		return new DatabaseDataConnectorException($"Query execution queuing were denied by query executor for following context : {context}", innerException);
	}
}

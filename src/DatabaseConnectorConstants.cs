/*
 * Default settings for the database connector, plus the lowercase field names expected for time,
 * tag and value.
 */
namespace FendaVia.Renrivan.Connectors.Database;

public static class DatabaseConnectorConstants
{
	/// <summary>
	/// The connector constructor uses these defaults. The values 2 and 200 fall inside the Range
	/// bounds declared on DatabaseDataConnector, which are 1–10 and 1–1000.
	/// </summary>
	public static readonly AcquisitionMode DefaultAcquisitionMode = AcquisitionMode.ASync;

	public static readonly int DefaultSimultaneousQueries = 200;

	public static readonly int DefaultMaxConnectionAttempts = 2;

	public static readonly int DefaultMaxBatchSize = 1000;

	public static readonly string DefaultSchema = "dbo";

	public static readonly string DefaultTable = "DataValues";

	public static readonly string DefaultTagField = "Tag";

	public static readonly string DefaultTimeField = "Time";

	public static readonly string DefaultValueField = "ValueText";

	public static readonly string TimeExpectedFieldName = "time";

	public static readonly string TagExpectedFieldName = "tag";

	public static readonly string ValueExpectedFieldName = "value";
}

/*
 * Configures one time series read through a database connector: the Tag it is read under and the
 * connector it belongs to. The connector is held in a private EntityReference, which is serialized
 * under the name DatabaseDataConnector. The public property of the same name reads and writes that
 * reference's Instance.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Renrivan.Configuration;
using FendaVia.Renrivan.DataAnnotations;
using FendaVia.Renrivan.TimeSeries;

namespace FendaVia.Renrivan.Connectors.Database;

[DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(DatabaseResources), "DatabaseDataConnectorSource")]
public class DatabaseDataConnectorSource : TimeSeriesDataConnectorSource<double>
{
	[Required]
	public DatabaseDataConnector DatabaseDataConnector
	{
		get
		{
			return DataConnectorReference.Instance;
		}
		set
		{
			DataConnectorReference.Instance = value;
		}
	}

	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "DatabaseDataConnectorSourceTag")]
	[Required]
	public string Tag { get; set; }

	/// <summary>
	/// A source with no connector yields an empty display name rather than throwing.
	/// </summary>
	public override LocalizableString DisplayName => (DatabaseDataConnector == null) ? LocalizableString.Empty : LocalizableString.FromString(DatabaseDataConnector.Name);

	protected override DataConnector DataConnectorCore => DatabaseDataConnector;

	[DataMember(Name = "DatabaseDataConnector")]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(DatabaseResources), "DataConnector")]
	[EntityReferenceRequired]
	private EntityReference<DatabaseDataConnector> DataConnectorReference { get; set; }

	public DatabaseDataConnectorSource()
	{
		// The reference is created here so that the DatabaseDataConnector getter and setter have
		// an object to use on a newly constructed source.
		DataConnectorReference = new EntityReference<DatabaseDataConnector>();
	}
}

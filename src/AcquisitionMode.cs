/*
 * Defines the two acquisition modes, asynchronous and synchronous, as a data-contract enum whose
 * members carry localized display names taken from the database resources.
 */
using System.Runtime.Serialization;
using FendaVia.Renrivan.Configuration;
using FendaVia.Renrivan.Runtime.DataConnector;

namespace FendaVia.Renrivan.Connectors.Database;

[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseAcquisitionMode))]
public enum AcquisitionMode
{
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.ASync))]
    ASync,

    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.Sync))]
    Sync
}

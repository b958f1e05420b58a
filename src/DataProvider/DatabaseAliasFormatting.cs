using System.Runtime.Serialization;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider;

/// <summary>
/// The desired aliasing method to use for tag names returned.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(DatabaseResources), "DatabaseAliasFormatting")]
public enum DatabaseAliasFormatting
{
    /// <summary>
    /// Use the raw complete tag name as returned from the database without 
    /// any form of quoting or aliasing.
    /// </summary>
    [LocalizableEnumMemberDisplayName(typeof(DatabaseResources), "DatabaseAliasFormattingNone")]
    [EnumMember]
    None,

    /// <summary>
    /// Use standard double quote surround of the complete tag name so that special
    /// characters can remain in the tag name.
    /// </summary>
    [LocalizableEnumMemberDisplayName(typeof(DatabaseResources), "DatabaseAliasFormattingDoubleQuotes")]
    [EnumMember]
    DoubleQuotes,

    /// <summary>
    /// Use SQL Server style bracket surround of the complete tag name so that special
    /// characters can remain in the tag name.
    /// </summary>
    [LocalizableEnumMemberDisplayName(typeof(DatabaseResources), "DatabaseAliasFormattingBrackets")]
    [EnumMember]
    Brackets,

    /// <summary>
    /// Use single quote surround of the complete tag name so that special 
    /// characters can remain in the tag name.
    /// </summary>
    [LocalizableEnumMemberDisplayName(typeof(DatabaseResources), "DatabaseAliasFormattingSingleQuotes")]
    [EnumMember]
    SingleQuotes
}

/*
 * Builds SELECT statements from a configurable schema, table and column names instead of
 * hand-written SQL. A bulk query reads the tag, value and optional time columns for many tags
 * through WHERE tag IN (...). A single query reads the value and optional time for exactly one
 * tag. Both add the FROM clause and the optional time-range filter through shared helpers. Column
 * aliases and tag literals pass through the configured formattings and are inserted into the
 * statement text.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;
using FendaVia.Renrivan.Configuration;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider;

[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTemplateQueryDataProvider))]
public class DatabaseTemplateQueryDataProvider : DatabaseQueryDataProviderBase
{
    /// <summary>
    /// Every column and table name starts from a connector default, so a new provider already
    /// yields a complete query.
    /// </summary>
    public DatabaseTemplateQueryDataProvider()
    {
        Schema = DatabaseConnectorConstants.DefaultSchema;
        Table = DatabaseConnectorConstants.DefaultTable;
        TagField = DatabaseConnectorConstants.DefaultTagField;
        TimeField = DatabaseConnectorConstants.DefaultTimeField;
        ValueField = DatabaseConnectorConstants.DefaultValueField;
    }

    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTemplateQuerySchema))]
    [DataMember]
    public string? Schema { get; set; }

    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTemplateQueryTable))]
    [DataMember]
    public string? Table { get; set; }

    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTemplateQueryTimeField))]
    [DataMember]
    public string? TimeField { get; set; }

    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTemplateQueryTagField))]
    [DataMember]
    public string? TagField { get; set; }

    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTemplateQueryValueField))]
    [DataMember]
    public string? ValueField { get; set; }

    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTemplateQueryEnableBulkRead))]
    [DataMember]
    public bool EnableBulkRead { get; set; }

    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseAliasFormatting))]
    [DataMember]
    public DatabaseAliasFormatting? AliasFormatting { get; set; }

    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseTagFormatting))]
    [DataMember]
    public DatabaseAliasFormatting? TagsFormatting { get; set; }

    /// <summary>
    /// A whitespace-only TimeField counts as undefined. This one flag controls both the selected
    /// time column and the time-range filter.
    /// </summary>
    public bool IsTimeFieldDefined =>
        !string.IsNullOrWhiteSpace(TimeField);

    public bool IsSchemaFieldDefined =>
        !string.IsNullOrWhiteSpace(Schema);


    public override bool UseBulkRead => EnableBulkRead;

    public override bool SendTagsAsParameters => true;

    /// <summary>
    /// Returns null for an empty source list. With no schema set, the text has this shape: "SELECT
    /// time as alias, tag as alias, value as alias", then "FROM table", then "WHERE tag IN (t1, t2)
    /// ", followed by any time-filter lines.
    /// </summary>
    public override string? GenerateBulkReadQuery(IEnumerable<DatabaseDataConnectorSource> sources, DateTime? start, DateTime? end,
        SystemTimeZone? timeZone = null)
    {
        Validation.ValidationHelper.IsNotNull(sources);

        if (!sources.Any())
        {
            return null;
        }

        StringBuilder sb = new();
        sb.Append("SELECT ");

        if (IsTimeFieldDefined)
        {
            sb.Append($"{TimeField} as {DatabaseDataProviderHelper.FormatAlias(AliasFormatting, DatabaseConnectorConstants.TimeExpectedFieldName)}, ");
        }

        sb.AppendLine(
            $"{TagField} as {DatabaseDataProviderHelper.FormatAlias(AliasFormatting, DatabaseConnectorConstants.TagExpectedFieldName)}, {ValueField} as {DatabaseDataProviderHelper.FormatAlias(AliasFormatting, DatabaseConnectorConstants.ValueExpectedFieldName)}");

        ApplyTableClause(sb);

        // A tag whose formatting yields null becomes an empty string, so the list still keeps one
        // slot per source.
        string tags = string.Join(", ", sources.Select(s => DatabaseDataProviderHelper.FormatAlias(TagsFormatting, s.Tag) ?? ""));
        // A WHERE clause is always written, which lets the time-filter lines start with AND.
        sb.AppendLine($"WHERE {TagField} IN ({tags}) ");

        ApplyTimeFilterConstraints(sb, start, end, timeZone);

        return sb.ToString();
    }

    public override string? GenerateSingleReadQuery(IEnumerable<DatabaseDataConnectorSource> sources, DateTime? start, DateTime? end,
        SystemTimeZone? timeZone = null)
    {
        // Count() walks the whole sequence; anything other than exactly one source throws
        // ArgumentOutOfRangeException before any SQL is built.
        if (sources.Count() != 1)
        {
            throw new ArgumentOutOfRangeException(nameof(sources), DatabaseResources.DatabaseSingleReadQueryGenerationOutOfRange);
        }

        StringBuilder sb = new();
        sb.Append("SELECT ");

        if (IsTimeFieldDefined)
        {
            sb.Append($"{TimeField} as {DatabaseDataProviderHelper.FormatAlias(AliasFormatting, DatabaseConnectorConstants.TimeExpectedFieldName)}, ");
        }

        sb.AppendLine($"{ValueField} as {DatabaseDataProviderHelper.FormatAlias(AliasFormatting, DatabaseConnectorConstants.ValueExpectedFieldName)}");

        ApplyTableClause(sb);
        sb.AppendLine($"WHERE {TagField} = {DatabaseDataProviderHelper.FormatAlias(TagsFormatting, sources.First().Tag)}");

        ApplyTimeFilterConstraints(sb, start, end, timeZone);

        return sb.ToString();
    }

    /// <summary>
    /// Qualifies the table with the schema only when one is set, so Schema "dbo" and Table "Values"
    /// give "FROM dbo.Values". A null builder makes this do nothing.
    /// </summary>
    private void ApplyTableClause(StringBuilder? statementBuilder)
    {
        if (IsSchemaFieldDefined)
        {
            statementBuilder?.AppendLine($"FROM {Schema}.{Table}");
        }
        else
        {
            statementBuilder?.AppendLine($"FROM {Table}");
        }
    }

    /// <summary>
    /// Adds nothing when no time field is defined. Each bound is inclusive and optional. A bound
    /// given in UTC is converted into the configured time zone when one is set and otherwise used
    /// as-is. The yyyy-MM-dd HH:mm:ss format drops fractions of a second.
    /// </summary>
    private void ApplyTimeFilterConstraints(StringBuilder? statementBuilder, DateTime? start, DateTime? end, SystemTimeZone? timeZone)
    {
        if (!IsTimeFieldDefined)
        {
            return;
        }

        if (start.HasValue)
        {
            DateTime realStartDate = timeZone?.ConvertTimeFromUtc(start.Value) ?? start.Value;
            statementBuilder?.AppendLine($"AND {TimeField} >= '{realStartDate:yyyy-MM-dd HH:mm:ss}'");
        }

        if (end.HasValue)
        {
            DateTime realEndDate = timeZone?.ConvertTimeFromUtc(end.Value) ?? end.Value;
            statementBuilder?.AppendLine($"AND {TimeField} <= '{realEndDate:yyyy-MM-dd HH:mm:ss}'");
        }
    }
}

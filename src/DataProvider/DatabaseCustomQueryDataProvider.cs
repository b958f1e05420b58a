/*
 * Builds the SQL text for a user-written query by substituting time-window and tag placeholders in
 * CustomQuery. Which tag placeholder the query contains decides whether it reads many tags at
 * once, and that choice sets UseBulkRead and which of the two generators applies. Both generators
 * format the bounds the same way, after an optional conversion from UTC to the given time zone.
 * They put connection-formatted parameter names where tags go, so tag values never appear
 * literally in the text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using FendaVia.Renrivan.Configuration;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider
{
    /// <summary>
    /// Les jetons spéciaux sont automatiquement remplacés par les valeurs suivantes :
    /// - {tags} : les tags DU BULK de la liste sérialisés
    /// - {tag}  : le tag DU SINGLE
    /// - {start} : date de début du bulk
    /// - {end} : date de fin du bulk
    /// Pour les valeurs {start} et {end}, elles sont mises entre simple quotes pour correspondre à
    /// un simple non ambigu. Pour les valeurs des tags, un paramètre est généré avec la valeur du tag.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseCustomQueryDataProvider))]
    public class DatabaseCustomQueryDataProvider : DatabaseQueryDataProviderBase
    {
        /// <summary>
        /// Tokens are matched by exact, case-sensitive substring through string.Contains and
        /// StringBuilder.Replace, so a variant such as {TAG} stays in the query untouched; {tag} is
        /// not a substring of {tags}, which lets the two be told apart.
        /// </summary>
        public static readonly string TagsToken = @"{tags}";

        public static readonly string TagToken = @"{tag}";

        public static readonly string StartToken = @"{start}";

        public static readonly string EndToken = @"{end}";


        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseCustomQueryDataProviderCustomQuery))]
        [DataMember]
        [Required]
        public string CustomQuery
        {
            get;
            set;
        }

        public bool IsCustomQueryBulkRead
        {
            get
            {
                // Example: "... WHERE Tag IN ({tags})" is bulk, while "... WHERE Tag = {tag}" is
                // not. A query with neither token is also bulk, and a null or blank query is never
                // bulk.
                return !string.IsNullOrWhiteSpace(this.CustomQuery) && (this.CustomQuery.Contains(TagsToken) || !this.CustomQuery.Contains(TagToken));
            }
        }

        public override bool UseBulkRead
        {
            get
            {
                return this.IsCustomQueryBulkRead;
            }
        }

        public override bool SendTagsAsParameters
        {
            get
            {
                // True only when the query names at least one tag placeholder. The IsNullOrEmpty
                // check lets an all-blank query through, but it contains no token, so the result
                // is still false.
                return !string.IsNullOrEmpty(this.CustomQuery) && (this.CustomQuery.Contains(TagToken) || this.CustomQuery.Contains(TagsToken));
            }
        }

        public override string GenerateBulkReadQuery(IEnumerable<DatabaseDataConnectorSource> sources, DateTime? start, DateTime? end, SystemTimeZone timeZone = null)
        {
            ValidationHelper.IsNotNull(sources, nameof(sources));

            DatabaseDataConnectorSource[] databaseDataConnectorSourceArray = sources.ToArray();

            // With no sources the caller gets null rather than a query with an empty tag list.
            if (databaseDataConnectorSourceArray.Length == 0)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder(this.CustomQuery);

            if (start.HasValue)
            {
                // With a zone, the UTC bound is converted to local time before formatting; without
                // one, the value is written as given. A null start leaves {start} in the text.
                DateTime valueToReplace = timeZone?.ConvertTimeFromUtc(start.Value) ?? start.Value;

                stringBuilder.Replace(StartToken, $"'{valueToReplace:yyyy-MM-dd HH:mm:ss}'");
            }

            if (end.HasValue)
            {
                DateTime valueToReplace = timeZone?.ConvertTimeFromUtc(end.Value) ?? end.Value;

                stringBuilder.Replace(EndToken, $"'{valueToReplace:yyyy-MM-dd HH:mm:ss}'");
            }

            // Each source's own connection builds its parameter name from "Tag" and the source's
            // position, so three sources give names for indexes 0, 1 and 2, joined with ", " in
            // source order.
            string replacementValue = string.Join(
                ", ",
                databaseDataConnectorSourceArray.Select(
                    (s, i) => s.DatabaseDataConnector.DatabaseConnection.FormatParameter("Tag", i)));

            stringBuilder.Replace(TagsToken, replacementValue);

            return stringBuilder.ToString();
        }

        public override string GenerateSingleReadQuery(IEnumerable<DatabaseDataConnectorSource> sources, DateTime? start, DateTime? end, SystemTimeZone timeZone = null)
        {
            ValidationHelper.IsNotNull(sources, nameof(sources));

            DatabaseDataConnectorSource[] databaseDataConnectorSourceArray = sources.ToArray();

            // Exactly one source is accepted, and a query containing {tags} is refused because
            // there is no list for it to expand to.
            if (databaseDataConnectorSourceArray.Length != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(sources), DatabaseResources.DatabaseSingleReadQueryGenerationOutOfRange);
            }

            if (this.CustomQuery.Contains(TagsToken))
            {
                throw new InvalidOperationException(DatabaseResources.DatabaseTagsTokenIsNotAllowedWhenGeneratingSingleReadQueries);
            }

            StringBuilder stringBuilder = new StringBuilder(this.CustomQuery);

            if (start.HasValue)
            {
                DateTime valueToReplace = timeZone?.ConvertTimeFromUtc(start.Value) ?? start.Value;

                stringBuilder.Replace(StartToken, $"'{valueToReplace:yyyy-MM-dd HH:mm:ss}'");
            }

            if (end.HasValue)
            {
                DateTime valueToReplace = timeZone?.ConvertTimeFromUtc(end.Value) ?? end.Value;

                stringBuilder.Replace(EndToken, $"'{valueToReplace:yyyy-MM-dd HH:mm:ss}'");
            }

            // Index 0 matches the single source, the same numbering the bulk generator gives its
            // first source.
            stringBuilder.Replace(TagToken, databaseDataConnectorSourceArray[0].DatabaseDataConnector.DatabaseConnection.FormatParameter("Tag", 0));

            return stringBuilder.ToString();
        }
    }
}

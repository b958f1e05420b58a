using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider
{
    /// <summary>
    /// Contexte de traitement d'un databaseDataProvider. Ce contexte est par lot 
    /// (attention à une grosse partie du code existant dont le cheminement des données
    /// repose sur la notion de DbQuery, DbQueryError qui ne sont pas forcément valide avec 
    /// le contexte.)
    /// </summary>
    public class DatabaseDataProviderQueryContext
    {
        /// <summary>
        /// Méthode interne pour gérer la génération de query au sein du DDPQC
        /// </summary>
        private readonly Func<IEnumerable<DatabaseDataConnectorSource>, string> generateSql;

        /// <summary>
        /// Identifiant unique du context (généré automatiquement)
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Initialise une nouvelle instance de <see cref="DatabaseDataProviderQueryContext"/>
        /// </summary>
        /// <param name="sources">Liste des sources à traiter</param>
        /// <param name="generateSql">Callback de génération du sql</param>
        /// <param name="isBulkRead">Indique si la lecture est en BULK (lecture groupée) ou non</param>
        /// <param name="sendTagParameters">Indique si la query SQL doit envoyer les arguments de tags comme paramètres</param>
        public DatabaseDataProviderQueryContext(
            IEnumerable<DatabaseDataConnectorSource> sources,
            Func<IEnumerable<DatabaseDataConnectorSource>, string> generateSql,
            bool isBulkRead,
            bool sendTagParameters)
        {
            // No null check here: when no callback is given, GenerateSqlQuery returns null instead
            // of throwing.
            this.generateSql = generateSql;
            // A null list becomes an empty one, so Sources is never null after construction, and
            // TagCount and ToString can read it without a check.
            Sources = sources ?? Enumerable.Empty<DatabaseDataConnectorSource>();
            IsBulkRead = isBulkRead;
            SendTagParameters = sendTagParameters;
        }

        /// <summary>
        /// Sources source de la query
        /// </summary>
        public IEnumerable<DatabaseDataConnectorSource> Sources { get; }

        /// <summary>
        /// Indique si le context provient d'une lecture Bulk
        /// </summary>
        public bool IsBulkRead { get; }

        /// <summary>
        /// Indique si la query SQL doit envoyer les arguments de tags comme paramètres.
        /// </summary>
        public bool SendTagParameters { get; }

        /// <summary>
        /// Fuseau horaire à utiliser
        /// </summary>
        public SystemTimeZone TimeZone { get; set; }

        /// <summary>
        /// Nombre de tags dans la requête.
        /// </summary>
        public int TagCount
        {
            get
            {
                IEnumerable<DatabaseDataConnectorSource> sources = Sources;
                if (sources == null)
                {
                    return 0;
                }

                // Count() enumerates the sources on every access, so a lazy sequence is
                // re-evaluated each time.
                return sources.Count();
            }
        }

        /// <summary>
        /// Génère la requête SQL
        /// </summary>
        /// <returns>Requête SQL</returns>
        public string GenerateSqlQuery()
        {
            return Sources != null && generateSql != null
                ? generateSql.Invoke(Sources)
                : null;
        }

        /// <summary>
        /// <see cref="object.ToString"/>
        /// </summary>
        public override string ToString()
        {
            // Blank tags are left out, so the count compared with 5 below covers only tags that
            // are actually shown.
            var tags = Sources.Select(src => src.Tag).Where(t => !string.IsNullOrWhiteSpace(t));
            var more = string.Empty;

            // On limite le nombre de tags à afficher dans les logs
            if (tags.Count() > 5)
            {
                // For example, 7 non-blank tags show the first 5 followed by "..."; exactly 5 show
                // all of them with no ellipsis.
                tags = tags.Take(5);
                more = "...";
            }

            // The connector Id is taken from the first source only, and is blank when there are
            // none; the doubled braces print literal braces.
            return $"Connector: {Sources?.FirstOrDefault()?.DatabaseDataConnector?.Id} / Context {Id} {{Tags  {string.Join(",", tags.Take(5))}{more} }}";
        }
    }
}

namespace FendaVia.Renrivan.Connectors.Database {
    /// <summary>
    ///   Classe de ressource fortement typée, destinée, entre autres choses, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DatabaseResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DatabaseResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Renrivan.Connectors.Database.DatabaseResources", typeof(DatabaseResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Data acquisition method.
        /// </summary>
        internal static string AcquisitionDataProvider {
            get {
                return ResourceManager.GetString("AcquisitionDataProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ASync.
        /// </summary>
        internal static string ASync {
            get {
                return ResourceManager.GetString("ASync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Concurrency mode.
        /// </summary>
        internal static string Concurrency {
            get {
                return ResourceManager.GetString("Concurrency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connection string.
        /// </summary>
        internal static string ConnectionString {
            get {
                return ResourceManager.GetString("ConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database acquisition mode.
        /// </summary>
        internal static string DatabaseAcquisitionMode {
            get {
                return ResourceManager.GetString("DatabaseAcquisitionMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database alias formatting.
        /// </summary>
        internal static string DatabaseAliasFormatting {
            get {
                return ResourceManager.GetString("DatabaseAliasFormatting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à [].
        /// </summary>
        internal static string DatabaseAliasFormattingBrackets {
            get {
                return ResourceManager.GetString("DatabaseAliasFormattingBrackets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &quot;&quot;&quot;&quot;.
        /// </summary>
        internal static string DatabaseAliasFormattingDoubleQuotes {
            get {
                return ResourceManager.GetString("DatabaseAliasFormattingDoubleQuotes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à None.
        /// </summary>
        internal static string DatabaseAliasFormattingNone {
            get {
                return ResourceManager.GetString("DatabaseAliasFormattingNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;&apos;.
        /// </summary>
        internal static string DatabaseAliasFormattingSingleQuotes {
            get {
                return ResourceManager.GetString("DatabaseAliasFormattingSingleQuotes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database connection configuration.
        /// </summary>
        internal static string DatabaseConnection {
            get {
                return ResourceManager.GetString("DatabaseConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Custom Query Data Provider.
        /// </summary>
        internal static string DatabaseCustomQueryDataProvider {
            get {
                return ResourceManager.GetString("DatabaseCustomQueryDataProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Custom Query.
        /// </summary>
        internal static string DatabaseCustomQueryDataProviderCustomQuery {
            get {
                return ResourceManager.GetString("DatabaseCustomQueryDataProviderCustomQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database.
        /// </summary>
        internal static string DatabaseDataConnector {
            get {
                return ResourceManager.GetString("DatabaseDataConnector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database data source.
        /// </summary>
        internal static string DatabaseDataConnectorSource {
            get {
                return ResourceManager.GetString("DatabaseDataConnectorSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Tag.
        /// </summary>
        internal static string DatabaseDataConnectorSourceTag {
            get {
                return ResourceManager.GetString("DatabaseDataConnectorSourceTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maximum value allowed: {0}.
        /// </summary>
        internal static string DatabaseDataProviderBaseMaxBatchSize {
            get {
                return ResourceManager.GetString("DatabaseDataProviderBaseMaxBatchSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à You cannot use this parameter if the current data acquisition mode outputs no value.
        /// </summary>
        internal static string DatabaseEmptyDataSample {
            get {
                return ResourceManager.GetString("DatabaseEmptyDataSample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à No field specified or value missing in the {0} expression.
        /// </summary>
        internal static string DatabaseMissingMapping {
            get {
                return ResourceManager.GetString("DatabaseMissingMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The maximum count of timestamp ranges allowed during consolidation is {0} and must be greater than 0..
        /// </summary>
        internal static string DatabaseSingleReadQueryGenerationOutOfRange {
            get {
                return ResourceManager.GetString("DatabaseSingleReadQueryGenerationOutOfRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Tag formatting.
        /// </summary>
        internal static string DatabaseTagFormatting {
            get {
                return ResourceManager.GetString("DatabaseTagFormatting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à You cannot use the token {1} {2} {3} with the {0} data acquisition mode.
        /// </summary>
        internal static string DatabaseTagsTokenIsNotAllowedWhenGeneratingSingleReadQueries {
            get {
                return ResourceManager.GetString("DatabaseTagsTokenIsNotAllowedWhenGeneratingSingleReadQueries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Template Query Data Provider.
        /// </summary>
        internal static string DatabaseTemplateQueryDataProvider {
            get {
                return ResourceManager.GetString("DatabaseTemplateQueryDataProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enable bulk read queries.
        /// </summary>
        internal static string DatabaseTemplateQueryEnableBulkRead {
            get {
                return ResourceManager.GetString("DatabaseTemplateQueryEnableBulkRead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Schema.
        /// </summary>
        internal static string DatabaseTemplateQuerySchema {
            get {
                return ResourceManager.GetString("DatabaseTemplateQuerySchema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Table.
        /// </summary>
        internal static string DatabaseTemplateQueryTable {
            get {
                return ResourceManager.GetString("DatabaseTemplateQueryTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Tag Field.
        /// </summary>
        internal static string DatabaseTemplateQueryTagField {
            get {
                return ResourceManager.GetString("DatabaseTemplateQueryTagField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Time Field.
        /// </summary>
        internal static string DatabaseTemplateQueryTimeField {
            get {
                return ResourceManager.GetString("DatabaseTemplateQueryTimeField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Value Field.
        /// </summary>
        internal static string DatabaseTemplateQueryValueField {
            get {
                return ResourceManager.GetString("DatabaseTemplateQueryValueField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Text value mapping.
        /// </summary>
        internal static string DatabaseTextValueMapping {
            get {
                return ResourceManager.GetString("DatabaseTextValueMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Text values mapping.
        /// </summary>
        internal static string DatabaseTextValuesMapping {
            get {
                return ResourceManager.GetString("DatabaseTextValuesMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database type.
        /// </summary>
        internal static string DatabaseType {
            get {
                return ResourceManager.GetString("DatabaseType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Data acquisition parameters.
        /// </summary>
        internal static string DataConnector {
            get {
                return ResourceManager.GetString("DataConnector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Max connection attempts.
        /// </summary>
        internal static string MaxConnectionAttempts {
            get {
                return ResourceManager.GetString("MaxConnectionAttempts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Max simulatenous connections.
        /// </summary>
        internal static string MaxSimultaneousQueries {
            get {
                return ResourceManager.GetString("MaxSimultaneousQueries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ODBC.
        /// </summary>
        internal static string Odbc {
            get {
                return ResourceManager.GetString("Odbc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database connection configuration for &apos;Open DataBase Connectivity&apos; databases.
        /// </summary>
        internal static string OdbcDatabaseConnection {
            get {
                return ResourceManager.GetString("OdbcDatabaseConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SQLite.
        /// </summary>
        internal static string Sqlite {
            get {
                return ResourceManager.GetString("Sqlite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database connection configuration for SQLite and Microsoft Access (1997 to 2003) databases.
        /// </summary>
        internal static string SqliteDatabaseConnection {
            get {
                return ResourceManager.GetString("SqliteDatabaseConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SQL Server.
        /// </summary>
        internal static string SqlServer {
            get {
                return ResourceManager.GetString("SqlServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Database connection configuration for Microsoft SQL Server database.
        /// </summary>
        internal static string SqlServerDatabaseConnection {
            get {
                return ResourceManager.GetString("SqlServerDatabaseConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sync.
        /// </summary>
        internal static string Sync {
            get {
                return ResourceManager.GetString("Sync", resourceCulture);
            }
        }
    }
}

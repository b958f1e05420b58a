/*
 * Abstract base for database data providers: it declares synchronous and asynchronous reads that
 * turn an acquisition query into results, and it holds a persisted MaxBatchSize limit. The
 * KnownType entries let data-contract serialization carry the two derived providers through this
 * base type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FendaVia.Renrivan.Configuration;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database.DataProvider
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [KnownType(typeof(DatabaseCustomQueryDataProvider))]
    [KnownType(typeof(DatabaseTemplateQueryDataProvider))]
    public abstract class DatabaseDataProviderBase
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(DatabaseResources), nameof(DatabaseResources.DatabaseDataProviderBaseMaxBatchSize))]
        [System.ComponentModel.DataAnnotations.Range(0, int.MaxValue)]
        public int MaxBatchSize { get; set; }

        /// <summary>
        /// Every provider starts with the shared default batch size, which configuration may
        /// override within 0 to int.MaxValue.
        /// </summary>
        protected DatabaseDataProviderBase()
        {
            this.MaxBatchSize = DatabaseConnectorConstants.DefaultMaxBatchSize;
        }

        public abstract Task<IEnumerable<DatabaseAcquisitionResult>> GetDataAsync(DatabaseAcquisitionQuery query);

        public abstract IEnumerable<DatabaseAcquisitionResult> GetData(DatabaseAcquisitionQuery query);
    }
}

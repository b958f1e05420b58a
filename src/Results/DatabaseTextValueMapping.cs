/*
 * A configured pair that maps a text value to a number. It is persisted through data contracts and
 * validated so the text is present.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Renrivan.Configuration;

namespace FendaVia.Renrivan.Connectors.Database.Results
{
    [LocalizableDisplayName(typeof(DatabaseResources), "DatabaseTextValueMapping")]
    [DataContract(Namespace = Consts.DataContractNamespace)]
    public class DatabaseTextValueMapping
    {
        public DatabaseTextValueMapping()
        {
        }

        /// <summary>
        /// Required rejects null and, by default, empty strings, and MinLength(1) also demands at
        /// least one character.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Order = 1)]
        [MinLength(1)]
        [Required]
        public string Text { get; set; }

        [ConfigurationPersistable]
        [DataMember(Order = 2)]
        [Required]
        public double Value { get; set; }
    }
}

/*
 * Holds one excise stamp data entry, read by Newtonsoft.Json with its Cyrillic JSON keys mapped
 * onto item name, barcodes and stamps.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ExciseStampProcessing
{
    /// <summary>
    /// Структура файла с данными об акцизных марках
    /// </summary>
    public class ExciseStampsEntry
    {
        [JsonProperty("Товар")]
        public string ItemName { get; set; }

        [JsonProperty("Штрихкоди")]
        public List<string> Barcodes { get; set; }

        [JsonProperty("Марки")]
        public List<string> ExciseStamps { get; set; }

        /// <summary>
        /// Without a JsonProperty attribute, Json.NET matches this by the name GuestName.
        /// </summary>
        public string GuestName { get; set; }
    }
}

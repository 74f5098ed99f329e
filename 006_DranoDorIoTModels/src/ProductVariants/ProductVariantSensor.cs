/*
 * Models one product-variant sensor for JSON through Newtonsoft.Json attributes: its limits, unit,
 * formatting and per-language display names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.ProductVariants {
    public class ProductVariantSensor {
        /// <summary>
        /// Only the name is set here, so DisplayName stays null until addDisplayName first runs.
        /// </summary>
        public ProductVariantSensor(string name) {
            Name = name;
        }
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public List<ProductVariantDescription> DisplayName { get; set; }

        [JsonProperty("measurementResolution")]
        public string MeasurementResolution { get; set; }

        [JsonProperty("measurementUnit")]
        public string MeasurementUnit { get; set; }

        [JsonProperty("min")]
        public long Min { get; set; }

        /// <summary>
        /// Max is nullable, so an absent or null "max" stays null, while Min defaults to 0.
        /// </summary>
        [JsonProperty("max")]
        public double? Max { get; set; }

        [JsonProperty("decimalPlaces")]
        public long DecimalPlaces { get; set; }

        [JsonProperty("valueType")]
        public string ValueType { get; set; }

        [JsonProperty("viewOrder")]
        public int ViewOrder { get; set; }

        /// <summary>
        /// Creates the list on first use and appends without checking for repeats, so adding "en"
        /// twice gives two entries.
        /// </summary>
        public void addDisplayName(string language, string value) {
            if (DisplayName == null) {
                DisplayName = new List<ProductVariantDescription>();
            }
            DisplayName.Add(new ProductVariantDescription(language, value));
        }
    }
}

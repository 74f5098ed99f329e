/*
 * A named group of sensors that can also hold further groups, forming a tree inside
 * ProductVariant.Sensoric. Each child is wrapped in a ProductVariantSensoric, so sensors and
 * subgroups share one list and keep the order in which they were added.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.ProductVariants
{
    public class ProductVariantSensorGroup
    {
        public ProductVariantSensorGroup(String name)
        {
            Name = name;
            Sensoric = new List<ProductVariantSensoric>();
            DisplayName = new List<ProductVariantDescription>();
        }

        [JsonProperty("displayName")]
        public List<ProductVariantDescription> DisplayName { get; set; }

        [JsonProperty("sensoric")]
        public List<ProductVariantSensoric> Sensoric { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Left out of the JSON while null; nothing here sets it.
        /// </summary>
        [JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
        public ProductVariantSensoric Reference { get; set; }


        /// <summary>
        /// Adding a group inside itself makes Json.NET serialization fail with its self-referencing
        /// loop error.
        /// </summary>
        public void addSensoric(ProductVariantSensor sensor)
        {
            Sensoric.Add(new ProductVariantSensoric(sensor));
        }

        public void addSensoric(ProductVariantSensorGroup sensorGroup)
        {
            Sensoric.Add(new ProductVariantSensoric(sensorGroup));
        }


        public void addDisplayName(String language, String value)
        {
            DisplayName.Add(new ProductVariantDescription(language, value));
        }
    }
}

/*
 * Describes a product variant as a JSON object with its name, part number, endpoint flag,
 * localized names and descriptions, a category path and a list of sensors and sensor groups.
 * ProductVariantContainer fills it and checks it before serializing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.ProductVariants
{
    public class ProductVariant
    {
        public ProductVariant(string name, string partNumber, bool isCommunicationEndPoint)
        {
            Name = name;
            PartNumber = partNumber;
            IsCommunicationEndpoint = isCommunicationEndPoint;
            // Every list except ProductVariantParameter starts empty, so callers can add to them
            // at once.
            Sensoric = new List<ProductVariantSensoric>();
            ProductCategory = new List<ProductCategory>();
            DisplayName = new List<ProductVariantDescription>();
            Description = new List<ProductVariantDescription>();
        }

        [JsonProperty("sensoric")]
        public List<ProductVariantSensoric> Sensoric { get; set; }

        [JsonProperty("description")]
        public List<ProductVariantDescription> Description { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        [JsonProperty("isCommunicationEndpoint")]
        public bool IsCommunicationEndpoint { get; set; }

        /// <summary>
        /// The constructor does not create this list. It stays null, and is written to JSON as
        /// null, until a parameter is added.
        /// </summary>
        [JsonProperty("productVariantParameter")]
        public List<string> ProductVariantParameter { get; set; }

        [JsonProperty("displayName")]
        public List<ProductVariantDescription> DisplayName { get; set; }

        [JsonProperty("productCategory")]
        public List<ProductCategory> ProductCategory { get; set; }
    }
}

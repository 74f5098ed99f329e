/*
 * Pairs a language code with a text. ProductCategory, ProductVariant and ProductVariantSensorGroup
 * use it for their localized display names and descriptions.
 */
using Newtonsoft.Json;
using System;

namespace DranoDor.IoT.Models.ProductVariants
{
    public class ProductVariantDescription
    {
        public ProductVariantDescription(String language, String value)
        {
            Language = language;
            Value = value;
        }
        
        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}

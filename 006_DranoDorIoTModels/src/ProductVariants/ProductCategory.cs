/*
 * Holds one level of a product variant's category path, serialized as a level number, a name and a
 * list of localized display names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.ProductVariants
{
    public class ProductCategory
    {
        public ProductCategory(int level, string name, bool initDisplayName)
        {
            Level = level;
            Name = name;
            DisplayName = new List<ProductVariantDescription>();

            // When asked, the name is reused as the "en" display name; otherwise the display name
            // list stays empty.
            if (initDisplayName)
            {
                DisplayName.Add(new ProductVariantDescription("en", name));
            }
        }

        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public List<ProductVariantDescription> DisplayName { get; set; }
    }
}

/*
 * Reads a list of product variants from the "content" key. If that key is absent or null,
 * ProductVariants stays null.
 */
using Newtonsoft.Json;
using DranoDor.IoT.Models.ProductVariants.Devices;

namespace DranoDor.IoT.Models.ProductVariants
{
    public class ProductVariantOverview
    {
        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public DeviceDetailProductVariant[] ProductVariants { get; set; }
    }
}

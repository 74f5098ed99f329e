using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.ProductVariants.Devices
{
    /// <summary>
    /// Request body that registers an end device; it carries the same fields as a gateway's.
    /// </summary>
    public class DeviceCreateCommand : GatewayCreateCommand
    {
        public DeviceCreateCommand(Device device) : base(device)
        {
        }
    }

    /// <summary>
    /// Request body that changes a device's core data.
    /// </summary>
    public class DeviceCore
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("gatewayPassword")]
        public string GatewayPassword { get; set; }

        [JsonProperty("mobileCommEndpoint")]
        public bool MobileCommEndpoint { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// A device parameter as the service sends it; its fields are passed through unchanged.
    /// </summary>
    public class DeviceParameter
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }

    /// <summary>
    /// A row of the device overview.
    /// </summary>
    public class DeviceOverviewView
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// A product variant as listed in the overview and in a device's detail.
    /// </summary>
    public class DeviceDetailProductVariant
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The product a device's variant belongs to, with names in the user's language.
    /// </summary>
    public class DeviceDetailProduct
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("productFieldDisplayName")]
        public string ProductFieldDisplayName { get; set; }

        [JsonProperty("productTypeDisplayName")]
        public string ProductTypeDisplayName { get; set; }
    }
}

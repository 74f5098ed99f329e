using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.ProductVariants.Devices
{
    /// <summary>
    /// A device or gateway as the device-management service stores and returns it.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Used when Json.NET builds a Device from JSON; properties missing from the JSON keep
        /// their defaults.
        /// </summary>
        public Device()
        {
        }

        /// <summary>
        /// Sets only what registering needs; everything else stays null, false or 0 until the
        /// service fills it.
        /// </summary>
        public Device(string deviceId, bool active, int productVariantId, string gatewayPassword)
        {
            DeviceId = deviceId;
            Active = active;
            ProductVariantId = productVariantId;
            GatewayPassword = gatewayPassword;
        }

        /// <summary>
        /// 0 on a Device built here until the service returns one with its Id set.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("devicePhotoUrl")]
        public string DevicePhotoUrl { get; set; }

        [JsonProperty("gatewayPassword")]
        public string GatewayPassword { get; set; }

        [JsonProperty("deviceLocation")]
        public DeviceLocation DeviceLocation { get; set; }

        [JsonProperty("inheritLocationFromGateway")]
        public bool InheritLocationFromGateway { get; set; }

        [JsonProperty("deviceOrgUnit")]
        public DeviceOrganizationUnit DeviceOrgUnit { get; set; }

        [JsonProperty("deviceOrganization")]
        public DeviceOrganization DeviceOrganization { get; set; }

        /// <summary>
        /// An int, so a missing value reads as 0, not as null.
        /// </summary>
        [JsonProperty("deviceOrgUnitId")]
        public int DeviceOrgUnitId { get; set; }

        [JsonProperty("deviceGroups")]
        public List<DeviceGroupBase> DeviceGroups { get; set; }

        [JsonProperty("deviceParameters")]
        public DeviceParameter[] DeviceParameters { get; set; }

        [JsonProperty("mobileCommEndpoint")]
        public bool MobileCommEndpoint { get; set; }

        /// <summary>
        /// Id of the gateway (communication endpoint) the device reports through; a gateway's is its own Id.
        /// </summary>
        [JsonProperty("idCommEndpoint")]
        public int IdCommEndpoint { get; set; }

        [JsonProperty("productVariantId")]
        public int ProductVariantId { get; set; }

        [JsonProperty("productVariant")]
        public DeviceDetailProductVariant ProductVariant { get; set; }

        /// <summary>
        /// The JSON name "product" differs from the property name; both must stay as they are for
        /// the service's data to bind.
        /// </summary>
        [JsonProperty("product")]
        public DeviceDetailProduct DeviceDetailProduct { get; set; }

        /// <summary>
        /// Kept as the strings the service sends; nothing here parses them as dates.
        /// </summary>
        [JsonProperty("registrationDate")]
        public string registrationDate { get; set; }

        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        [JsonProperty("firmwareInstallDate")]
        public string FirmwareInstallDate { get; set; }
    }
}

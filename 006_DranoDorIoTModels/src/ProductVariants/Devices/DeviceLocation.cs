using Newtonsoft.Json;

namespace DranoDor.IoT.Models.ProductVariants.Devices
{
    /// <summary>
    /// Postal location of a device; the JSON names are those of UpdateDeviceLocationCommand.
    /// </summary>
    public class DeviceLocation
    {
        [JsonProperty("additionalInfo")]
        public string AdditionalInfo { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("building")]
        public string Building { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Null when the location carries no position.
        /// </summary>
        [JsonProperty("deviceGeoPosition")]
        public DeviceGeoPosition DeviceGeoPosition { get; set; }

        [JsonProperty("floor")]
        public string Floor { get; set; }

        [JsonProperty("room")]
        public string Room { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }
    }

    /// <summary>
    /// Geographic position in degrees, longitude first.
    /// </summary>
    public class DeviceGeoPosition
    {
        /// <summary>
        /// Longitude comes first, the reverse of the usual latitude-longitude order, so swapping
        /// the arguments moves the point. As the only constructor, Json.NET calls it and matches
        /// its parameters to the JSON names.
        /// </summary>
        public DeviceGeoPosition(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }
    }
}

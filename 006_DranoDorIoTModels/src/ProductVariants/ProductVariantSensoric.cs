/*
 * Wraps either one sensor or one sensor group so both kinds can sit in the same list. Null members
 * are left out of the JSON, so only the filled one appears.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.ProductVariants
{
    public class ProductVariantSensoric
    {
        /// <summary>
        /// Leaves both members null, which serializes as an empty object.
        /// </summary>
        public ProductVariantSensoric()
        {

        }

        public ProductVariantSensoric(ProductVariantSensor sensor)
        {
            Sensor = sensor;
        }

        public ProductVariantSensoric(ProductVariantSensorGroup sensorGroup)
        {
            SensorGroup = sensorGroup;
        }

        [JsonProperty("sensor", NullValueHandling = NullValueHandling.Ignore)]
        public ProductVariantSensor Sensor { get; set; }

        [JsonProperty("sensorGroup", NullValueHandling = NullValueHandling.Ignore)]
        public ProductVariantSensorGroup SensorGroup { get; set; }
    }
}

/*
 * One device's id plus its measurement. The constructors chain so that a Measurement with empty
 * sensor and group lists exists unless one is passed in. Passing null replaces it with null.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class Device
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("measurement")]
        public Measurement Measurement { get; set; }
        public Device()
		{
            Measurement = new Measurement();
		}
        public Device(string id)
            : this()
         {
            DeviceId = id;
         }

        public Device(string id, Measurement meas)
            : this(id)
          {
              Measurement = meas;
          }

         
	}

}

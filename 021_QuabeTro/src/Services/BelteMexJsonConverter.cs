/*
 * Turns JSON for values declared as IBelteMex into a concrete device object, picking the class
 * from the numeric "ConnectionType" field. Before choosing, it rewrites a decimal "ProductCode" as
 * four-digit hex and copies "DeviceVersion" into "Firmware" when "Firmware" is absent, so the
 * concrete classes see one format. The converter only reads; writing throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NLog;

using System;

using QuabeTro.Models;

namespace QuabeTro.Services
{
    public class BelteMexJsonConverter : JsonConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The match is on the exact interface type, so the concrete classes built by ToObject
        /// below do not come back into this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IBelteMex);
        }

        public override bool CanWrite => false;
        public override bool CanRead => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {           
            JObject jo = JObject.Load(reader);
            long ct = jo["ConnectionType"].Value<long>();
           
            if(jo.ContainsKey("ProductCode"))
            { 
                string pc = jo["ProductCode"].Value<string>();
                // Only plain decimal strings are converted, for example "4660" becomes 4660 and
                // then "1234". Values starting with "0" or not parsing as int are kept.
                if(!string.IsNullOrEmpty(pc) && !pc.StartsWith("0") && int.TryParse(pc, out int pcCode))
                {
                    //decimal value must be hex
                    string hex = pcCode.ToString("X4");
                    if(!string.IsNullOrEmpty(hex))
                    {
                        jo["ProductCode"] = hex;
                    }
                }
            }
            // An existing "Firmware" value wins over "DeviceVersion".
            if (!jo.ContainsKey("Firmware") && jo.ContainsKey("DeviceVersion"))
            {
                string fs = jo["DeviceVersion"].Value<string>();
                if(!string.IsNullOrEmpty(fs))
                {
                    jo["Firmware"] = fs;
                }
            }
            // ConnectionType 0 and any unlisted value both give CyleRo.
            switch (ct)
            {
                case 0:
                    return jo.ToObject<CyleRo>(serializer);

                case 1:
                    return jo.ToObject<ZAWiFiDevice>(serializer);

                case 2:
                    return jo.ToObject<ZAMqttDevice>(serializer);

                case 3:
                    return jo.ToObject<ZASimulatorDevice>(serializer);

                default:
                    return jo.ToObject<CyleRo>(serializer);
            }           
        }

        /// <summary>
        /// CanWrite is false, so Json.NET uses default serialization instead of calling this.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("This class is not intended to be used for serialization.");
        }

       
    }
}

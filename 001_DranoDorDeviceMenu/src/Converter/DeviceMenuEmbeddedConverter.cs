/*
 * Writes any value as JSON by first building a token tree from it. Only JSON objects go through
 * ChangeChildren before being written; arrays and plain values are written unchanged. The
 * converter only writes: CanRead is false, so Newtonsoft.Json never calls ReadJson, and CanConvert
 * accepts every type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DranoDor.DeviceMenu.Models;

namespace DranoDor.DeviceMenu.Converter
{
    public partial class DeviceMenuEmbeddedConverter : JsonConverter
    {
        Dictionary<Guid, int> _dicTextIdInt = null;
        bool _removeIdProperty;
        bool _removeMenuIdProperty;
        bool _removeDescription;

        public DeviceMenuEmbeddedConverter(Dictionary<Guid,int> dic, bool removeIdProperty,bool removeMenuIdProperty,bool removeDescription)
        {
            _dicTextIdInt = dic;
            _removeIdProperty = removeIdProperty;
            _removeMenuIdProperty = removeMenuIdProperty;
            _removeDescription = removeDescription;
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            // The tree is built with a default serializer rather than the one passed in, so the
            // settings that hold this converter are not used for the value's children.
            JToken t = JToken.FromObject(value);

            if(t.Type != JTokenType.Object)
            {
                t.WriteTo(writer);
                return;
            }

            JObject o = (JObject)t;

            ChangeChildren(o);

            o.WriteTo(writer);

        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}

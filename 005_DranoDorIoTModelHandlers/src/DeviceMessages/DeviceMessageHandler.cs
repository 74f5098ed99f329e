/*
 * Base handler for device messages, holding one lazily created Message that constructors seed with
 * a type string or an enum member's Description text. Subclasses add type-specific setters that
 * write into Value.DeviceMessage, and can override the virtual members. getJson leaves out nulls,
 * and through the nested contract resolver it also leaves out collection properties that are
 * empty. The type string is mapped back to an enum through EnumHelper.getValueFromDescription,
 * which throws ArgumentException when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;

using DranoDor.IoT.Models.Shared;
using DranoDor.IoT.Models.DeviceMessages;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.ModelHandlers.Shared;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DranoDor.IoT.ModelHandlers.DeviceMessages
{
    public enum DEVICE_MESSAGE_TYPES
    {
        [Description("telemetry")]
        TELEMETRY,
        [Description("statistic")]
        STATISTIC,
        [Description("devicestatus")]
        DEVICESTATUS,
        [Description("deviceinfo")]
        DEVICEINFO
    }
    
    public class DeviceMessageHandler
    {
        
        private Message _Value;

        public DeviceMessageHandler(string type)
        {
            this.Value = new Message(new DeviceMessage(type));
        }

        public DeviceMessageHandler(DEVICE_MESSAGE_TYPES type)
        {
            this.Value = new Message(new DeviceMessage(EnumHelper.getDescription(type)));
        }

        /// <summary>
        /// Reading Value never yields null: a null backing field is replaced by a new empty
        /// Message.
        /// </summary>
        public virtual Message Value
        {
            get
            {
                if(_Value == null)
                {
                    _Value = new Message();
                }

                return _Value;
            }
            private set
            {
                _Value = value;
            }
        }

        public virtual string getJson()
        {
            // ShouldSerializeContractResolver makes empty collections disappear from the JSON, in
            // addition to the nulls dropped by NullValueHandling.Ignore.
            return JsonConvert.SerializeObject(
                    this.Value,
                    Formatting.None,
                    new JsonSerializerSettings
                    {
                        Formatting = Newtonsoft.Json.Formatting.Indented,
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                        ContractResolver = ShouldSerializeContractResolver.Instance
                    });
        }

        public DEVICE_MESSAGE_TYPES getMessageTypeEnum()
        {
            // Throws ArgumentException if the stored type string matches no member's Description
            // text or no undecorated member's name.
            return EnumHelper.getValueFromDescription<DEVICE_MESSAGE_TYPES>(this.Value.DeviceMessage.Type);
        }

        /// <summary>
        /// Reads the type from the message that is passed in, not from Value.
        /// </summary>
        public DEVICE_MESSAGE_TYPES getMessageTypeEnum(Message message)
        {
            return EnumHelper.getValueFromDescription<DEVICE_MESSAGE_TYPES>(message.DeviceMessage.Type);
        }

        /// <summary>
        /// Replaces the whole Message, discarding earlier changes made through the setters.
        /// </summary>
        public virtual Message setJson(string value) {
            this.Value = JsonConvert.DeserializeObject<Message>(value);
            return this.Value;
        }

        public virtual void setMessageType(string type)
        {
            this.Value.DeviceMessage.Type = type;
        }

        public virtual void setMessageType(DEVICE_MESSAGE_TYPES type)
        {
            this.Value.DeviceMessage.Type = EnumHelper.getDescription(type);
        }

        public virtual void setCommunicationEndPoint(CommunicationEndPoint endPoint)
        {
            this.Value.DeviceMessage.CommunicationEndPoint = endPoint;
        }

        /// <summary>
        /// Gives every collection-typed property a ShouldSerialize check so that empty lists are
        /// omitted.
        /// </summary>
        public class ShouldSerializeContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// A single shared instance; Json.NET caches contracts per resolver instance, so
            /// reusing it avoids rebuilding them on every call.
            /// </summary>
            public static readonly ShouldSerializeContractResolver Instance = new ShouldSerializeContractResolver();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);

                // String is excluded because it implements IEnumerable too; without that test,
                // every string property would get the collection check.
                if (property.PropertyType != typeof(string) && property.PropertyType.GetInterface(nameof(IEnumerable)) != null)
                {
                    property.ShouldSerialize = instance =>
                    {
                        // Reads the property's current value by reflection. Null, or anything that
                        // is not an IEnumerable<object> (for example a List<int>, since covariance
                        // excludes value-type elements), returns false and the property is
                        // skipped.
                        if (!(instance?.GetType()?.GetProperty(property?.UnderlyingName)?.GetValue(instance) is IEnumerable<object> enumerable))
                            return false;
                        // An empty list gives 0 and is omitted; a list with one item is written.
                        return enumerable.OfType<object>().Count() > 0;
                    };
                }
                return property;
            }
        }
    }
}

/*
 * Parses direct-method calls that arrive as JSON and identifies the method by a case-insensitive
 * match against known names. It extracts an MQTT broker payload from the method's Payload, which
 * is itself a JSON string deserialized in a second step, and builds JSON responses carrying a
 * numeric status and an optional topic. The string constructor deserializes at once, so Value is
 * filled before getType or getMqttBrokerPayload is called.
 */
using System;

using DranoDor.IoT.Models.DirectMethods;
using DranoDor.IoT.ModelHandlers.Shared;

using Newtonsoft.Json;

namespace DranoDor.IoT.ModelHandlers.DirectMethods
{
    /// <summary>
    /// getType compares these names case-insensitively.
    /// </summary>
    public enum DIRECT_METHOD_TYPES
    {
        [Description("connectMqttBroker")]
        CONNECT_MQTT_BROKER,
        [Description("disconnectMqttBroker")]
        DISCONNECT_MQTT_BROKER,
        [Description("getMqttBrokerConnectionStatus")]
        GET_MQTT_BROKER_CONNECTION_STATUS
    }

    /// <summary>
    /// The numeric values follow HTTP status codes; the response carries the number, not the
    /// Description text.
    /// </summary>
    public enum DIRECT_METHOD_STATUS
    {
        [Description("Connected")]
        CONNECTED = 200,
        [Description("Parameter request invalid")]
        REQUEST_PARAMETER_INVALID = 400,
        [Description("Unsuccessfull authentication at MQTT-Broker")]
        UNSUCCESSFULL_AUTHENTICATION_BROKER = 401,
        [Description("Timeout while authentication at MQTT-Broker")]
        UNSUCCESSFULL_AUTHENTICATION_BROKER_TIMEOUT = 408,
        [Description("Gateway unexpected failure")]
        UNEXPECTED_FAILURE_GATEWAY = 500,
        [Description("Broker not available")]
        BROKER_NOT_AVAILABLE = 503
    }
    
    public class DirectMethodHandler
    {

        private DirectMethod _Value;

        public DirectMethodHandler() { }

        /// <summary>
        /// Malformed JSON makes Json.NET throw from this constructor.
        /// </summary>
        public DirectMethodHandler(string methodString) {
            setJson(methodString);
        }

        public DirectMethod Value
        {
            get
            {
                if (_Value == null)
                {
                    _Value = new Models.DirectMethods.DirectMethod();
                }

                return _Value;
            }
            private set
            {
                _Value = value;
            }
        }

        public DIRECT_METHOD_TYPES getType()
        {
            return getType(this.Value);
        }

        /// <summary>
        /// Rejects a null method or MethodName with ArgumentNullException before the name lookup.
        /// </summary>
        public DIRECT_METHOD_TYPES getType(DirectMethod method)
        {

            if(method == null)
            {
                throw new ArgumentNullException("Method object is null");
            }

            if (method.MethodName == null)
            {
                throw new ArgumentNullException("MethodName is null");
            }

            return getType(method.MethodName);
        }

        public DIRECT_METHOD_TYPES getType(string methodName) {

            foreach(DIRECT_METHOD_TYPES type in Enum.GetValues(typeof(DIRECT_METHOD_TYPES)))
            {

                // Both sides are lowercased, so "CONNECTMQTTBROKER" matches CONNECT_MQTT_BROKER.
                if (EnumHelper.getDescription(type).ToLower() == methodName.ToLower()){
                    return type;
                }
            }

            // A name that matches no member ends in InvalidCastException.
            throw new InvalidCastException("Unkown direct method " + methodName);
        }

        public DirectMethod setJson(string value) {
            this.Value = JsonConvert.DeserializeObject<DirectMethod>(value);
            return this.Value;
        }

        public DirectMethodMqttBrokerPayload getMqttBrokerPayload()
        {
            if (this.Value == null)
            {
                throw new ArgumentNullException("Method object is null");
            }

            // Payload holds JSON text rather than an object, so it must be parsed again by the
            // overload below.
            if (this.Value.Payload == null)
            {
                throw new ArgumentNullException("Payload is null");
            }

            return getMqttBrokerPayload(this.Value.Payload);
        }

        public DirectMethodMqttBrokerPayload getMqttBrokerPayload(string payload)
        {

            if (payload == null)
            {
                throw new ArgumentNullException("Payload is null");
            }

            // Second deserialization, turning the Payload string into the broker payload model.
            return JsonConvert.DeserializeObject<DirectMethodMqttBrokerPayload>(payload);
        }

        public string getJsonMqttBrokerResponse(DIRECT_METHOD_STATUS status, String topic = null)
        {

            // The enum is cast to its number, so BROKER_NOT_AVAILABLE is sent as Status 503; Topic
            // stays null unless one is given.
            return getJsonMqttBrokerResponse(new DirectMethodMqttBrokerResponse() { 
                Status = (int)status, 
                Topic = topic
            });
        }

        public string getJsonMqttBrokerResponse(DirectMethodMqttBrokerResponse response)
        {
            // No serializer settings are passed here, so unlike the other handlers' getJson, this
            // call does not ask for null values to be dropped.
            return JsonConvert.SerializeObject(response);
        }
    }
}

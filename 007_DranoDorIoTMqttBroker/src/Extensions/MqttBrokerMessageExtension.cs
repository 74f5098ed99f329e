/*
 * Reads and writes an error message and an error code, kept as strings under the "msg" and "code"
 * keys of a message's Content dictionary. The setters create the dictionary when it is null and
 * overwrite a key that already exists. The getters fall back to an empty string or UNKNOWN when
 * the dictionary or the key is absent. getErrorMessageComplete joins the code's text and the
 * message into one line.
 */
using System;
using System.Collections.Generic;
using DranoDor.IoT.Models.MqttBroker;
using DranoDor.IoT.MqttBroker.Enums;

namespace DranoDor.IoT.MqttBroker.Extensions
{
    public static class MqttBrokerMessageExtension
    {
        #region ErrorMessage
        public static string getErrorMessage(this MqttBrokerMessage message)
        {
            if (message.Content == null)
            {
                return "";
            }

            if (message.Content.ContainsKey("msg"))
            {
                return message.Content["msg"];
            }

            return "";
        }

        public static void setErrorMessage(this MqttBrokerMessage message, string msg)
        {
            if (message.Content == null)
            {
                message.Content = new Dictionary<string, string>();
            }

            if (message.Content.ContainsKey("msg") == false)
            {
                message.Content.Add("msg", msg);
            }
            else
            {
                message.Content["msg"] = msg;
            }
        }
        #endregion

        #region ErrorCode
        public static ERROR_CODES getErrorCode(this MqttBrokerMessage message)
        {            
            if (message.Content == null)
            {
                return ERROR_CODES.UNKNOWN;
            }

            if (message.Content.ContainsKey("code"))
            {
                // Enum.Parse is case-sensitive here, so the stored text must match a member name
                // exactly. setErrorCode writes the upper-cased name, which matches because every
                // member is already upper case, while an unknown name makes Enum.Parse throw
                // ArgumentException.
                return (ERROR_CODES)Enum.Parse(typeof(ERROR_CODES), message.Content["code"]);
            }

            return ERROR_CODES.UNKNOWN;
        }

        public static string getErrorCodeText(this MqttBrokerMessage message)
        {
            // UNKNOWN and any value not listed fall through to the default text below.
            switch (message.getErrorCode())
            {
                case ERROR_CODES.OK:
                    return "Ok";
                case ERROR_CODES.ERROR:
                    return "General error";
                case ERROR_CODES.ERROR_CONNECT_BROKER:
                    return "Error when connecting to the MQTT broker";
                case ERROR_CODES.ERROR_NO_ACTIVE_MB_CONNECTION:
                    return "Error no active MODBUS connection";
            }

            return "Unknown error code";
        }

        public static void setErrorCode(this MqttBrokerMessage message, ERROR_CODES code)
        {
            if (message.Content == null)
            {
                message.Content = new Dictionary<string, string>();
            }

            if (message.Content.ContainsKey("code") == false)
            {
                message.Content.Add("code", code.ToString().ToUpper());
            }
            else
            {
                message.Content["code"] = code.ToString().ToUpper();
            }
        }
        #endregion

        #region ErrorMessageComplete
        public static string getErrorMessageComplete(this MqttBrokerMessage message)
        {
            // Example: code OK with msg "done" gives "Ok: done", while a message with null Content
            // gives "Unknown error code: ".
            return message.getErrorCodeText() + ": " + message.getErrorMessage();
        }
        #endregion
    }
}

/*
 * Converts the header's Function string to MESSAGE_FUNCTIONS with case-sensitive Enum.Parse, which
 * throws when the name is not a member.
 */
using System;
using DranoDor.IoT.Models.MqttBroker;
using DranoDor.IoT.MqttBroker.Enums;

namespace DranoDor.IoT.MqttBroker.Extensions
{
    public static class MqttBrokerMessageHeaderExtension
    {
        public static MESSAGE_FUNCTIONS getFunction(this MqttBrokerMessageHeader header)
        {
            return (MESSAGE_FUNCTIONS)Enum.Parse(typeof(MESSAGE_FUNCTIONS), header.Function);
        }
    }
}

/*
 * Carries one log record with a device, type, error flag, time and a message list that the
 * constructor starts empty so callers can append at once.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.IoT.Gateway.Models
{
    public class AzureHandlerLogItem
    {
        public AzureHandlerLogItem()
        {
            Messages = new List<String>();
        }

        public String Device { get; set; }
        public String Type { get; set; }
        public Boolean Error { get; set; }
        public List<String> Messages { get; set; }
        public DateTime Time { get; set; }
    }
}

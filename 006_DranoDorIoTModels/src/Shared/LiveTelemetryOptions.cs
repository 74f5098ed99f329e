/*
 * Settings for a timed live telemetry run: interval, duration, a stopped flag and a start time.
 */
using Newtonsoft.Json;
using System;

namespace DranoDor.IoT.Models.Shared
{
    public class LiveTelemetryOptions
    {
        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }
        
        [JsonProperty("stopped")]
        public bool Stopped { get; set; }
        /// <summary>
        /// Defaults to the moment the object is created, in UTC; Newtonsoft overwrites it when the
        /// incoming JSON carries startTimestamp.
        /// </summary>
        [JsonProperty("startTimestamp")]
        public DateTime StartTimestamp { get; set; } = DateTime.UtcNow;
    }
}

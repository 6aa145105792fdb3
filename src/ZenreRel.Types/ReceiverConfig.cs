/*
 * Declares receiver label and configuration records, with Newtonsoft attributes shaping
 * ReceiverConfig's JSON.
 */
using System;
using Newtonsoft.Json;

namespace ZenreRel.Types
{
    public class DeviceLabels
    {
        public string SiteName { get; set; }

        public string ReceiverMac { get; set; }

        public int SiteID { get; set; }
    }

    public class ReceiverConfig
    {
        /// <summary>
        /// JsonIgnore drops these three identifiers from Newtonsoft output and input, so the JSON
        /// holds only the other four properties.
        /// </summary>
        [JsonIgnore]
        public int? ReceiverConfigID { get; set; }
        [JsonIgnore]
        public Guid? ReceiverConfigCK { get; set; }
        public string ReceiverConfigJson { get; set; }
        [JsonIgnore]
        public int ReceiverID { get; set; }
        public string ReceiverMAC { get; set; }
        public bool IsPoe { get; set; }
        public int SiteID { get; set; }
    }
}

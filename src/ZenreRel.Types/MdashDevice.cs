/*
 * Models a device record and its shadow as nested classes. MdashDevice holds a Shadow, whose State
 * splits into reported, desired and delta parts, and Reported carries an Ota block with Eth and
 * Wifi details. Property names keep their lowercase, underscore spelling, so name-based
 * serializers map them to keys written the same way.
 */
using System;

namespace ZenreRel.Types
{
    public class MdashDevice
    {
        public string id { get; set; }
        public string user_id { get; set; }
        public string token { get; set; }
        public bool online { get; set; }
        public Shadow shadow { get; set; }
        public string created_at { get; set; }
        /// <summary>
        /// Unlike created_at, which stays a string, last_seen is a non-nullable DateTime, so an
        /// unset value is DateTime.MinValue.
        /// </summary>
        public DateTime last_seen { get; set; }
        /// <summary>
        /// Nullable ints here and in the other classes tell an absent value (null) apart from zero.
        /// </summary>
        public int? shauses { get; set; }
    }

    public class Reported
    {
        public bool online { get; set; }
        public int? ram { get; set; }
        public bool? switched_on { get; set; }
        public Ota ota { get; set; }
    }

    public class Ota
    {
        public string app { get; set; }
        public string arch { get; set; }
        public string device_id { get; set; }
        public Eth eth { get; set; }
        public int fs_free { get; set; }
        public int fs_size { get; set; }
        public string fw_id { get; set; }
        public string fw_version { get; set; }
        public string id { get; set; }
        public bool is_committed { get; set; }
        public string mac { get; set; }
        public string mg_id { get; set; }
        public string mg_version { get; set; }
        public int partition { get; set; }
        public int ram_free { get; set; }
        public int ram_min_free { get; set; }
        public int ram_size { get; set; }
        public Wifi wifi { get; set; }
        public string message { get; set; }
        public int? progress_percent { get; set; }
        public int? status { get; set; }
    }

    /// <summary>
    /// These Eth, Wifi and Ota classes differ from the vcon classes of the same names, so code
    /// importing both namespaces must qualify them.
    /// </summary>
    public class Eth
    {
        public string ip { get; set; }
    }

    public class Wifi
    {
        public string ap_ip { get; set; }
        public string ssid { get; set; }
        public string sta_ip { get; set; }
        public string status { get; set; }
    }
    public class Desired
    {
        public string id { get; set; }
        public bool switched_on { get; set; }
    }

    /// <summary>
    /// Same members as Desired but a separate type.
    /// </summary>
    public class Delta
    {
        public string id { get; set; }
        public bool switched_on { get; set; }
    }

    public class State
    {
        public Reported reported { get; set; }
        public Desired desired { get; set; }
        public Delta delta { get; set; }
    }

    public class Tags
    {
        public string labels { get; set; }
    }

    public class Shadow
    {
        public State state { get; set; }
        public Tags tags { get; set; }
        public int? version { get; set; }
        public int? timestamp { get; set; }
    }
}

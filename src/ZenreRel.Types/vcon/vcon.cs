/*
 * Models device configuration payloads and device listings as nested objects. VconConfigWifi and
 * VconConfigPoe share dash, mqtt, ble and device parts but differ in wifi shape, and only the PoE
 * variant has eth. Constructors create their nested objects so a new instance can be filled member
 * by member. VconDevice builds Labels and State, and State builds Ota.
 */
using System.Collections.Generic;

namespace ZenreRel.Types.vcon
{
    public class VconConfigWifi
    {
        public Wifi wifi { get; set; }
        public Dash dash { get; set; }
        public Mqtt mqtt { get; set; }
        public Ble ble { get; set; }
        public Device device { get; set; }
        /// <summary>
        /// wifi.sta is not created here, so it stays null until assigned.
        /// </summary>
        public VconConfigWifi()
        {
            this.wifi = new Wifi();
            this.dash = new Dash();
            this.mqtt = new Mqtt();
            this.ble = new Ble();
            this.device = new Device();
        }
    }

    public class VconConfigPoe
    {
        public WifiPoe wifi { get; set; }
        public Dash dash { get; set; }
        public Mqtt mqtt { get; set; }
        public Ble ble { get; set; }
        public Eth eth { get; set; }
        public Device device { get; set; }

        public VconConfigPoe()
        {
            // WifiPoe holds only a mode number, unlike the station credentials in Wifi.
            this.wifi = new WifiPoe();
            this.dash = new Dash();
            this.mqtt = new Mqtt();
            this.ble = new Ble();
            this.eth = new Eth();
            this.device = new Device();

        }
    }

    

    public class Sta
    {
        public string ssid { get; set; }
        public string pass { get; set; }
    }

    public class Wifi
    {
        public Sta sta { get; set; }
    }

    public class WifiPoe
    {
        public int mode { get; set; }
    }

    public class Dash
    {
        public string pass { get; set; }
    }

    public class Mqtt
    {
        public string url { get; set; }
        public string tx { get; set; }
    }

    public class Ble
    {
        public int mode { get; set; }
        public int lowat { get; set; }
        public string filter { get; set; }
    }

    /// <summary>
    /// Only ints; unrelated to ZenreRel.Types.Eth, which holds an IP string.
    /// </summary>
    public class Eth
    {
        public int mode { get; set; }
        public int addr { get; set; }
        public int clk { get; set; }
        public int mdc { get; set; }
        public int mdio { get; set; }
        public int pwr { get; set; }
    }

    public class Device
    {
        public string id { get; set; }
    }
    public class Labels
    {
        public string clientID { get; set; }
        public string receiverID { get; set; }
        public string SiteName { get; set; }
        /// <summary>
        /// SiteID is a string here, while DeviceLabels.SiteID is an int.
        /// </summary>
        public string SiteID { get; set; }
        public string ReceiverMAC { get; set; }

        /// <summary>
        /// Starting every label as an empty string keeps them non-null on a new instance.
        /// </summary>
        public Labels()
        {
            this.clientID = "";
            this.receiverID = "";
            this.SiteName = "";
            this.SiteID = "";
            this.ReceiverMAC = "";
        }
    }

    public class Ota
    {
        public string version { get; set; }
        public string built { get; set; }

        public Ota()
        {
            this.version = "";
            this.built = "";
        }
    }

    public class State
    {
        public Ota ota { get; set; }

        public State()
        {
            this.ota = new Ota();
        }
    }

    public class VconDevice
    {
        public int? uid { get; set; }
        public int? did { get; set; }
        public string pass { get; set; }
        public int? online { get; set; }
        /// <summary>
        /// pubkey and acl are typed object, so their contents carry no fixed shape here.
        /// </summary>
        public object pubkey { get; set; }
        public Labels labels { get; set; }
        public State state { get; set; }
        public object acl { get; set; }
        public string created_at { get; set; }
        public string seen_at { get; set; }
        public string updated_at { get; set; }

        /// <summary>
        /// Because Labels and State are created here, labels.SiteName and state.ota.version can be
        /// read on a new instance without null checks.
        /// </summary>
        public VconDevice()
        {
            this.labels = new Labels();
            this.state = new State();
        }
    }

    public class VconDevices
    {
        /// <summary>
        /// The list is not created, so Devices is null until assigned.
        /// </summary>
        public List<VconDevice> Devices { get; set; }
    }
}

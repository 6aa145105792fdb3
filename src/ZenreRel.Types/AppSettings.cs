/*
 * Holds the application's settings as plain properties. MqttSettings, MdashSettings and
 * VconSettings are nested objects referenced from AppSettings, and nothing here reads or checks
 * them.
 */
namespace ZenreRel.Types
{
    public class AppSettings
    {
        public string FirmwareUrl { get; set; }
        public string AdminApiUrl { get; set; }
        public string ComPort { get; set; }
        /// <summary>
        /// These nested groups stay null unless set, so readers must check them before reaching
        /// their members.
        /// </summary>
        public MqttSettings MqttSettings { get; set; }
        public MdashSettings MdashSettings { get; set; }
        public VconSettings VconSettings { get; set; }
    }

    public class MqttSettings
    {
        public string MqttTopic { get; set; }
        public string MqttServer { get; set; }
        public string MqttUser { get; set; }
        public string MqttPassword { get; set; }
    }

    
    public class MdashSettings
    {
        public string MdashUrl { get; set; }
        public string MdashToken { get; set; }
    }

    public class VconSettings
    {
        public string VconUrl { get; set; }
        public string VconToken { get; set; }
        public string VconBleFilter { get; set; }
        public int VconBleLowat { get; set; }
    }
}

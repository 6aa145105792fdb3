using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;
using ZenreRel.Types.vcon;

namespace ZenreRel.Business
{
    /// <summary>
    /// Builds the per-board configurations of a batch and the config JSON each board is flashed
    /// with.
    /// </summary>
    public class BoardConfigurationManager
    {
        /// <summary>
        /// One configuration for each board, numbered from StartingReceiverNumber. Board n gets the
        /// MAC MacPrefix:n, the name NamePrefix-n and a device of its own on the device service,
        /// whose pass becomes its MdashToken. A refused device request fails the task.
        /// </summary>
        public async Task<List<BoardConfiguration>> CreateConfigurations(ValidationResult config)
        {
            var configurations = new List<BoardConfiguration>();

            for (int receiverNumber = config.StartingReceiverNumber; receiverNumber < config.StartingReceiverNumber + config.NumberOfReceivers; receiverNumber++)
            {
                var receiverMac = config.MacPrefix + ":" + receiverNumber;
                var device = await CreateDevice(config.Settings.VconSettings, config.Site, receiverMac);

                configurations.Add(new BoardConfiguration
                {
                    ReceiverMac = receiverMac,
                    DeviceName = $"{config.NamePrefix}-{receiverNumber}",
                    LocationName = $"{config.NamePrefix}-{receiverNumber}",
                    WifiSsid = config.WifiSsid,
                    WifiPassword = config.WifiPassword,
                    IsPoe = config.IsPoe,
                    MqttTopic = config.MqttTopic,
                    MdashToken = device.pass,
                    Settings = config.Settings,
                    Site = config.Site
                });
            }

            return configurations;
        }

        public string GetWiFiConfigAsJson(BoardConfiguration configuration)
        {
            var vconConfig = new VconConfigWifi();
            vconConfig.wifi.sta = new Sta { ssid = configuration.WifiSsid, pass = configuration.WifiPassword };
            vconConfig.dash.pass = configuration.MdashToken;
            SetMqtt(vconConfig.mqtt, configuration);
            SetBle(vconConfig.ble, configuration);
            vconConfig.device.id = configuration.DeviceName;

            return UtilityHelper.SerializeJson(vconConfig);
        }

        /// <summary>
        /// The wifi mode and the eth section keep their defaults.
        /// </summary>
        public string GetPoEConfigAsJson(BoardConfiguration configuration)
        {
            var vconConfig = new VconConfigPoe();
            vconConfig.dash.pass = configuration.MdashToken;
            SetMqtt(vconConfig.mqtt, configuration);
            SetBle(vconConfig.ble, configuration);
            vconConfig.device.id = configuration.DeviceName;

            return UtilityHelper.SerializeJson(vconConfig);
        }

        private static void SetMqtt(Mqtt mqtt, BoardConfiguration configuration)
        {
            var mqttSettings = configuration.Settings.MqttSettings;
            mqtt.url = "mqtt://" + Uri.EscapeDataString(mqttSettings.MqttUser) + ":" + Uri.EscapeDataString(mqttSettings.MqttPassword) + "@" + mqttSettings.MqttServer;
            mqtt.tx = configuration.MqttTopic;
        }

        private static void SetBle(Ble ble, BoardConfiguration configuration)
        {
            ble.filter = configuration.Settings.VconSettings.VconBleFilter;
            ble.lowat = configuration.Settings.VconSettings.VconBleLowat;
        }

        /// <summary>
        /// Creates a device labelled with its site and receiver MAC on the device service.
        /// </summary>
        private static async Task<VconDevice> CreateDevice(VconSettings vconSettings, Site site, string receiverMac)
        {
            var device = new VconDevice();
            device.labels.SiteName = site.siteName;
            device.labels.SiteID = site.siteID.ToString();
            device.labels.ReceiverMAC = receiverMac;

            using (var httpClient = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, vconSettings.VconUrl))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", vconSettings.VconToken);
                request.Content = new StringContent(UtilityHelper.SerializeJson(device), Encoding.UTF8, "application/json");

                var response = await httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();

                return UtilityHelper.DeserializeJson<VconDevice>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}

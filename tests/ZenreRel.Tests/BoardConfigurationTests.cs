using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenreRel.Business;
using ZenreRel.Types;

namespace ZenreRel.Tests
{
    [Collection("StandIn")]
    public class BoardConfigurationTests
    {
        private readonly StandInFixture _standIn;
        private readonly BoardConfigurationManager _manager = new BoardConfigurationManager();

        public BoardConfigurationTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// Builds a valid batch for site 1 of numberOfReceivers boards numbered from
        /// startingReceiverNumber, with device tokens requested from the fixture's /vcon/devices.
        /// </summary>
        private ValidationResult Batch(int numberOfReceivers, int startingReceiverNumber)
        {
            // Settings are reloaded for every batch because one test overwrites VconToken, and
            // that change must not reach other tests.
            var settings = TestSettings.Load();
            settings.VconSettings.VconUrl = _standIn.BaseUrl + "/vcon/devices";
            var site = new Site { siteID = 1, siteName = "North Plant", macPrefix = "AA:BB:CC", mqttTopic = "sites/north/receivers" };

            return new ValidationResult
            {
                IsValid = true,
                NumberOfReceivers = numberOfReceivers,
                StartingReceiverNumber = startingReceiverNumber,
                MqttTopic = site.mqttTopic,
                MacPrefix = site.macPrefix,
                WifiSsid = "PlantNet",
                WifiPassword = "wifi-secret",
                IsPoe = false,
                Settings = settings,
                Site = site
            };
        }

        [Fact]
        public async Task CreatesOneConfigurationPerBoardWithItsOwnDeviceToken()
        {
            var configurations = await _manager.CreateConfigurations(Batch(3, 7));

            // Batch(3, 7) numbers the boards 7, 8 and 9. The MAC is the prefix plus ":" and the
            // number, and the device name is the prefix without colons plus "-" and the number.
            Assert.Equal(new[] { "AA:BB:CC:7", "AA:BB:CC:8", "AA:BB:CC:9" }, configurations.Select(c => c.ReceiverMac));
            Assert.Equal(new[] { "AABBCC-7", "AABBCC-8", "AABBCC-9" }, configurations.Select(c => c.DeviceName));
            Assert.Equal(configurations.Select(c => c.DeviceName), configurations.Select(c => c.LocationName));
            // Every board gets its own token of 32 lowercase hex characters.
            Assert.All(configurations, c => Assert.Matches("^[0-9a-f]{32}$", c.MdashToken));
            Assert.Equal(3, configurations.Select(c => c.MdashToken).Distinct().Count());
            Assert.All(configurations, c => Assert.Equal("sites/north/receivers", c.MqttTopic));
        }

        [Fact]
        public async Task WrongDeviceServiceTokenFailsTheBatch()
        {
            var config = Batch(2, 1);
            // If the device service rejects the token, the whole batch fails with
            // HttpRequestException; no partial list is returned.
            config.Settings.VconSettings.VconToken = "not-the-token";

            await Assert.ThrowsAsync<HttpRequestException>(() => _manager.CreateConfigurations(config));
        }

        [Fact]
        public async Task WiFiAndPoEJsonCarryTheBoardValues()
        {
            // Batch(1, 4) gives a single board numbered 4, hence "AABBCC-4".
            var configuration = (await _manager.CreateConfigurations(Batch(1, 4))).Single();
            var settings = configuration.Settings;

            var wifi = JObject.Parse(_manager.GetWiFiConfigAsJson(configuration));
            Assert.Equal("PlantNet", (string)wifi["wifi"]["sta"]["ssid"]);
            Assert.Equal("wifi-secret", (string)wifi["wifi"]["sta"]["pass"]);
            Assert.Equal(configuration.MdashToken, (string)wifi["dash"]["pass"]);
            Assert.Equal("sites/north/receivers", (string)wifi["mqtt"]["tx"]);
            Assert.Equal($"mqtt://{settings.MqttSettings.MqttUser}:{settings.MqttSettings.MqttPassword}@{settings.MqttSettings.MqttServer}", (string)wifi["mqtt"]["url"]);
            Assert.Equal(settings.VconSettings.VconBleFilter, (string)wifi["ble"]["filter"]);
            Assert.Equal(settings.VconSettings.VconBleLowat, (int)wifi["ble"]["lowat"]);
            Assert.Equal("AABBCC-4", (string)wifi["device"]["id"]);

            var poe = JObject.Parse(_manager.GetPoEConfigAsJson(configuration));
            Assert.NotNull(poe["eth"]);
            // PoE JSON has an eth section and no WiFi station; its dash, mqtt, ble and device
            // sections must equal the WiFi ones.
            Assert.Null(poe["wifi"]["sta"]);
            Assert.True(JToken.DeepEquals(wifi["dash"], poe["dash"]));
            Assert.True(JToken.DeepEquals(wifi["mqtt"], poe["mqtt"]));
            Assert.True(JToken.DeepEquals(wifi["ble"], poe["ble"]));
            Assert.True(JToken.DeepEquals(wifi["device"], poe["device"]));
        }
    }
}

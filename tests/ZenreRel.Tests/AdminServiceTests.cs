using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using ZenreRel.Business;
using ZenreRel.Business.Services;
using ZenreRel.Types;

namespace ZenreRel.Tests
{
    /// <summary>
    /// Tests in the "StandIn" collection share the fixture and do not run in parallel, so a
    /// configuration saved here stays visible to later listings.
    /// </summary>
    [Collection("StandIn")]
    public class AdminServiceTests
    {
        private readonly StandInFixture _standIn;

        public AdminServiceTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public async Task GetSitesReturnsTheServiceSites()
        {
            var sites = await new VbAdminService(_standIn.AdminApiUrl).GetSites();

            // Single also fails if siteID 1 occurs twice, so this checks that IDs are unique too.
            var site = sites.Single(s => s.siteID == 1);
            Assert.Equal(3, sites.Count);
            Assert.Equal("North Plant", site.siteName);
            Assert.Equal("AA:BB:CC", site.macPrefix);
            Assert.Equal("sites/north/receivers", site.mqttTopic);
            // A site without a topic must come through as null, not as an empty string.
            Assert.Null(sites.Single(s => s.siteID == 3).mqttTopic);
        }

        [Fact]
        public async Task SavedConfigurationIsListedForItsSiteOnly()
        {
            var receiverManager = new ReceiverManager();
            var receiverConfig = new ReceiverConfig
            {
                ReceiverConfigID = 42,
                ReceiverMAC = "AA:BB:DD:7",
                SiteID = 2,
                ReceiverConfigJson = "{\"device\":{\"id\":\"AABBDD-7\"}}",
                IsPoe = true
            };

            await receiverManager.SaveReceiverConfiguration(receiverConfig, _standIn.AdminApiUrl);

            // Exactly one entry with this MAC must be listed, so saving must not produce a
            // duplicate.
            var listed = Assert.Single(await receiverManager.GetReceiverConfigurations(2, _standIn.AdminApiUrl), r => r.ReceiverMAC == "AA:BB:DD:7");
            Assert.Equal(receiverConfig.ReceiverConfigJson, listed.ReceiverConfigJson);
            Assert.True(listed.IsPoe);
            // The listing does not echo ReceiverConfigID: the 42 sent with the save comes back
            // null.
            Assert.Null(listed.ReceiverConfigID);
            Assert.DoesNotContain(await receiverManager.GetReceiverConfigurations(1, _standIn.AdminApiUrl), r => r.ReceiverMAC == "AA:BB:DD:7");
        }

        [Fact]
        public async Task RefusedSaveFailsTheTask()
        {
            // The service refuses this save, and the refusal must fail the task instead of
            // returning quietly.
            var receiverConfig = new ReceiverConfig { ReceiverMAC = "AA:BB:CC:1", SiteID = 99, ReceiverConfigJson = "{}" };

            await Assert.ThrowsAsync<HttpRequestException>(() => new ReceiverManager().SaveReceiverConfiguration(receiverConfig, _standIn.AdminApiUrl));
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenreRel.Tests
{
    /// <summary>
    /// Runs the stand-in server from stubs/ on a free loopback port for the tests of one collection.
    /// </summary>
    public class StandInFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public string BaseUrl { get; private set; }

        public string AdminApiUrl { get { return BaseUrl + "/api/"; } }

        public async Task InitializeAsync()
        {
            _app = StandInServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            BaseUrl = _app.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}

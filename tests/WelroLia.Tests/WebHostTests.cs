using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.TestHost;
using ToolFrameworkPackage;
using Xunit;

namespace WelroLia.Tests
{
    public class WebHostTests
    {
        [Fact]
        public void BaseUriIsAFreeLoopbackPortFromTheDynamicRangeAndIsRegistered()
        {
            var uri = new Uri(BaseUriFactory.BaseUri);

            Assert.Equal("127.0.0.1", uri.Host);
            Assert.InRange(uri.Port, 49152, 65535);
            Assert.Equal(BaseUriFactory.BaseUri, DorlabexRegistry.GetBaseUri());
        }

        internal static TestServer Server() => new TestServer(WebApiHost.CreateBuilder(Started.Framework, Director.Instance,
            Started.Settings, SystemInfo.Instance, SystemInfo.Instance, () => null, null));

        internal static HttpClient Client(TestServer server)
        {
            var client = server.CreateClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", DorlabexRegistry.GetUserAgent());
            return client;
        }

        [Fact]
        public async Task LoadListsTheLoadedToolsOnlyForTheRegisteredAgent()
        {
            using (var server = Server())
            {
                Assert.Contains("Short Drive Self-Test", await Client(server).GetStringAsync("/api/load"));
                Assert.Equal(HttpStatusCode.Unauthorized, (await server.CreateClient().GetAsync("/api/load")).StatusCode);
            }
        }

        [Fact]
        public async Task ResourceListsTheEmbeddedFilesOnlyForTheRegisteredAgent()
        {
            using (var server = Server())
            {
                var names = await Client(server).GetStringAsync("/api/resource");
                Assert.Contains("Resources.index.html", names);
                Assert.Contains("Resources.main.bundle.js", names);
                Assert.Equal(HttpStatusCode.Unauthorized, (await server.CreateClient().GetAsync("/api/resource")).StatusCode);
            }
        }
    }
}

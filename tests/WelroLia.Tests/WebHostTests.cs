using System;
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
    }
}

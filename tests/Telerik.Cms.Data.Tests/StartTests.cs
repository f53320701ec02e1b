using System;
using System.Configuration.Provider;
using Telerik.Cms.Data;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshStoreStoresSchemaVersion()
        {
            string store = "store-" + Guid.NewGuid();
            DefaultProvider provider = Host.Start(store, "allowPageHistory", "true");
            Assert.True(provider.AllowPageHistory);
            // global variables live in the application "_"
            DefaultProvider global = Host.Start(store, "applicationName", "_");
            int build = typeof(DefaultProvider).Assembly.GetName().Version.Build;
            Assert.Equal(build.ToString(), global.GetVariable("SchemaVersion"));
        }
    }
}

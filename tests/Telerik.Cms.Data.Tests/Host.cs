// Does the host's part for the tests: starts DefaultProvider as the CMS host would, each time on
// a fresh in-memory store, and begins a new request (a fresh identity map) when asked.
using System;
using System.Collections.Specialized;
using Nolics.ORMapper.Base;
using Telerik.Cms.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Cms.Data.Tests
{
    static class Host
    {
        /// <summary>Starts on a fresh store: a new connection string name.</summary>
        public static DefaultProvider Start()
        {
            return Start("store-" + Guid.NewGuid());
        }

        /// <summary>Starts on the named store, with settings as name, value pairs.</summary>
        public static DefaultProvider Start(string connectionStringName, params string[] settings)
        {
            NameValueCollection config = new NameValueCollection();
            config.Add("connectionStringName", connectionStringName);
            config.Add("description", "tests");
            for (int i = 0; i < settings.Length; i += 2)
            {
                config[settings[i]] = settings[i + 1];
            }
            DefaultProvider provider = new DefaultProvider();
            provider.Initialize("cms", config);
            return provider;
        }

        /// <summary>Starts a new request: what is read next comes from the store.</summary>
        public static void NewRequest()
        {
            ObDataCache.Current = null;
        }

        public static ICmsPage NewPage(DefaultProvider provider, string name, Guid parentId, int ordinal)
        {
            ICmsPage page = provider.CreatePage(name, parentId);
            ((CmsPage)page).Ordinal = ordinal;
            provider.SavePage(page);
            return page;
        }
    }
}

/*
 * Tests a page provider's additional URLs and its output cache. Each test starts a provider
 * through Host and creates a page. Changes are made on a page loaded by Edit and written back with
 * SavePage. Reads that follow call Host.NewRequest first, so assertions check what the provider
 * returns after the save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telerik.Cms.Data;
using Telerik.DataAccess;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    public class UrlAndCacheTests
    {
        /// <summary>
        /// Loads the page with the true flag. AddUrlNeedsTransaction shows that AddUrl throws
        /// InvalidOperationException on a page loaded with false, so every edit goes through here.
        /// </summary>
        private static CmsPage Edit(DefaultProvider provider, Guid id)
        {
            Host.NewRequest();
            return (CmsPage)provider.GetPage(id, true);
        }

        [Fact]
        public void AdditionalUrlFindsPage()
        {
            DefaultProvider provider = Host.Start();
            Guid id = Host.NewPage(provider, "products", Guid.Empty, 0).ID;
            CmsPage page = Edit(provider, id);
            page.AddUrl("~/promo");
            provider.SavePage(page);

            Host.NewRequest();
            Assert.Equal(id, provider.GetPageByAdditionalUrl("~/promo").ID);
        }

        [Fact]
        public void UrlsKeepOrdinalsAndDefaultIndex()
        {
            // A unique store name lets this test reach the same store again later, with a second
            // provider under another application name.
            string store = "store-" + Guid.NewGuid();
            DefaultProvider provider = Host.StartOn(store);
            Guid id = Host.NewPage(provider, "products", Guid.Empty, 0).ID;
            CmsPage page = Edit(provider, id);
            page.AddUrl("~/promo");
            page.AddUrl("~/offer", "a=1");
            provider.SavePage(page);

            page = Edit(provider, id);
            page.AddUrl("~/third");
            // Index 0 picks the first URL added across both saves, so DefaultUrl resolves to
            // "~/promo" below.
            page.DefaultUrlIndex = 0;
            provider.SavePage(page);

            page = Edit(provider, id);
            IList<ICmsUrl> urls = page.GetUrls();
            Assert.Equal(new[] { "~/promo", "~/offer", "~/third" }, ToUrls(urls));
            // Ordinals follow the order URLs were added, across separate saves. The first save
            // gives "~/promo" 0 and "~/offer" 1, and "~/third", added after reloading, gets 2.
            Assert.Equal(new short[] { 0, 1, 2 }, new[] { ((CmsUrl)urls[0]).Ordinal, ((CmsUrl)urls[1]).Ordinal, ((CmsUrl)urls[2]).Ordinal });
            Assert.Equal("a=1", ((CmsUrl)urls[1]).QueryString);
            Assert.Equal("~/promo", page.DefaultUrl.Url);
            Assert.Equal(3, provider.GetUrls().Count);

            // With -1 no stored URL is chosen, so DefaultUrl falls back to a CmsUrlDummy whose Url
            // equals StaticUrl, which ends with the page name "products" plus ".aspx".
            page.DefaultUrlIndex = -1;
            Assert.IsType<CmsUrlDummy>(page.DefaultUrl);
            Assert.Equal(page.StaticUrl, page.DefaultUrl.Url);
            Assert.EndsWith("products.aspx", page.StaticUrl);

            // only active URLs of the provider's application are listed
            ((CmsUrl)urls[2]).Active = false;
            provider.SavePage(page);
            Host.NewRequest();
            Assert.Equal(new[] { "~/promo", "~/offer" }, ToUrls(provider.GetUrls()));
            // The same store opened under application name "other" lists nothing, because these
            // URLs were saved under the first provider's application.
            Assert.Empty(Host.StartOn(store, "applicationName", "other").GetUrls());
        }

        [Fact]
        public void DeletedUrlsNoLongerFindThePage()
        {
            DefaultProvider provider = Host.Start();
            Guid id = Host.NewPage(provider, "products", Guid.Empty, 0).ID;
            CmsPage page = Edit(provider, id);
            page.AddUrl("~/promo");
            page.AddUrl("~/offer");
            page.AddUrl("~/third");
            provider.SavePage(page);

            page = Edit(provider, id);
            // Deleting only the first URL removes that one lookup, while "~/offer" still resolves
            // to the page.
            page.DeleteUrl(page.GetUrls()[0]);
            provider.SavePage(page);
            Host.NewRequest();
            Assert.Null(provider.GetPageByAdditionalUrl("~/promo"));
            Assert.Equal(id, provider.GetPageByAdditionalUrl("~/offer").ID);

            page = Edit(provider, id);
            page.DeleteAllUrls();
            provider.SavePage(page);
            Host.NewRequest();
            Assert.Null(provider.GetPageByAdditionalUrl("~/offer"));
            Assert.Empty(provider.GetUrls());
            // Reloading for edit shows that DeleteAllUrls emptied the page's own URL list as well
            // as the provider-wide listing.
            Assert.Empty(Edit(provider, id).GetUrls());
        }

        [Fact]
        public void AddUrlNeedsTransaction()
        {
            DefaultProvider provider = Host.Start();
            Guid id = Host.NewPage(provider, "products", Guid.Empty, 0).ID;
            Host.NewRequest();
            // Loaded with false, unlike Edit, so the AddUrl call below must throw.
            CmsPage page = (CmsPage)provider.GetPage(id, false);
            Assert.Throws<InvalidOperationException>(() => page.AddUrl("~/promo"));
        }

        [Fact]
        public void OutputCacheKeepsLastResponse()
        {
            string store = "store-" + Guid.NewGuid();
            DefaultProvider provider = Host.StartOn(store);
            provider.AddPageToCache("/a", "1");
            // A second add for the same path replaces the first. Only "2" comes back, and the
            // store holds a single row.
            provider.AddPageToCache("/a", "2");
            Host.NewRequest();
            Assert.Equal("2", provider.GetPageFromCache("/a"));
            Assert.Null(provider.GetPageFromCache("/b"));
            Assert.Equal(1, CacheRows(store));

            provider.AddPageToCache("/b", "3");
            // ClearPageCache drops every entry, including "/b" added just before, which leaves
            // zero rows.
            provider.ClearPageCache();
            Host.NewRequest();
            Assert.Null(provider.GetPageFromCache("/a"));
            Assert.Null(provider.GetPageFromCache("/b"));
            Assert.Equal(0, CacheRows(store));
        }

        private static int CacheRows(string store)
        {
            // Counts output cache rows straight from the store through the "cms" connection,
            // without the provider, so assertions see what was persisted.
            GetAllOutputCache query = new GetAllOutputCache();
            query.Provider = NolicsHelper.SetConnection(store, "cms");
            query.LoadAll();
            return query.Count;
        }

        private static string[] ToUrls(IEnumerable urls)
        {
            // Gathers the Url strings in enumeration order so URL lists can be compared as arrays.
            List<string> result = new List<string>();
            foreach (ICmsUrl url in urls)
            {
                result.Add(url.Url);
            }
            return result.ToArray();
        }
    }
}

/*
 * Tests provider start-up against a store. It covers the schema version recorded on the first
 * start, the lack of an upgrade on later starts, reading and checking configuration settings,
 * variables kept per application, the home page, and templates made from master files. Tests that
 * start more than once use StartOn with a store name made unique by a new Guid, so their repeated
 * starts see the same data and no other test's. The template tests write .master files into a
 * temporary folder and point UrlHelper.ApplicationPath at it. They restore that static path and
 * delete the folder in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Provider;
using System.IO;
using System.Resources;
using Nolics.ORMapper.Base;
using Telerik.Caching;
using Telerik.Cms.Web;
using Telerik.DataAccess;
using Telerik.Workflow;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Subclass used only to show that pageWorkflowType is loaded from its assembly-qualified
        /// name.
        /// </summary>
        private class OwnWorkflow : PageWorkflow
        {
        }

        [Fact]
        public void FreshStoreStoresSchemaVersion()
        {
            string store = "store-" + Guid.NewGuid();
            DefaultProvider provider = Host.StartOn(store, "allowPageHistory", "true");
            // allowPageHistory set to "true" in the settings shows up in AllowPageHistory.
            Assert.True(provider.AllowPageHistory);
            // global variables live in the application "_"
            DefaultProvider global = Host.StartOn(store, "applicationName", "_");
            // SchemaVersion holds the build part of the assembly version, the same string Build()
            // returns.
            Assert.Equal(Build(), global.GetVariable("SchemaVersion"));
        }

        [Fact]
        public void SecondStartDoesNotUpgradeAgain()
        {
            string store = "store-" + Guid.NewGuid();
            Host.StartOn(store);
            // an upgrade writes SchemaVersion again, which sets Value on the row in this request
            Variable key = new Variable();
            key.Application = "_";
            key.Name = "SchemaVersion";
            Variable row = (Variable)OdbClass.LoadByPrimaryKey(key, NolicsHelper.SetConnection(store, "cms"), ObDataCache.Current);
            List<string> writes = new List<string>();
            // Collects the names of properties changed on the row, to check later whether Value
            // was written.
            row.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e) { writes.Add(e.PropertyName); };

            Host.StartOn(store);
            // The stored build already matches, so the second start writes nothing.
            Assert.Empty(writes);

            // an unreadable version counts as a fresh install: upgraded and written again
            DefaultProvider global = Host.StartOn(store, "applicationName", "_");
            global.SetVariable("SchemaVersion", "");
            Host.StartOn(store);
            Assert.Equal(Build(), global.GetVariable("SchemaVersion"));
            // Value shows up among the writes, so this start rewrote the row.
            Assert.Contains("Value", writes);

            // an older build upgrades this store too: the SQL-only steps have nothing to do here
            global.SetVariable("SchemaVersion", "1");
            Host.StartOn(store);
            Assert.Equal(Build(), global.GetVariable("SchemaVersion"));
        }

        [Fact]
        public void SettingsAreRead()
        {
            // Settings are passed as name/value pairs.
            DefaultProvider provider = Host.Start("description", "", "allowPageWorkflow", "true",
                "pageWorkflowType", typeof(OwnWorkflow).AssemblyQualifiedName, "securityProviderName", "Other", "defaultLanguageID", "1033");
            // a missing description takes the library's message M0000
            ResourceManager messages = new ResourceManager("Telerik.Cms.Data.Resources.Messages", typeof(DefaultProvider).Assembly);
            Assert.Equal(messages.GetString("M0000"), provider.Description);
            Assert.True(provider.AllowPageWorkflow);
            Assert.False(provider.AllowPageHistory);
            Assert.Equal(typeof(OwnWorkflow), provider.PageWorkflowType);
            Assert.Equal("Other", provider.SecurityProviderName);
            // Application is "/" when no applicationName is given.
            Assert.Equal("/", provider.Application);
            Assert.Equal(OutputCachingMode.AspNet, provider.CachingMode);
            // By default, output caching is AspNet and goes through AspNetCachingProvider.
            Assert.IsType<AspNetCachingProvider>(provider.Cache.Provider);

            // The NoCache name leaves Cache null and CachingMode None; with no pageWorkflowType
            // given, the workflow type is PageWorkflow.
            provider = Host.Start("cachingProviderName", CachingManager.NoCache);
            Assert.Equal(OutputCachingMode.None, provider.CachingMode);
            Assert.Null(provider.Cache);
            Assert.Equal(typeof(PageWorkflow), provider.PageWorkflowType);
        }

        [Fact]
        public void BadSettingsRaiseProviderException()
        {
            // "yes" and "1" are not accepted as booleans, and the message names the expected type.
            Assert.Contains("boolean", Assert.Throws<ProviderException>(() => Host.Start("allowPageHistory", "yes")).Message);
            Assert.Throws<ProviderException>(() => Host.Start("allowPageWorkflow", "1"));
            // A language ID that is not a number fails with a message mentioning integer.
            Assert.Contains("integer", Assert.Throws<ProviderException>(() => Host.Start("defaultLanguageID", "en")).Message);
        }

        [Fact]
        public void VariablesAndHomePage()
        {
            string store = "store-" + Guid.NewGuid();
            DefaultProvider provider = Host.StartOn(store);
            provider.SetVariable("x", "1");
            // Setting x twice keeps a single value, the last one.
            provider.SetVariable("x", "2");
            Host.NewRequest();
            Assert.Equal("2", provider.GetVariable("x"));
            // A missing variable reads as an empty string, not null.
            Assert.Equal("", provider.GetVariable("none"));
            // Variables are kept per application: another applicationName on the same store does
            // not see x.
            Assert.Equal("", Host.StartOn(store, "applicationName", "other").GetVariable("x"));

            ICmsPage page = Host.NewPage(provider, "home", Guid.Empty, 0);
            List<string> executed = new List<string>();
            provider.Executed += delegate(object sender, ExecutedEventArgs e) { executed.Add(e.CommandName + " " + e.ID); };
            // SetHomePage stores the page ID as HomePageID and raises one Executed event,
            // SetHomePage, with that ID.
            provider.SetHomePage(page);
            Host.NewRequest();
            Assert.Equal(page.ID.ToString(), provider.GetVariable("HomePageID"));
            Assert.Equal(new[] { "SetHomePage " + page.ID }, executed);
        }

        [Fact]
        public void StartMakesTemplatesFromMasterFiles()
        {
            string path = UrlHelper.ApplicationPath;
            string folder = AddMasters(Path.Combine(Path.GetTempPath(), "cms-" + Guid.NewGuid()), "default", "home");
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "App_Themes", "Basic"));
                Directory.CreateDirectory(Path.Combine(folder, "App_Themes", "Zen"));
                string store = "store-" + Guid.NewGuid();
                DefaultProvider provider = Host.StartOn(store);
                Host.NewRequest();
                // Each line shows name, master path, theme and workflow status; only default is
                // given a theme, Basic, and both have status 5.
                Assert.Equal(new[] { "default ~/App_Master/default.master Basic 5", "home ~/App_Master/home.master  5" },
                    Describe(provider.GetTemplates()));

                // a second start finds every template and makes none again
                Host.StartOn(store);
                Host.NewRequest();
                // The count stays at two after the second start.
                Assert.Equal(2, provider.GetTemplates().Count);
            }
            finally
            {
                UrlHelper.ApplicationPath = path;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StartBreaksDeletesAndRenamesTemplates()
        {
            string path = UrlHelper.ApplicationPath;
            string folder = AddMasters(Path.Combine(Path.GetTempPath(), "cms-" + Guid.NewGuid()), "default", "home");
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "App_Themes", "Basic"));
                string store = "store-" + Guid.NewGuid();
                DefaultProvider provider = Host.StartOn(store);
                CmsPage page = (CmsPage)provider.CreatePage("products", Guid.Empty);
                // The page uses the home template, looked up here as "HOME".
                page.Template = (IPageTemplate)provider.GetPage(provider.GetTemplate("HOME").ID, false);
                provider.SavePage(page);

                // gone and used: Broken; gone and unused: deleted
                File.Delete(Path.Combine(folder, "App_Master", "home.master"));
                File.Delete(Path.Combine(folder, "App_Master", "default.master"));
                // Restarts after both master files are gone.
                Host.NewRequest();
                Host.StartOn(store);
                Host.NewRequest();
                // home remains because a page uses it, while default, unused, is deleted; home
                // appears with false but not with true.
                Assert.Equal(new[] { "home" }, Host.TemplateNames(provider.GetTemplates()));
                Assert.Equal(new[] { "home" }, Host.TemplateNames(provider.GetTemplates(false)));
                Assert.Empty(provider.GetTemplates(true));

                // back again: Broken is cleared; a template made after the first start gets no theme
                AddMasters(folder, "default", "home");
                Host.NewRequest();
                Host.StartOn(store);
                Host.NewRequest();
                // With the masters back, both are listed under true; default is made again, and
                // gets no theme although Basic still exists.
                Assert.Equal(new[] { "default ~/App_Master/default.master  5", "home ~/App_Master/home.master  5" },
                    Describe(provider.GetTemplates(true)));

                // a name taken by a template of another master gets a digit
                IPageTemplate other = provider.CreateTemplate("news");
                ((PageTemplate)other).MasterPage = "~/App_Master/home.master";
                provider.SavePage(other);
                // news.master appears while the name news belongs to a template of home.master, so
                // the new template is named news1.
                AddMasters(folder, "news");
                Host.NewRequest();
                Host.StartOn(store);
                Host.NewRequest();
                Assert.Equal("~/App_Master/news.master", ((CmsTemplateContent)provider.GetTemplate("news1")).MasterPage);
                // Four templates: default, home, news and news1.
                Assert.Equal(4, provider.GetTemplates().Count);
            }
            finally
            {
                UrlHelper.ApplicationPath = path;
                Directory.Delete(folder, true);
            }
        }

        private static string Build()
        {
            // The build part of the assembly version as a string, the form in which SchemaVersion
            // is stored.
            return typeof(DefaultProvider).Assembly.GetName().Version.Build.ToString();
        }

        /// <summary>Writes the master files in the application folder and points UrlHelper at it.</summary>
        private static string AddMasters(string folder, params string[] masters)
        {
            Directory.CreateDirectory(Path.Combine(folder, "App_Master"));
            foreach (string master in masters)
            {
                File.WriteAllText(Path.Combine(folder, "App_Master", master + ".master"), "<%@ Master %>");
            }
            // Sets the static ApplicationPath; every caller restores it in finally.
            UrlHelper.ApplicationPath = folder;
            return folder;
        }

        private static string[] Describe(IList templates)
        {
            List<string> result = new List<string>();
            foreach (CmsTemplateContent t in templates)
            {
                // An empty theme leaves two spaces in a row, as the expected strings show.
                result.Add(t.Name + " " + t.MasterPage + " " + t.Theme + " " + t.WorkflowStatus);
            }
            // GetTemplates(bool) names no order
            result.Sort(StringComparer.Ordinal);
            return result.ToArray();
        }
    }
}

// Does the host's part for the tests: starts DefaultProvider as the CMS host would, each time on
// a fresh in-memory store, and begins a new request (a fresh identity map) when asked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Threading;
using Nolics.ORMapper.Base;
using Telerik.Cms.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Cms.Data.Tests
{
    static class Host
    {
        /// <summary>Starts on a fresh store (a new connection string name), with settings as name, value pairs.</summary>
        public static DefaultProvider Start(params string[] settings)
        {
            return StartOn("store-" + Guid.NewGuid(), settings);
        }

        /// <summary>Starts on the named store, with settings as name, value pairs.</summary>
        public static DefaultProvider StartOn(string connectionStringName, params string[] settings)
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

        /// <summary>Runs the action as the given user, restoring the current one.</summary>
        public static void As(string user, Action action)
        {
            IPrincipal old = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user), new string[0]);
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentPrincipal = old;
            }
        }

        /// <summary>The names of the templates, sorted.</summary>
        public static string[] TemplateNames(IList templates)
        {
            List<string> names = new List<string>();
            foreach (CmsTemplateContent template in templates)
            {
                names.Add(template.Name);
            }
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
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

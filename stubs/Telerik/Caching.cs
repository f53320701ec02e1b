// Stand-in for the CMS host's assemblies, which can't be had: caching (the caching manager and
// its providers, and the page cache settings). Plain in-memory code, written from the callers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;

namespace Telerik.Caching
{
    /// <summary>Base class of the caching providers a <see cref="CachingManager"/> works with.</summary>
    public abstract class CachingProvider : ProviderBase
    {
        protected CachingProvider(string name)
        {
            Initialize(name, new NameValueCollection());
        }
    }

    /// <summary>The caching provider backed by the ASP.NET cache; the default one.</summary>
    public class AspNetCachingProvider : CachingProvider
    {
        public const string DefaultName = "AspNet";

        public AspNetCachingProvider()
            : this(DefaultName)
        {
        }

        public AspNetCachingProvider(string name)
            : base(name)
        {
        }
    }

    /// <summary>
    /// Gives access to a caching provider by name. The providers are registered in memory; the
    /// ASP.NET provider is registered under <see cref="AspNetCachingProvider.DefaultName"/> and is
    /// the default one.
    /// </summary>
    public class CachingManager
    {
        /// <summary>The provider name that turns caching off.</summary>
        public static readonly string NoCache = "NoCache";

        private static readonly object sync = new object();
        private static readonly Dictionary<string, CachingProvider> providers = CreateProviders();
        private static string defaultProviderName = AspNetCachingProvider.DefaultName;

        private readonly CachingProvider provider;

        /// <summary>A manager for the default provider.</summary>
        public CachingManager()
            : this(DefaultProviderName)
        {
        }

        /// <summary>A manager for the provider registered under <paramref name="providerName"/>.</summary>
        public CachingManager(string providerName)
        {
            lock (sync)
            {
                if (providerName == null || !providers.TryGetValue(providerName, out provider))
                {
                    throw new ProviderException(string.Format("No caching provider named '{0}' is registered.", providerName));
                }
            }
        }

        /// <summary>The provider this manager works with.</summary>
        public CachingProvider Provider
        {
            get { return provider; }
        }

        /// <summary>Name of the provider used by the parameterless constructor.</summary>
        public static string DefaultProviderName
        {
            get { lock (sync) { return defaultProviderName; } }
        }

        private static Dictionary<string, CachingProvider> CreateProviders()
        {
            Dictionary<string, CachingProvider> result = new Dictionary<string, CachingProvider>(StringComparer.OrdinalIgnoreCase);
            AspNetCachingProvider aspNet = new AspNetCachingProvider();
            result.Add(aspNet.Name, aspNet);
            return result;
        }
    }

    /// <summary>Output-cache settings of a page.</summary>
    public interface ICacheSettings
    {
        /// <summary>Cache duration in seconds.</summary>
        int Duration { get; }

        /// <summary>Whether the expiration slides with each hit.</summary>
        bool SlidingExpiration { get; }
    }

    public class CacheSettings : ICacheSettings
    {
        private readonly int duration;
        private readonly bool slidingExpiration;

        public CacheSettings(int duration, bool slidingExpiration)
        {
            this.duration = duration;
            this.slidingExpiration = slidingExpiration;
        }

        public int Duration { get { return duration; } }
        public bool SlidingExpiration { get { return slidingExpiration; } }
    }
}

// Stand-in for the CMS host's assemblies, which can't be had: data access (the ORM connection per
// connection string, the application name, paging queries). It hands out the in-memory provider
// of the ORM replacement; nothing reaches a database. Written from the callers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess
{
    /// <summary>Connects the ORM to a database named by a connection string name.</summary>
    public static class NolicsHelper
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, OdbDataProvider> providers =
            new Dictionary<string, OdbDataProvider>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The ORM provider of the connection string name: one in-memory store per name in the
        /// process, so every caller that names the same connection sees the same rows. A missing
        /// name counts as the empty name.
        /// </summary>
        /// <param name="connectionStringName">Name of the connection string.</param>
        /// <param name="providerName">Name of the CMS provider that connects.</param>
        public static OdbDataProvider SetConnection(string connectionStringName, string providerName)
        {
            string key = connectionStringName ?? string.Empty;
            lock (sync)
            {
                OdbDataProvider provider;
                if (!providers.TryGetValue(key, out provider))
                {
                    provider = new MemoryDataProvider();
                    providers.Add(key, provider);
                }
                return provider;
            }
        }
    }

    /// <summary>Reads the application a provider serves from its configuration.</summary>
    public static class ApplicationHelper
    {
        /// <summary>The "applicationName" entry of the configuration, or "/" when it is absent or empty.</summary>
        public static string GetApplication(NameValueCollection config)
        {
            string name = config == null ? null : config["applicationName"];
            return string.IsNullOrEmpty(name) ? "/" : name;
        }
    }

    /// <summary>Thrown when the database of a provider needs an upgrade the code is not trusted to run.</summary>
    public class ProviderDatabaseUpgradeException : Exception
    {
        public ProviderDatabaseUpgradeException(System.Configuration.Provider.ProviderBase provider)
            : base(string.Format("The database of the provider '{0}' must be upgraded, which needs full trust.",
                provider == null ? null : provider.Name))
        {
        }
    }
}

namespace Telerik.DataAccess.Providers
{
    /// <summary>
    /// A query that loads one page of its results: Load(toRow, fromRow, out totalRows) of the
    /// ORM's <see cref="Query{T}"/> gives rows [fromRow, toRow) and the number of all matches.
    /// </summary>
    public class PagingQuery<T> : Query<T> where T : class, IOdbClass
    {
    }
}

namespace Telerik.DataAccess.CustomTypes
{
    // The library imports this namespace; nothing in it is used.
    internal static class CustomTypesNamespace
    {
    }
}

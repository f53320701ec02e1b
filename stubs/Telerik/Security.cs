// Stand-in for the CMS host's assemblies, which can't be had: security (the security manager and
// its named providers, which keep permissions in memory per object and role; the user manager;
// permissions). Plain in-memory code, written from the callers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Threading;
using Telerik.Cms;
using Telerik.Security.Permissions;

namespace Telerik.Security
{
    /// <summary>
    /// A named security provider: it keeps, in memory, the grant and deny masks set on each secured
    /// object for each role provider and role, and the roles that are unrestricted.
    /// One instance exists per name in a process.
    /// </summary>
    public class SecurityProvider : ProviderBase
    {
        private readonly object sync = new object();

        // object key -> role provider -> role (lower case) -> {grant, deny}
        private readonly Dictionary<object, Dictionary<string, Dictionary<string, int[]>>> store =
            new Dictionary<object, Dictionary<string, Dictionary<string, int[]>>>();

        private readonly List<string> unrestrictedRoles = new List<string>();

        internal SecurityProvider(string name)
        {
            Initialize(name, new NameValueCollection());
            unrestrictedRoles.Add("administrators");
        }

        /// <summary>Roles that have every right on every object ("administrators" by default). Compared case-insensitively.</summary>
        public IList<string> UnrestrictedRoles
        {
            get { return unrestrictedRoles; }
        }

        internal object Sync
        {
            get { return sync; }
        }

        /// <summary>The entries stored on the object itself for the role provider (role -> {grant, deny}); null when none.</summary>
        internal Dictionary<string, int[]> GetOwn(object key, string roleProvider, bool create)
        {
            Dictionary<string, Dictionary<string, int[]>> byProvider;
            if (!store.TryGetValue(key, out byProvider))
            {
                if (!create)
                {
                    return null;
                }
                byProvider = new Dictionary<string, Dictionary<string, int[]>>(StringComparer.OrdinalIgnoreCase);
                store.Add(key, byProvider);
            }

            string rp = roleProvider ?? string.Empty;
            Dictionary<string, int[]> byRole;
            if (!byProvider.TryGetValue(rp, out byRole) && create)
            {
                byRole = new Dictionary<string, int[]>(StringComparer.Ordinal);
                byProvider.Add(rp, byRole);
            }
            return byRole;
        }

        internal bool HasOwn(object key)
        {
            Dictionary<string, Dictionary<string, int[]>> byProvider;
            if (!store.TryGetValue(key, out byProvider))
            {
                return false;
            }
            foreach (Dictionary<string, int[]> byRole in byProvider.Values)
            {
                if (byRole.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        internal void RemoveOwn(object key)
        {
            store.Remove(key);
        }

        internal IEnumerable<string> RoleProvidersOf(object key)
        {
            Dictionary<string, Dictionary<string, int[]>> byProvider;
            if (store.TryGetValue(key, out byProvider))
            {
                return new List<string>(byProvider.Keys);
            }
            return new string[0];
        }
    }

    /// <summary>
    /// Reads and writes the permissions of secured objects through a named
    /// <see cref="SecurityProvider"/>. An object that inherits permissions takes those of its
    /// parent (<see cref="ISecured.Parent"/>), with the entries set on itself taking precedence
    /// role by role. Role names are stored in lower case.
    /// </summary>
    public class SecurityManager
    {
        private static readonly object registrySync = new object();
        private static readonly Dictionary<string, SecurityProvider> providers =
            new Dictionary<string, SecurityProvider>(StringComparer.OrdinalIgnoreCase);
        private static string defaultProviderName = "Default";

        private readonly SecurityProvider provider;

        /// <summary>A manager for the default provider (<see cref="DefaultProviderName"/>).</summary>
        public SecurityManager()
            : this(DefaultProviderName)
        {
        }

        /// <summary>A manager for the provider with the given name; the provider is made on first use of the name.</summary>
        public SecurityManager(string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
            {
                throw new ArgumentNullException("providerName");
            }
            lock (registrySync)
            {
                if (!providers.TryGetValue(providerName, out provider))
                {
                    provider = new SecurityProvider(providerName);
                    providers.Add(providerName, provider);
                }
            }
        }

        /// <summary>Name of the provider used by the parameterless constructor ("Default").</summary>
        public static string DefaultProviderName
        {
            get { lock (registrySync) { return defaultProviderName; } }
        }

        public SecurityProvider Provider
        {
            get { return provider; }
        }

        /// <summary>Stores the grant and deny masks for each of the roles on the item, replacing earlier ones.</summary>
        public void SetPermissions(ISecured item, int grant, int deny, string roleProvider, params string[] roles)
        {
            object key = KeyOf(item);
            if (roles == null)
            {
                return;
            }
            lock (provider.Sync)
            {
                Dictionary<string, int[]> own = provider.GetOwn(key, roleProvider, true);
                foreach (string role in roles)
                {
                    if (role != null)
                    {
                        own[role.ToLowerInvariant()] = new int[] { grant, deny };
                    }
                }
            }
        }

        /// <summary>The effective permissions of the item for the role provider, one entry per role.</summary>
        public IEnumerable<IAccessPermisson> GetPermissions(ISecured item, string roleProvider)
        {
            List<IAccessPermisson> result = new List<IAccessPermisson>();
            lock (provider.Sync)
            {
                foreach (KeyValuePair<string, int[]> entry in Effective(item, roleProvider, 0))
                {
                    result.Add(new AccessPermission(entry.Key, entry.Value[0], entry.Value[1]));
                }
            }
            result.Sort(delegate (IAccessPermisson a, IAccessPermisson b) { return string.CompareOrdinal(a.Role, b.Role); });
            return result;
        }

        /// <summary>
        /// Re-derives the item's permissions from its parent: an inheriting item drops the entries
        /// set on itself and follows its parent; an item that does not inherit and has no entries
        /// of its own starts from a copy of its parent's effective permissions.
        /// </summary>
        public void ResetPermissions(ISecured item)
        {
            object key = KeyOf(item);
            ISecuredBase secured = item as ISecuredBase;
            bool inherits = secured != null && secured.InheritsPermissions;
            lock (provider.Sync)
            {
                if (inherits)
                {
                    provider.RemoveOwn(key);
                    return;
                }

                if (provider.HasOwn(key))
                {
                    return;
                }

                ISecured parent = item.Parent;
                if (parent == null)
                {
                    return;
                }

                List<string> roleProviders = new List<string>();
                CollectRoleProviders(parent, roleProviders, 0);
                foreach (string rp in roleProviders)
                {
                    Dictionary<string, int[]> effective = Effective(parent, rp, 0);
                    if (effective.Count == 0)
                    {
                        continue;
                    }
                    Dictionary<string, int[]> own = provider.GetOwn(key, rp, true);
                    foreach (KeyValuePair<string, int[]> e in effective)
                    {
                        own[e.Key] = new int[] { e.Value[0], e.Value[1] };
                    }
                }
            }
        }

        /// <summary>True for the roles listed in the provider's <see cref="SecurityProvider.UnrestrictedRoles"/>.</summary>
        public bool IsRoleUnrestricted(string role)
        {
            if (role == null)
            {
                return false;
            }
            lock (provider.Sync)
            {
                foreach (string r in provider.UnrestrictedRoles)
                {
                    if (string.Equals(r, role, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void CollectRoleProviders(ISecured item, List<string> result, int depth)
        {
            if (item == null || depth > 256)
            {
                return;
            }
            foreach (string rp in provider.RoleProvidersOf(KeyOf(item)))
            {
                if (!result.Contains(rp))
                {
                    result.Add(rp);
                }
            }
            ISecuredBase secured = item as ISecuredBase;
            if (secured != null && secured.InheritsPermissions)
            {
                CollectRoleProviders(item.Parent, result, depth + 1);
            }
        }

        private Dictionary<string, int[]> Effective(ISecured item, string roleProvider, int depth)
        {
            Dictionary<string, int[]> result = new Dictionary<string, int[]>(StringComparer.Ordinal);
            if (item == null)
            {
                return result;
            }

            ISecuredBase secured = item as ISecuredBase;
            if (secured != null && secured.InheritsPermissions && depth < 256)
            {
                ISecured parent = item.Parent;
                if (parent != null)
                {
                    foreach (KeyValuePair<string, int[]> e in Effective(parent, roleProvider, depth + 1))
                    {
                        result[e.Key] = e.Value;
                    }
                }
            }

            Dictionary<string, int[]> own = provider.GetOwn(KeyOf(item), roleProvider, false);
            if (own != null)
            {
                foreach (KeyValuePair<string, int[]> e in own)
                {
                    result[e.Key] = e.Value;
                }
            }
            return result;
        }

        /// <summary>Permissions are kept under the object's ID when it has one, otherwise under the object itself.</summary>
        private static object KeyOf(ISecured item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            IPageBase page = item as IPageBase;
            if (page != null)
            {
                return page.ID;
            }
            return item;
        }

        private sealed class AccessPermission : IAccessPermisson
        {
            private readonly string role;
            private readonly int grant;
            private readonly int deny;

            public AccessPermission(string role, int grant, int deny)
            {
                this.role = role;
                this.grant = grant;
                this.deny = deny;
            }

            public string Role { get { return role; } }
            public int Grant { get { return grant; } }
            public int Deny { get { return deny; } }
        }
    }

    /// <summary>The current user and the role provider.</summary>
    public class UserManager
    {
        private static UserManager defaultManager = new UserManager("Default");

        private readonly ProviderBase roleProvider;

        /// <param name="roleProviderName">Name of the role provider roles are read from.</param>
        public UserManager(string roleProviderName)
        {
            roleProvider = new NamedRoleProvider(roleProviderName);
        }

        /// <summary>The default user manager.</summary>
        public static UserManager Default
        {
            get { return defaultManager; }
        }

        /// <summary>The role provider (only its name is used).</summary>
        public ProviderBase RoleProvider
        {
            get { return roleProvider; }
        }

        /// <summary>The name of <see cref="Thread.CurrentPrincipal"/>, or an empty string when there is none.</summary>
        public static string GetCurrentUserName()
        {
            System.Security.Principal.IPrincipal principal = Thread.CurrentPrincipal;
            if (principal == null || principal.Identity == null || principal.Identity.Name == null)
            {
                return string.Empty;
            }
            return principal.Identity.Name;
        }

        private sealed class NamedRoleProvider : ProviderBase
        {
            public NamedRoleProvider(string name)
            {
                Initialize(name, new NameValueCollection());
            }
        }
    }
}

namespace Telerik.Security.Permissions
{
    using System.Security.Permissions;

    /// <summary>An object whose permissions are kept by a security manager.</summary>
    public interface ISecured
    {
        /// <summary>The object permissions are inherited from.</summary>
        ISecured Parent { get; set; }
    }

    /// <summary>A secured object that may inherit the permissions of its parent.</summary>
    public interface ISecuredBase : ISecured
    {
        new ISecuredBase Parent { get; set; }

        /// <summary>Whether the object takes the permissions of its parent.</summary>
        bool InheritsPermissions { get; set; }

        /// <summary>Name of the security provider that keeps the object's permissions.</summary>
        string SecurityProviderName { get; }
    }

    /// <summary>An object that has an owner.</summary>
    public interface IOwnership
    {
    }

    /// <summary>The grant and deny masks of one role.</summary>
    public interface IAccessPermisson
    {
        string Role { get; }
        int Grant { get; }
        int Deny { get; }
    }

    /// <summary>Base class of the descriptions of the rights of a kind of object.</summary>
    public abstract class Rights
    {
    }

    /// <summary>Marks a member whose result is filtered by permissions.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class SecuredAttribute : Attribute
    {
    }

    /// <summary>A permission: the rights granted and denied, or everything when unrestricted.</summary>
    public class ApplicationPermission
    {
        private readonly int grant;
        private readonly int deny;
        private readonly bool unrestricted;

        /// <summary>An empty permission: nothing granted.</summary>
        public ApplicationPermission()
        {
        }

        public ApplicationPermission(int grant, int deny)
        {
            this.grant = grant;
            this.deny = deny;
        }

        public ApplicationPermission(PermissionState state)
        {
            this.unrestricted = state == PermissionState.Unrestricted;
        }

        public int Grant { get { return grant; } }
        public int Deny { get { return deny; } }

        public bool IsUnrestricted()
        {
            return unrestricted;
        }

        /// <summary>Grants and denies of both; a null <paramref name="other"/> gives a copy of this one.</summary>
        public ApplicationPermission Union(ApplicationPermission other)
        {
            if (other == null)
            {
                return new ApplicationPermission(grant, deny, unrestricted);
            }
            return new ApplicationPermission(grant | other.grant, deny | other.deny, unrestricted || other.unrestricted);
        }

        /// <summary>
        /// The effective permission of the roles on the item: the union of the entries of the given
        /// roles and of "everyone", and unrestricted when one of the roles is unrestricted.
        /// </summary>
        public static ApplicationPermission BuildPermission(ISecured item, string roleProvider, params string[] roles)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            ISecuredBase secured = item as ISecuredBase;
            Telerik.Security.SecurityManager manager = secured != null && !string.IsNullOrEmpty(secured.SecurityProviderName)
                ? new Telerik.Security.SecurityManager(secured.SecurityProviderName)
                : new Telerik.Security.SecurityManager();

            List<string> wanted = new List<string>();
            wanted.Add("everyone");
            ApplicationPermission result = new ApplicationPermission();
            if (roles != null)
            {
                foreach (string role in roles)
                {
                    if (role == null)
                    {
                        continue;
                    }
                    wanted.Add(role.ToLowerInvariant());
                    if (manager.IsRoleUnrestricted(role))
                    {
                        result = result.Union(new ApplicationPermission(PermissionState.Unrestricted));
                    }
                }
            }

            foreach (IAccessPermisson p in manager.GetPermissions(item, roleProvider))
            {
                if (wanted.Contains(p.Role.ToLowerInvariant()))
                {
                    result = result.Union(new ApplicationPermission(p.Grant, p.Deny));
                }
            }
            return result;
        }

        private ApplicationPermission(int grant, int deny, bool unrestricted)
        {
            this.grant = grant;
            this.deny = deny;
            this.unrestricted = unrestricted;
        }
    }
}

/*
 * Maps the root page record of the sf_CmsRootPage table and serves as the top of the page tree for
 * security checks. Each read of Pages runs a fresh GetRootPages load for this object's provider
 * and application. Permission reads go through GetPermissions, which fills a cache per role
 * provider from the security manager on first use. SetPermissions writes through the security
 * manager and then drops the whole cache, so the next read reloads it. The overloads without a
 * role provider use the default user manager's role provider name, while parent, inheritance and
 * owner have fixed values.
 */
namespace Telerik.Cms.Data
{
	using System;
	using System.Collections.Generic;
	using Nolics.ORMapper.Base;
	
	using Telerik.Cms.Security;
    using Telerik.Security;
	using Telerik.Security.Permissions;

	[NObject(TableName = "sf_CmsRootPage")]
	public class RootPage : PageBase , IRootPage, IPagesContainer, ISecuredBase, ISecured, IOwnership
	{
		/// <summary>
		/// Cache keyed by role provider name, then by role. It stays null until the first
		/// GetPermissions call and is set back to null by SetPermissions.
		/// </summary>
		protected Dictionary<string, IDictionary<string, ApplicationPermission>> permissions = null;

		public RootPage()
		{
			OdbClassHelper.ContructClass(this);
		}

		protected override void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			base.nn_LoadDSData(serInfo);
		}

		protected override void nn_LoadedDSData(GroupLoader loader)
		{
			base.nn_LoadedDSData(loader);
		}

		protected override void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			base.nn_SaveDSData(serInfo);
		}

		protected override void nn_DeleteObject()
		{
			base.nn_DeleteObject();
		}

		protected override void nn_verifyData()
		{
			base.nn_verifyData();
		}

		protected override void nn_undo()
		{
			base.nn_undo();
		}

		protected override void nn_committed()
		{
			base.nn_committed();
		}

		protected override ObKey nn_GetForeignKey(int index)
		{
			return base.nn_GetForeignKey(index);
		}

		protected override ObKey nn_GetForeignKey(System.Type keyType)
		{
			return base.nn_GetForeignKey(keyType);
		}

        #region IPagesContainer Members

        [Secured]
        public System.Collections.IList Pages
        {
            get
            {
                // A new query is built and fully loaded on every get, using the provider from this
                // object's IOdbView so the pages come from the same data source.
                GetRootPages pages = new GetRootPages();
                pages.Provider = ((IOdbView)this).Provider;
                pages.Application = this.Application;
                pages.LoadAll();

                return pages;
            }
        }

        #endregion

        #region ISecuredBase Members

        /// <summary>
        /// The root has no parent: the getter returns null and the setter discards its value.
        /// </summary>
        Telerik.Security.Permissions.ISecuredBase Telerik.Security.Permissions.ISecuredBase.Parent
        {
            get
            {
                return null;
            }
            set
            {
                   
            }
        }
        
        /// <summary>
        /// Always reads false, and the setter discards the value, so SetInheritance and
        /// BreakInheritance leave it unchanged.
        /// </summary>
        public bool InheritsPermissions
        {
            get
            {
                return false;                
            }
            set
            {
                
            }
        }

        public string ObjectType
        {
            get
            {
                return typeof(ICmsPage).FullName;
            }
        }

        public string SecurityProviderName
        {
            get
            {
                return DefaultProvider.Current.SecurityManager.Provider.Name;
            }
        }

        /// <summary>
        /// Merges, for each role, an unrestricted permission if the security manager marks the role
        /// unrestricted, then that role's cached entry, and finally the "everyone" entry. For
        /// example, roles {"Editors"} yields the "editors" entry unioned with "everyone". Null
        /// roles skip everything and return an empty ApplicationPermission, while an empty array
        /// picks up only "everyone".
        /// </summary>
        public ApplicationPermission GetPermission(string roleProvider, params string[] roles)
        {            
            ApplicationPermission result = null;

            if (roles != null)
            {
                IDictionary<string, ApplicationPermission> permissions = this.GetPermissions(roleProvider);

                foreach (string role in roles)
                {
                    if (DefaultProvider.Current.SecurityManager.IsRoleUnrestricted(role))
                    {
                        result = new ApplicationPermission(System.Security.Permissions.PermissionState.Unrestricted).Union(result);
                    }


                    ApplicationPermission perm;

                    // The role name is lowercased before the lookup.
                    if (permissions.TryGetValue(role.ToLower(), out perm))
                    {
                        result = perm.Union(result);
                    }
                }

                ApplicationPermission p;

                // The "everyone" entry is merged once per call, after the loop, but only when
                // roles is non-null.
                if (permissions.TryGetValue("everyone", out p))
                {
                    result = p.Union(result);
                }
            }
            // No role matched and no "everyone" entry was found, so an empty permission is
            // returned instead of null.
            if (result == null)
            {
                result = new ApplicationPermission();
            }

            return result;
        }

        public void SetPermissions(int grant, int deny, string roleProvider, params string[] roles)
        {
            DefaultProvider.Current.SecurityManager.SetPermissions(this, grant, deny, roleProvider, roles);
            // Clears the cached entries for every role provider, not just this one, so later reads
            // fetch fresh data.
            this.permissions = null;
        }

        public IDictionary<string, ApplicationPermission> GetPermissions(string roleProvider)
        {
            if (this.permissions == null)
            {
                this.permissions = new Dictionary<string, IDictionary<string, ApplicationPermission>>();
            }

            IDictionary<string, ApplicationPermission> res;

            // Only the first request for a provider queries the security manager; later calls
            // return the same dictionary instance.
            if (!permissions.TryGetValue(roleProvider, out res))
            {
                res = new Dictionary<string, ApplicationPermission>();

                IEnumerable<IAccessPermisson> accessPermissions = DefaultProvider.Current.SecurityManager.GetPermissions(this, roleProvider);

                foreach (IAccessPermisson p in accessPermissions)
                {
                    // Dictionary.Add throws ArgumentException if two returned entries share the
                    // same role.
                    res.Add(p.Role, new ApplicationPermission(p.Grant, p.Deny));
                }

                this.permissions.Add(roleProvider, res);
            }

            return res;
        }

        public Rights GetRights()
        {
            return PageRights.Instance;
        }


        public void SetInheritance()
        {
            this.InheritsPermissions = true;

        }

        public void BreakInheritance(bool copyParentPermissions)
        {
            this.InheritsPermissions = false;
        }

        #endregion

        #region ISecured Members

        Telerik.Security.Permissions.ISecured Telerik.Security.Permissions.ISecured.Parent
        {
            get
            {
                // Delegates to ISecuredBase.Parent, so it reads null. The setter's cast throws
                // InvalidCastException when the value is not an ISecuredBase.
                return ((ISecuredBase)this).Parent;
            }
            set
            {
                ((ISecuredBase)this).Parent = (ISecuredBase)value;
            }
        }

        public ApplicationPermission GetPermission(params string[] roles)
        {
           // Uses the name of the default user manager's role provider.
           return this.GetPermission(UserManager.Default.RoleProvider.Name, roles);
        }

        public void SetPermissions(int grant, int deny, params string[] roles)
        {
            this.SetPermissions(grant, deny, UserManager.Default.RoleProvider.Name, roles);
        }

        public IDictionary<string, ApplicationPermission> Permissions
        {
            get { return this.GetPermissions(UserManager.Default.RoleProvider.Name); }
        }

        #endregion

        #region IOwnership Members

        public string Owner
        {
            get
            {
                // No owner is stored: the getter returns an empty string and the setter ignores
                // its value.
                return string.Empty;
            }
            set
            {
            }
        }

        public int DefaultOwnerRights
        {
            get 
	        { 
		        return PagePermission.DefaultOwnerRights; 
	        }
        }

        #endregion
    }
}

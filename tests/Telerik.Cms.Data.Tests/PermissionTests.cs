/*
 * Checks page security in the CMS data provider: rights set on the root page reach new pages
 * through their parents, role names match without regard to case, and breaking or restoring
 * inheritance changes what a page reports. Each test starts a provider through Host, sets rights
 * on the root with SetPermissions and creates pages with Host.NewPage. It then reads the pages
 * back with Reload, so every assertion sees the page as a new request loads it. The last test
 * shows that a page's permission collection keeps its values until SetPermissions is called on
 * that same page.
 */
using System;
using Telerik.Cms;
using Telerik.Cms.Data;
using Telerik.Cms.Security;
using Telerik.Security;
using Telerik.Security.Permissions;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    public class PermissionTests
    {
        /// <summary>
        /// Lower-case role list shared by several tests; the permission collections are later
        /// indexed by this same "editors" key.
        /// </summary>
        static readonly string[] Editors = { "editors" };

        /// <summary>
        /// Starts a new request and then loads the page for viewing (second argument false), so
        /// each assertion sees the stored state and not the object that made the change.
        /// </summary>
        static CmsPage Reload(DefaultProvider provider, Guid id)
        {
            Host.NewRequest();
            return (CmsPage)provider.GetPage(id, false);
        }

        [Fact]
        public void PagePermissionsOwnerAndInheritance()
        {
            // Runs as anna so that Owner can be checked against the user who created the page.
            Host.As("anna", () =>
            {
                DefaultProvider provider = Host.Start();
                RootPage root = (RootPage)provider.GetRootPage();
                root.SetPermissions(PageRights.View, 0, Editors);
                Guid id = Host.NewPage(provider, "p", Guid.Empty, 0).ID;

                CmsPage page = Reload(provider, id);
                // The page sets nothing of its own, so the View grant here comes from the root.
                Assert.Equal(PageRights.View, page.GetPermission(Editors).Grant);
                Assert.Equal("anna", page.Owner);
                Assert.Equal(typeof(ICmsPage).FullName, page.ObjectType);
                // The page records the name of the provider used by its provider's
                // SecurityManager.
                Assert.Equal(provider.SecurityManager.Provider.Name, page.SecurityProviderName);

                page.BreakInheritance(false);
                // Reloading proves that the broken inheritance was stored, not only set on the
                // object in memory.
                page = Reload(provider, id);
                Assert.False(page.InheritsPermissions);
            });
        }

        [Fact]
        public void PagesInheritFromTheRootThroughTheirParents()
        {
            DefaultProvider provider = Host.Start();
            RootPage root = (RootPage)provider.GetRootPage();
            // Worked case: Editors is granted View and denied Delete, and everyone is granted
            // Create; the child two levels down should combine these.
            root.SetPermissions(PageRights.View, PageRights.Delete, new[] { "Editors" });
            root.SetPermissions(PageRights.Create, 0, new[] { "everyone" });
            Guid parentId = Host.NewPage(provider, "parent", Guid.Empty, 0).ID;
            Guid childId = Host.NewPage(provider, "child", parentId, 0).ID;

            CmsPage child = Reload(provider, childId);
            // "EDITORS" in capitals still matches the role that was set as "Editors".
            ApplicationPermission editors = child.GetPermission(new[] { "EDITORS" });
            // View from Editors plus Create from everyone gives View | Create; the Delete deny is
            // kept apart in Deny.
            Assert.Equal(PageRights.View | PageRights.Create, editors.Grant);
            Assert.Equal(PageRights.Delete, editors.Deny);
            // guests has no entry of its own, so only everyone's Create applies.
            Assert.Equal(PageRights.Create, child.GetPermission(new[] { "guests" }).Grant);
            // administrators was never given rights here, yet is expected to be unrestricted.
            Assert.True(child.GetPermission(new[] { "administrators" }).IsUnrestricted());

            // the root itself: lower-cased role keys, "everyone" and unrestricted roles
            root = (RootPage)provider.GetRootPage();
            Assert.Equal(PageRights.View | PageRights.Create, root.GetPermission(new[] { "Editors" }).Grant);
            Assert.Equal(PageRights.Create, root.GetPermission(new[] { "guests" }).Grant);
            Assert.True(root.GetPermission(new[] { "administrators" }).IsUnrestricted());
            Assert.False(root.InheritsPermissions);
        }

        [Fact]
        public void BreakingInheritanceKeepsACopyUntilItIsRestored()
        {
            DefaultProvider provider = Host.Start();
            RootPage root = (RootPage)provider.GetRootPage();
            root.SetPermissions(PageRights.View, 0, Editors);
            Guid id = Host.NewPage(provider, "p", Guid.Empty, 0).ID;

            // broken on a page opened for edit (its own transaction is committed and kept)
            CmsPage page = (CmsPage)provider.GetPage(id, true);
            // Breaking inheritance on the edit copy keeps the page's current View grant as its
            // own.
            page.InheritsPermissions = false;
            // The root changes after the break; the broken page must not pick this up.
            root.SetPermissions(PageRights.View | PageRights.Modify, 0, Editors);
            page = Reload(provider, id);
            Assert.False(page.InheritsPermissions);
            Assert.Equal(PageRights.View, page.GetPermission(Editors).Grant);

            // SetInheritance restores inheritance, so the page now takes the root's View | Modify.
            page.SetInheritance();
            page = Reload(provider, id);
            Assert.True(page.InheritsPermissions);
            Assert.Equal(PageRights.View | PageRights.Modify, page.GetPermission(Editors).Grant);
        }

        [Fact]
        public void PermissionsAreCachedUntilSetPermissions()
        {
            DefaultProvider provider = Host.Start();
            RootPage root = (RootPage)provider.GetRootPage();
            root.SetPermissions(PageRights.View, 0, Editors);
            CmsPage page = Reload(provider, Host.NewPage(provider, "p", Guid.Empty, 0).ID);
            string roleProvider = UserManager.Default.RoleProvider.Name;

            // This first read fills the page's permission collection with View.
            Assert.Equal(PageRights.View, page.Permissions["editors"].Grant);
            root.SetPermissions(PageRights.All, 0, Editors);
            // Still View after the root moved to All: the page's collection keeps the values it
            // first read.
            Assert.Equal(PageRights.View, page.GetPermissions(roleProvider)["editors"].Grant);
            Assert.Equal(PageRights.All, root.Permissions["editors"].Grant);

            // Setting a right on the page itself refreshes its collection, so the root's All for
            // editors now shows beside the new writers entry.
            page.SetPermissions(PageRights.View, 0, new[] { "writers" });
            Assert.Equal(PageRights.All, page.GetPermissions(roleProvider)["editors"].Grant);
            Assert.Equal(PageRights.View, page.Permissions["writers"].Grant);
            root.SetPermissions(PageRights.Create, 0, Editors);
            // The root's own collection reflects each of its SetPermissions calls at once.
            Assert.Equal(PageRights.Create, root.Permissions["editors"].Grant);
        }
    }
}

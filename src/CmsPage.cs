/*
 * Maps one CMS page to the sf_CmsPageProps table and adds its URLs, per-language text, permissions
 * and cache settings on top of PageBase. Menu name, title, description, keywords, publishing and
 * workflow calls are forwarded to the current language version, cast to CmsPageContent. URLs live
 * in a lazily created Relation__Urls that is kept in Ordinal order, and adding or deleting URLs
 * needs a transaction from the page or the URL. Each persisted setting keeps a current value and
 * an original value: loading and saving carry both, undo copies originals back, and commit copies
 * current values into originals. Permissions are read through the default security manager and
 * cached per role provider until SetPermissions clears the cache.
 */
namespace Telerik.Cms.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.Security.Permissions;
    using System.Web;
    using System.Web.UI;

    using Nolics.ORMapper.Base;

    using Telerik;
    using Telerik.Cms;
    using Telerik.Cms.Configuration;
    using Telerik.Cms.Data.Resources;
    using Telerik.Cms.Security;
    using Telerik.Cms.Web;
    using Telerik.Caching;
    using Telerik.Framework;
    using Telerik.Localization;
    using Telerik.Security;
    using Telerik.Security.Permissions;

    using PersistenceMode = Telerik.Localization.Configuration.PersistenceMode;

    /// <summary>
    /// Represents a single page in the CMS.
    /// </summary>
    [NObject(TableName = "sf_CmsPageProps")]
    public class CmsPage : PageBase, ICmsPage
    {
        /// <summary>
        /// Cached result of StaticUrl. It is filled on the first read and only assigned there.
        /// </summary>
        private string staticUrl;
        /// <summary>
        /// Set after SortStaticUrls has sorted a loaded relation, so later calls skip the sort. It
        /// stays false while the page has fewer than two URLs, so those calls check again each
        /// time.
        /// </summary>
        private bool urlsSorted;
        /// <summary>
        /// Permission cache keyed by role provider name, then by role. It is null until
        /// GetPermissions builds it, and SetPermissions sets it back to null so every provider is
        /// read again.
        /// </summary>
        protected Dictionary<string, IDictionary<string, ApplicationPermission>> permissions;

        /// <summary>
        /// Each persisted field is paired with an ...Original field holding the value as last
        /// loaded or committed. nn_undo restores the originals, nn_committed refreshes them, and
        /// nn_SaveDSData passes both values to the serializer.
        /// </summary>
        private bool navigable;
        private bool navigableOriginal;
        private bool denyAnonymous;
        private bool denyAnonymousOriginal;
        private bool requireSSL;
        private bool requireSSLOriginal;
        private bool requireCaching;
        private bool requireCachingOriginal;
        private bool denyIndexing;
        private bool denyIndexingOriginal;
        private CmsPageType pageType;
        private CmsPageType pageTypeOriginal;
        private short defaultUrlIndex;
        private short defaultUrlIndexOriginal;
        private string externalUrl;
        private string externalUrlOriginal;
        private bool inheritsPermissionsImpl;
        private bool inheritsPermissionsImplOriginal;
        private string owner;
        private string ownerOriginal;
        private int cacheDuration;
        private int cacheDurationOriginal;
        private bool cacheSlidingExpiration;
        private bool cacheSlidingExpirationOriginal;
        private bool disableViewState;
        private bool disableViewStateOriginal;
        /// <summary>
        /// Backing relation for Urls and Urls_static. It is created on first use by Urls_static and
        /// created anew on each load in nn_LoadDSData.
        /// </summary>
        private Relation__Urls urlsRelation;

        /// <summary>
        /// Runs the mapper helper's construction on this instance. The application overload below
        /// does not call it and only hands the application to the base.
        /// </summary>
        public CmsPage()
        {
            OdbClassHelper.ContructClass(this);
        }

        public CmsPage(string application)
            : base(application)
        {
        }

        /// <summary>
        /// Gets or sets the text value of the page that will be displayed in the navigation menu.
        /// </summary>
        public string MenuName
        {
            // Returns an empty string when there is no current language version. The setter casts
            // without a check, so setting requires a current version of type CmsPageContent;
            // otherwise the cast or the member access throws.
            get
            {
                if (this.CurrentLanguageVersion != null)
                {
                    return ((CmsPageContent)this.CurrentLanguageVersion).MenuName;
                }

                return string.Empty;
            }

            set
            {
                ((CmsPageContent)this.CurrentLanguageVersion).MenuName = value;
            }
        }

        /// <summary>
        /// Same pattern as MenuName: an empty string when no language version is current, and the
        /// setter needs one.
        /// </summary>
        public string Description
        {
            get
            {
                if (this.CurrentLanguageVersion != null)
                {
                    return ((CmsPageContent)this.CurrentLanguageVersion).Description;
                }

                return string.Empty;
            }

            set
            {
                ((CmsPageContent)this.CurrentLanguageVersion).Description = value;
            }
        }

        /// <summary>
        /// Same pattern as MenuName, reading and writing the title of the current language version
        /// only.
        /// </summary>
        public string Title
        {
            get
            {
                if (this.CurrentLanguageVersion != null)
                {
                    return ((CmsPageContent)this.CurrentLanguageVersion).Title;
                }

                return string.Empty;
            }

            set
            {
                ((CmsPageContent)this.CurrentLanguageVersion).Title = value;
            }
        }

        /// <summary>
        /// Same pattern as MenuName, for the keywords of the current language version.
        /// </summary>
        public string Keywords
        {
            get
            {
                if (this.CurrentLanguageVersion != null)
                {
                    return ((CmsPageContent)this.CurrentLanguageVersion).Keywords;
                }

                return string.Empty;
            }

            set
            {
                ((CmsPageContent)this.CurrentLanguageVersion).Keywords = value;
            }
        }

        /// <summary>
        /// The getter only casts the base Parent. The setter ignores its value, so the parent
        /// cannot be changed through ICmsPage.
        /// </summary>
        ICmsPage ICmsPage.Parent
        {
            get
            {
                return (ICmsPage)this.Parent;
            }

            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Publishes only the current language version; other language versions of the page are not
        /// touched.
        /// </summary>
        public void Publish()
        {
            ((CmsPageContent)this.CurrentLanguageVersion).Publish();
        }

        /// <summary>
        /// Archives only the current language version.
        /// </summary>
        public void Archive()
        {
            ((CmsPageContent)this.CurrentLanguageVersion).Archive();
        }

        /// <summary>
        /// Every page returns the same value, taken from PagePermission rather than from this
        /// page's data.
        /// </summary>
        public int DefaultOwnerRights
        {
            get
            {
                return PagePermission.DefaultOwnerRights;
            }
        }

        /// <summary>
        /// Read through an ICmsPage cast of the current language version, so that version must also
        /// implement ICmsPage.
        /// </summary>
        public Guid WorkflowID
        {
            get
            {
                return ((ICmsPage)this.CurrentLanguageVersion).WorkflowID;
            }
        }

        public void UpdateStatus(Telerik.Workflow.ApprovalStatus status)
        {
            ((CmsPageContent)this.CurrentLanguageVersion).UpdateStatus(status);
        }

        public Telerik.Workflow.WorkflowInstance GetWorkflow()
        {
            return ((ICmsPage)this.CurrentLanguageVersion).GetWorkflow();
        }

        /// <summary>
        /// SortStaticUrls reads Urls.Count, which auto-refreshes the relation, so the list returned
        /// here is refreshed and in Ordinal order.
        /// </summary>
        IList ICmsPage.Urls
        {
            get
            {
                this.SortStaticUrls();
                return this.Urls_static;
            }
        }

        /// <summary>
        /// Gets the url without the query string part.
        /// </summary>
        /// <value>The static URL.</value>
        public string StaticUrl
        {
            get
            {
                // Built on the first read from the parent chain plus the configured page
                // extension. For example, a page "about" under a root page "home" gives "~/home" +
                // PathSeparator + "about" + PageExtension.
                if (string.IsNullOrEmpty(this.staticUrl))
                {
                    this.staticUrl = GetFullPath(this) + ConfigHelper.Handler.PageExtension;
                }

                return this.staticUrl;
            }
        }

        public ICmsUrl DefaultUrl
        {
            get
            {
                // A DefaultUrlIndex of -1, which CreateObject sets, means no default URL.
                if (this.DefaultUrlIndex >= 0)
                {
                    IList urls = ((ICmsPage)this).Urls;
                    // An index past the end also falls back. For example, an index of 2 with two
                    // URLs returns the dummy built from StaticUrl.
                    if (urls.Count > 0 && this.DefaultUrlIndex < urls.Count)
                    {
                        return (ICmsUrl)urls[this.DefaultUrlIndex];
                    }
                }

                // The fallback wraps StaticUrl in a new CmsUrlDummy, so callers always get a
                // non-null URL.
                return new CmsUrlDummy(this, this.StaticUrl);
            }
        }

        /// <summary>
        /// Gets or sets the additional cache settings added to this Page.
        /// </summary>
        /// <value>The cache settings.</value>
        public ICacheSettings CacheSettings
        {
            get
            {
                // Cache settings exist only when the duration is positive. Any duration of 0 or
                // less makes the getter return null.
                if (this.CacheDuration > 0)
                {
                    return new CacheSettings(this.CacheDuration, this.CacheSlidingExpiration);
                }

                return null;
            }

            set
            {
                // Assigning null sets only the duration to 0 and leaves CacheSlidingExpiration
                // unchanged. Assigning settings with Duration 0 has the same effect on the getter.
                if (value != null)
                {
                    this.CacheDuration = value.Duration;
                    this.CacheSlidingExpiration = value.SlidingExpiration;
                }
                else
                {
                    this.CacheDuration = 0;
                }
            }
        }

        /// <summary>
        /// Adds the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        public ICmsUrl AddUrl(string url)
        {
            return this.AddUrl(url, null);
        }

        /// <summary>
        /// Adds the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="queryString">The query string.</param>
        public ICmsUrl AddUrl(string url, string queryString)
        {
            // The new URL is created in the page's own transaction and provider, so the page must
            // already have joined a transaction.
            Transaction trans = this.CurrentTransaction;

            if (trans == null)
            {
                throw new InvalidOperationException(Messages.E0003);
            }

            // Sorting first puts the highest ordinal last. New URLs are appended with that ordinal
            // plus one, which keeps the relation in order without sorting again.
            this.SortStaticUrls();
            CmsUrl newUrl = new CmsUrl(this.Application);
            trans.Create(newUrl, this.Provider);

            newUrl.PageID = this.ID;
            newUrl.Url = url;
            newUrl.QueryString = queryString;
            newUrl.Active = true;

            if (this.Urls_static.Count > 0)
            {
                // The next ordinal follows the last one, not the count. For example, ordinals 0,
                // 1, 4 give the new URL 5.
                newUrl.Ordinal = (short)(this.Urls_static[this.Urls_static.Count - 1].Ordinal + 1);
            }
            else
            {
                newUrl.Ordinal = 0;
            }
            
            // Added to the static relation directly, so no refresh runs between creation and
            // insertion.
            this.Urls_static.Add(newUrl);

            return newUrl;
        }

        /// <summary>
        /// Deletes the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void DeleteUrl(ICmsUrl url)
        {
            // The URL must implement IOdbClass, or the cast throws.
            IOdbClass urlClass = (IOdbClass)url;
            Transaction trans = urlClass.CurrentTransaction;
            // The URL's own transaction is preferred. If it has none, it joins the page's
            // transaction; if the page has none either, the call throws with E0003.
            if (trans == null)
            {
                trans = this.CurrentTransaction;
                if (trans != null)
                {
                    trans.Join(urlClass);
                }
                else
                {
                    throw new InvalidOperationException(Messages.E0003);
                }
            }

            urlClass.Delete();
        }

        /// <summary>
        /// Deletes all URLs.
        /// </summary>
        public void DeleteAllUrls()
        {
            // Reading Urls refreshes the relation before the count is checked.
            if (this.Urls.Count > 0)
            {
                // Each URL is deleted through DeleteUrl, so every one needs a transaction from
                // itself or from the page. The relation is copied first, because deleting changes it.
                List<CmsUrl> urls = new List<CmsUrl>(this.Urls_static);
                foreach (CmsUrl u in urls)
                {
                    DeleteUrl(u);
                }
            }
        }

        public void SortStaticUrls()
        {
            // Sorts when the relation is not loaded or has not been sorted yet. Reading Urls.Count
            // refreshes and so loads it.
            if (!this.Urls_static.Loaded || !this.urlsSorted)
            {
                // With zero or one URL there is nothing to order, and the flag is not set.
                if (this.Urls.Count > 1)
                {
                    this.Urls_static.Sort("Ordinal", ListSortDirection.Ascending);
                    this.urlsSorted = true;
                }
            }
        }

        /// <summary>
        /// Unlike SortStaticUrls, this sorts every time, whatever the flag says.
        /// </summary>
        public IList<ICmsUrl> GetUrls()
        {
            Transaction trans = this.CurrentTransaction;

            // The result is a new list, so adding or removing items in it does not change the
            // relation. Reading Urls.Count also refreshes the relation first.
            List<ICmsUrl> result = new List<ICmsUrl>(this.Urls.Count);

            if (this.Urls_static.Count > 0)
            {
                this.Urls_static.Sort("Ordinal", ListSortDirection.Ascending);
                foreach (CmsUrl item in this.Urls_static)
                {
                    // Each URL joins the page's transaction when there is one, so callers can
                    // change the returned URLs inside it. Without one they are returned as they
                    // are.
                    if (trans != null)
                    {
                        trans.Join(item);
                    }

                    result.Add(item);
                }
            }

            return result;
        }

        [Secured]
        public IList Pages
        {
            get
            {
                // Child pages are re-sorted by Ordinal on every read. The live relation is
                // returned, not a copy.
                if (this.ChildPages.Count > 0)
                {
                    this.ChildPages_static.Sort("Ordinal", ListSortDirection.Ascending);
                }

                return this.ChildPages_static;
            }
        }

        /// <summary>
        /// Deletes the language version.
        /// </summary>
        /// <param name="langVersion">The language version.</param>
        public void DeleteLanguageVersion(IPageContent langVersion)
        {
            // The language version must implement IOdbClass and PageContentBase. If the version
            // has no transaction, a new one is used.
            IOdbClass langVersionClass = (IOdbClass)langVersion;

            Transaction trans = langVersionClass.CurrentTransaction;
            if (trans == null)
            {
                trans = new Transaction();
            }

            PageContentBase lv = langVersion as PageContentBase;

            // The culture and ID are captured before the delete, because they are read from the
            // version that is removed.
            CultureInfo culture = CultureInfo.GetCultureInfo(langVersion.LangID);

            Guid id = lv.ID;

            trans.Delete(langVersionClass);
            // Commits at once, so any other pending work in the version's existing transaction is
            // committed here too.
            trans.Commit();

            // Looks up a page through the provider using the deleted language version's ID. The
            // event is raised only when that lookup returns an ICmsPage.
            ICmsPage page = this.CmsProvider.GetPage(id, false) as ICmsPage;
            if (page != null)
            {
                string lang = culture.Name;
                // Outside static persistence mode, the invariant culture stands for the default
                // culture. Deleting the invariant version then reports the default culture's name.
                // In static mode the invariant culture's own name is reported.
                if (Telerik.Localization.Configuration.ConfigHelper.Handler.PersistenceMode != PersistenceMode.Static && culture.Equals(CultureInfo.InvariantCulture))
                {
                    lang = LocalizationManager.DefaultCulture.Name;
                }

                // The event carries the language name and the found page as a Pair.
                CmsManager.RaiseExecuted(this.CmsProvider, new ExecutedEventArgs("DeleteLanguageVersion", id, typeof(ICmsPage), new Pair(lang, page)));
            }
        }

        /// <summary>
        /// Copies from another page.
        /// </summary>
        /// <param name="sourcePage">The source page.</param>
        internal void CopyFrom(CmsPage sourcePage)
        {
            // The page must be in a transaction, because every new language version and control is
            // created through it.
            Transaction trans = this.CurrentTransaction;
            // Only these six settings are copied. DenyIndexing, Owner, DefaultUrlIndex, the cache
            // settings and DisableViewState keep this page's values.
            this.PageType = sourcePage.PageType;
            this.Navigable = sourcePage.Navigable;
            this.RequireCaching = sourcePage.RequireCaching;
            this.RequireSSL = sourcePage.RequireSSL;
            this.ExternalUrl = sourcePage.ExternalUrl;
            this.DenyAnonymous = sourcePage.DenyAnonymous;

            // Each source language version becomes a new version 1 with the same LangID, created
            // in this page's transaction and provider.
            if (sourcePage.languageVersions.Count > 0)
            {
                foreach (CmsPageContent sourceLangVersion in sourcePage.languageVersions_static)
                {
                    CmsPageContent newLangVersion = (CmsPageContent)this.CreatePageContentInstance();

                    newLangVersion.Page = this;
                    newLangVersion.LangID = sourceLangVersion.LangID;
                    newLangVersion.Application = this.Application;
                    newLangVersion.Version = 1;
                    trans.Create(newLangVersion, this.Provider);
                    // The menu name is set from the new version's own Name, not from the source
                    // version's menu name.
                    newLangVersion.MenuName = newLangVersion.Name;
                    newLangVersion.Title = sourceLangVersion.Title;
                    newLangVersion.Description = sourceLangVersion.Description;
                    newLangVersion.Keywords = sourceLangVersion.Keywords;

                    // Template, master page, theme and controls are taken from the source
                    // version's Staged object, not from the version itself.
                    StagedPage sourceStaged = (StagedPage)sourceLangVersion.Staged;
                    newLangVersion.TemplateID = sourceStaged.TemplateID;
                    newLangVersion.MasterPage = sourceStaged.MasterPage;
                    newLangVersion.Theme = sourceStaged.Theme;

                    // Controls the new version already has are deleted first. The list is copied
                    // because deleting changes the relation being looped over.
                    if (newLangVersion.CmsControls.Count > 0)
                    {
                        List<CmsWebControlLink> controls = new List<CmsWebControlLink>(newLangVersion.CmsControls_static);
                        foreach (CmsWebControlLink item in controls)
                        {
                            trans.Join(item);
                            item.Delete();
                        }
                    }

                    for (int i = 0; i < sourceStaged.CmsControls.Count; i++)
                    {
                        StagedControlLink sourceControl = sourceStaged.CmsControls_static[i];
                        
                        CmsWebControlLink newControl = new CmsWebControlLink();
                        newControl.Page = newLangVersion;

                        // Each control is copied within the transaction, so the new page gets its
                        // own control instances at the same container and ordinal.
                        newControl.Control = sourceControl.Control.Copy(trans);

                        newControl.ContainerID = sourceControl.ContainerID;
                        newControl.Ordinal = sourceControl.Ordinal;
                        trans.Create(newControl, this.Provider);
                    }

                    // The version whose language matches the source page's LangID becomes this
                    // page's current version.
                    if (newLangVersion.LangID == sourcePage.LangID)
                    {
                        this.CurrentLanguageVersion = newLangVersion;
                    }
                }
            }

            // Header controls are replaced: all existing ones are removed, then each source header
            // control is loaded and added in source order.
            this.DeleteAllHeaderControls();
            for (int i = 0; i < sourcePage.HeaderControls.Count; i++)
            {
                this.AddHeaderControl(sourcePage.HeaderControls_static[i].LoadControl());
            }
        }

        protected override PageContentBase CreatePageContentInstance()
        {
            return new CmsPageContent();
        }

        protected override int GetCurrentLangID()
        {
            // In static persistence mode, or when the current culture is the default, content is
            // keyed by the invariant culture's LCID. Only a non-default culture in another mode
            // uses its own LCID.
            if (LocalizationManager.PersistenceMode == PersistenceMode.Static || LocalizationManager.IsDefaultCulture)
            {
                return CultureInfo.InvariantCulture.LCID;
            }

            return CultureInfo.CurrentUICulture.LCID;
        }

        public override void CreateObject(OdbDataProvider provider)
        {
            // The base runs first. The defaults below are then applied to the newly created
            // object.
            base.CreateObject(provider);

            // New pages inherit permissions and have no default URL (-1), so DefaultUrl falls back
            // to StaticUrl until an index is set.
            this.InheritsPermissionsImpl = true;
            this.DefaultUrlIndex = -1;

            // The owner is the current user's name at creation. nn_verifyData rejects names longer
            // than 50 characters.
            this.Owner = UserManager.GetCurrentUserName();
        }

        /// <summary>
        /// Verifies the object.
        /// </summary>
        public override void VerifyObject()
        {
            IOdbClass self = this;

            // Deleted objects skip all normalization and the permission reset.
            if (self.CurrentState != OdbObjectStates.Deleted)
            {
                string pageExt = UrlHelper.PageExtension;

                string name = this.Name;

                // The page extension is stripped case-insensitively. For example, with the
                // extension ".aspx", the name "About.ASPX" becomes "About".
                if (name.EndsWith(pageExt, StringComparison.OrdinalIgnoreCase))
                {
                    this.Name = name.Substring(0, name.Length - pageExt.Length);
                }
                
                // An empty menu name is filled from the name. Like the MenuName setter, this needs
                // a current language version.
                if (string.IsNullOrEmpty(this.MenuName))
                {
                    this.MenuName = this.Name;
                }

                // The base sets LoweredName from Name, so it runs after the extension is stripped.
                base.VerifyObject();

                // Permissions are reset only for pages being inserted that still inherit. Existing
                // pages keep what they have.
                if (self.CurrentState == OdbObjectStates.New && this.InheritsPermissionsImpl)
                {
                    DefaultProvider.Current.SecurityManager.ResetPermissions(this);
                }
            }
        }

        public override void DeleteObject()
        {
            // Base deletion runs before the cascade below.
            base.DeleteObject();

            // The page's transaction is used for every URL and child page. A page with URLs or
            // children must therefore be in a transaction when it is deleted.
            Transaction trans = this.CurrentTransaction;

            if (this.Urls.Count > 0)
            {
                // URLs and child pages are copied into lists first, because deleting changes the
                // relations being looped over.
                List<CmsUrl> urls = new List<CmsUrl>(this.Urls_static);
                foreach (CmsUrl u in urls)
                {
                    trans.Join(u);
                    u.Delete();
                }
            }

            if (this.ChildPages.Count > 0)
            {
                List<PageBase> pages = new List<PageBase>(this.ChildPages_static);
                foreach (PageBase page in pages)
                {
                    trans.Join(page);
                    // Each child's own Delete runs, so a CmsPage child cascades to its URLs and
                    // children in turn.
                    page.Delete();
                }
            }
        }

        ISecuredBase ISecuredBase.Parent
        {
            get
            {
                // Pages with a parent report that parent as their security parent.
                if (this.Parent != null)
                {
                    return (ISecuredBase)this.Parent;
                }

                // In case of root page create query and return it.
                RootPageQuery q = new RootPageQuery();
                q.Provider = this.Provider;
                q.Application = this.Application;
                q.LoadAll();

                if (q.Count > 0)
                {
                    return q[0];
                }

                return null;
            }

            // Ignores the value, so the security parent cannot be set through this interface.
            set
            {
                // Do nothing.
            }
        }


        public bool InheritsPermissions
        {
            get
            {
                return this.InheritsPermissionsImpl;
            }

            set
            {
                // Nothing happens when the value does not change, so no commit and no permission
                // reset occur.
                if (this.InheritsPermissionsImpl != value)
                {
                    Transaction trans = this.CurrentTransaction;
                    bool newTransaction = false;
                    // Without a page transaction, a new one is created and the page joins it.
                    // Commit is told whether the transaction was created here.
                    if (trans == null)
                    {
                        trans = new Transaction();
                        trans.Join(this);
                        newTransaction = true;
                    }

                    this.InheritsPermissionsImpl = value;

                    trans.Commit(newTransaction);

                    // Permissions are reset only after the new flag is committed.
                    DefaultProvider.Current.SecurityManager.ResetPermissions(this);
                }
            }
        }

        public string ObjectType
        {
            get
            {
                // Every page reports the ICmsPage interface's full name, whatever its runtime
                // type.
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

        public ApplicationPermission GetPermission(string roleProvider, params string[] roles)
        {
            // Built by ApplicationPermission from this page and the given roles, without reading
            // the permissions cache.
            return ApplicationPermission.BuildPermission(this, roleProvider, roles);
        }

        public void SetPermissions(int grant, int deny, string roleProvider, params string[] roles)
        {
            DefaultProvider.Current.SecurityManager.SetPermissions(this, grant, deny, roleProvider, roles);

            // The cache is dropped for every role provider, not only the one changed, so the next
            // read reloads from the security manager.
            this.permissions = null;
        }

        /// <summary>
        /// The outer cache is created on first use.
        /// </summary>
        public IDictionary<string, ApplicationPermission> GetPermissions(string roleProvider)
        {
            if (this.permissions == null)
            {
                this.permissions = new Dictionary<string, IDictionary<string, ApplicationPermission>>();
            }

            IDictionary<string, ApplicationPermission> permissionsDict ;
            // The first call for a role provider loads its entries, mapping each role to its grant
            // and deny values. Later calls return the same cached dictionary instance, so changes
            // a caller makes to it stay in the cache. Duplicate roles from the security manager
            // make Add throw.
            if(!this.permissions.TryGetValue(roleProvider, out permissionsDict))
            {
                permissionsDict = new Dictionary<string, ApplicationPermission>();
                foreach (IAccessPermisson item in DefaultProvider.Current.SecurityManager.GetPermissions(this, roleProvider))
                {
                    permissionsDict.Add(item.Role, new ApplicationPermission(item.Grant, item.Deny));
                }
                this.permissions.Add(roleProvider, permissionsDict);
            }

            return permissionsDict;
        }

        /// <summary>
        /// Returns the shared PageRights instance; the rights do not depend on this page.
        /// </summary>
        public Rights GetRights()
        {
            return PageRights.Instance;
        }

        /// <summary>
        /// Goes through the InheritsPermissions setter, so it commits and resets permissions only
        /// when the flag changes.
        /// </summary>
        public void SetInheritance()
        {
            this.InheritsPermissions = true;
        }

        /// <summary>
        /// The argument does not affect what happens here. Only the inheritance flag is set to
        /// false.
        /// </summary>
        public void BreakInheritance(bool copyParentPermissions)
        {
            this.InheritsPermissions = false;
        }

        /// <summary>
        /// Builds the path recursively from the root. A null page ends the recursion with "~/". A
        /// root page "home" gives "~/home", and its child "about" gives "~/home" + PathSeparator +
        /// "about".
        /// </summary>
        private static string GetFullPath(ICmsPage page)
        {
            if (page == null)
            {
                return "~/";
            }

            if (page.Parent != null)
            {
                return GetFullPath(page.Parent) + UrlHelper.PathSeparator + page.Name;
            }
            else
            {
                // Here the parent is null, so the recursive call returns "~/" and the name follows
                // it with no extra separator.
                return GetFullPath(page.Parent) + page.Name;
            }
        }

        ISecured ISecured.Parent
        {
            get
            {
                // Delegates to the ISecuredBase parent, so a root page gets the same root-page
                // query result.
                return ((ISecuredBase)this).Parent;
            }

            set
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// The overloads without a provider use the default role provider's name.
        /// </summary>
        public ApplicationPermission GetPermission(params string[] roles)
        {
            return this.GetPermission(UserManager.Default.RoleProvider.Name, roles);
        }

        public void SetPermissions(int grant, int deny, params string[] roles)
        {
            this.SetPermissions(grant, deny, UserManager.Default.RoleProvider.Name, roles);
        }

        public IDictionary<string, ApplicationPermission> Permissions
        {
            get
            {
                return this.GetPermissions(UserManager.Default.RoleProvider.Name);
            }
        }

        /// <summary>
        /// Navigable is stored as an integer (AsInteger), which is why nn_SaveDSData writes it with
        /// SaveAsInt32 and not SaveBoolean.
        /// </summary>
        [BooleanValue(AsInteger = true)]
        public virtual bool Navigable
        {
            get
            {
                return this.navigable;
            }

            set
            {
                // Each persisted setter follows the same order: CheckAssign with the old and new
                // values, then the field is stored, then the change is announced under the
                // property's name.
                OdbClassHelper.CheckAssign(this, "Navigable", this.navigable, value);
                this.navigable = value;
                this.FirePropertyChanged("Navigable");
            }
        }

        [BooleanValue]
        public virtual bool DenyAnonymous
        {
            get
            {
                return this.denyAnonymous;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "DenyAnonymous", this.denyAnonymous, value);
                this.denyAnonymous = value;
                this.FirePropertyChanged("DenyAnonymous");
            }
        }

        [BooleanValue]
        public virtual bool RequireSSL
        {
            get
            {
                return this.requireSSL;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "RequireSSL", this.requireSSL, value);
                this.requireSSL = value;
                this.FirePropertyChanged("RequireSSL");
            }
        }

        [BooleanValue]
        public virtual bool RequireCaching
        {
            get
            {
                return this.requireCaching;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "RequireCaching", this.requireCaching, value);
                this.requireCaching = value;
                this.FirePropertyChanged("RequireCaching");
            }
        }

        [BooleanValue]
        public virtual bool DenyIndexing
        {
            get
            {
                return this.denyIndexing;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "DenyIndexing", this.denyIndexing, value);
                this.denyIndexing = value;
                this.FirePropertyChanged("DenyIndexing");
            }
        }

        [EnumValue]
        public virtual CmsPageType PageType
        {
            get
            {
                return this.pageType;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "PageType", this.pageType, value);
                this.pageType = value;
                this.FirePropertyChanged("PageType");
            }
        }

        [ShortValue]
        public virtual short DefaultUrlIndex
        {
            get
            {
                return this.defaultUrlIndex;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "DefaultUrlIndex", this.defaultUrlIndex, value);
                this.defaultUrlIndex = value;
                this.FirePropertyChanged("DefaultUrlIndex");
            }
        }

        /// <summary>
        /// Limited to 256 characters; nn_verifyData throws a LengthException for anything longer.
        /// </summary>
        [StringValue(Length = 256)]
        public virtual string ExternalUrl
        {
            get
            {
                return this.externalUrl;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "ExternalUrl", this.externalUrl, value);
                this.externalUrl = value;
                this.FirePropertyChanged("ExternalUrl");
            }
        }

        /// <summary>
        /// Maps to the InheritPermissions column. The public InheritsPermissions wraps it with the
        /// commit and permission reset, while CreateObject and VerifyObject use this private
        /// property directly.
        /// </summary>
        [BooleanValue(FieldName = "InheritPermissions")]
        private bool InheritsPermissionsImpl
        {
            get
            {
                return this.inheritsPermissionsImpl;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "InheritsPermissionsImpl", this.inheritsPermissionsImpl, value);
                this.inheritsPermissionsImpl = value;
                this.FirePropertyChanged("InheritsPermissionsImpl");
            }
        }

        /// <summary>
        /// Limited to 50 characters, and checked in nn_verifyData.
        /// </summary>
        [StringValue(Length = 50)]
        public virtual string Owner
        {
            get
            {
                return this.owner;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "Owner", this.owner, value);
                this.owner = value;
                this.FirePropertyChanged("Owner");
            }
        }

        /// <summary>
        /// A positive duration is what makes CacheSettings return settings. The value is stored
        /// unchanged, including zero or negative numbers.
        /// </summary>
        [IntegerValue]
        public virtual int CacheDuration
        {
            get
            {
                return this.cacheDuration;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "CacheDuration", this.cacheDuration, value);
                this.cacheDuration = value;
                this.FirePropertyChanged("CacheDuration");
            }
        }

        [BooleanValue]
        public virtual bool CacheSlidingExpiration
        {
            get
            {
                return this.cacheSlidingExpiration;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "CacheSlidingExpiration", this.cacheSlidingExpiration, value);
                this.cacheSlidingExpiration = value;
                this.FirePropertyChanged("CacheSlidingExpiration");
            }
        }

        [BooleanValue]
        public virtual bool DisableViewState
        {
            get
            {
                return this.disableViewState;
            }

            set
            {
                OdbClassHelper.CheckAssign(this, "DisableViewState", this.disableViewState, value);
                this.disableViewState = value;
                this.FirePropertyChanged("DisableViewState");
            }
        }

        /// <summary>
        /// Gets the URLs of the page, refreshed from the storage when needed.
        /// </summary>
        [RelationTo(Transient = true, ChildLinkProperty = "Page")]
        public virtual Relation__Urls Urls
        {
            get
            {
                // Returns the same relation object as Urls_static, after asking it to auto-refresh
                // for the key of URLs that point to this page.
                Relation__Urls relation = this.Urls_static;
                relation.DoAutoRefresh(this.GetUrlsKey());
                return relation;
            }
        }

        /// <summary>
        /// Gets the URLs of the page without refreshing them.
        /// </summary>
        public virtual Relation__Urls Urls_static
        {
            get
            {
                // Created unloaded (false) on first use. nn_LoadDSData replaces it on each load.
                if (this.urlsRelation == null)
                {
                    this.urlsRelation = new Relation__Urls(this, "Page", false);
                }

                return this.urlsRelation;
            }
        }

        private ObKey GetUrlsKey()
        {
            // The foreign key of CmsUrl rows whose Page refers to this page's primary key; used
            // for refresh, loading and delete checks.
            return new CmsUrl.FK__Page(((IOdbClass)this).GetPrimaryKey());
        }

        private static void LoadBoolean(OdbSerializationLoad serInfo, string fieldName, out bool current, out bool original)
        {
            // The false and true flags select the values stored into current and original,
            // matching the pairs that nn_SaveDSData writes back.
            current = BooleanValueAttribute.ValueFromDS(serInfo.GetValue(fieldName, false));
            original = BooleanValueAttribute.ValueFromDS(serInfo.GetValue(fieldName, true));
        }

        private void SaveBoolean(OdbSerializationSave serInfo, string fieldName, bool current, bool original)
        {
            // Writes both values converted as booleans with type bool. Navigable is the one
            // boolean saved as an integer instead.
            serInfo.SetValue(fieldName, this, BooleanValueAttribute.SaveAsBool(current), BooleanValueAttribute.SaveAsBool(original), typeof(bool));
        }

        protected override void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
            // The base fields load first, then this class's columns by the same names
            // nn_SaveDSData writes.
            base.nn_LoadDSData(serInfo);

            LoadBoolean(serInfo, "Navigable", out this.navigable, out this.navigableOriginal);
            LoadBoolean(serInfo, "DenyAnonymous", out this.denyAnonymous, out this.denyAnonymousOriginal);
            LoadBoolean(serInfo, "RequireSSL", out this.requireSSL, out this.requireSSLOriginal);
            LoadBoolean(serInfo, "RequireCaching", out this.requireCaching, out this.requireCachingOriginal);
            LoadBoolean(serInfo, "DenyIndexing", out this.denyIndexing, out this.denyIndexingOriginal);

            this.pageType = (CmsPageType)EnumValueAttribute.ValueFromDS(serInfo.GetValue("PageType", false));
            this.pageTypeOriginal = (CmsPageType)EnumValueAttribute.ValueFromDS(serInfo.GetValue("PageType", true));
            this.defaultUrlIndex = ShortValueAttribute.ValueFromDS(serInfo.GetValue("DefaultUrlIndex", false));
            this.defaultUrlIndexOriginal = ShortValueAttribute.ValueFromDS(serInfo.GetValue("DefaultUrlIndex", true));
            this.externalUrl = (string)serInfo.GetValue("ExternalUrl", false);
            this.externalUrlOriginal = (string)serInfo.GetValue("ExternalUrl", true);

            // The column is InheritPermissions, not the property's name.
            LoadBoolean(serInfo, "InheritPermissions", out this.inheritsPermissionsImpl, out this.inheritsPermissionsImplOriginal);

            this.owner = (string)serInfo.GetValue("Owner", false);
            this.ownerOriginal = (string)serInfo.GetValue("Owner", true);
            this.cacheDuration = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CacheDuration", false));
            this.cacheDurationOriginal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CacheDuration", true));

            LoadBoolean(serInfo, "CacheSlidingExpiration", out this.cacheSlidingExpiration, out this.cacheSlidingExpirationOriginal);
            LoadBoolean(serInfo, "DisableViewState", out this.disableViewState, out this.disableViewStateOriginal);

            // A fresh unloaded relation replaces any earlier in-memory URL list. nn_LoadedDSData
            // then fills it from the group loader.
            this.urlsRelation = new Relation__Urls(this, "Page", false);
        }

        protected override void nn_LoadedDSData(GroupLoader loader)
        {
            base.nn_LoadedDSData(loader);
            // Fills the new relation with the URLs the group loader read for this page's key.
            this.Urls_static.LoadRelation2(loader, this.GetUrlsKey(), null);
        }

        protected override void nn_SaveDSData(OdbSerializationSave serInfo)
        {
            base.nn_SaveDSData(serInfo);

            // Saved through SaveAsInt32 with type int, to match the AsInteger mapping on
            // Navigable.
            serInfo.SetValue("Navigable", this, BooleanValueAttribute.SaveAsInt32(this.navigable), BooleanValueAttribute.SaveAsInt32(this.navigableOriginal), typeof(int));
            this.SaveBoolean(serInfo, "DenyAnonymous", this.denyAnonymous, this.denyAnonymousOriginal);
            this.SaveBoolean(serInfo, "RequireSSL", this.requireSSL, this.requireSSLOriginal);
            this.SaveBoolean(serInfo, "RequireCaching", this.requireCaching, this.requireCachingOriginal);
            this.SaveBoolean(serInfo, "DenyIndexing", this.denyIndexing, this.denyIndexingOriginal);
            serInfo.SetValue("PageType", this, (int)this.pageType, (int)this.pageTypeOriginal, typeof(int));
            serInfo.SetValue("DefaultUrlIndex", this, ShortValueAttribute.ValueToDS(this.defaultUrlIndex), ShortValueAttribute.ValueToDS(this.defaultUrlIndexOriginal), typeof(short));
            serInfo.SetValue("ExternalUrl", this, this.externalUrl, this.externalUrlOriginal, typeof(string));
            this.SaveBoolean(serInfo, "InheritPermissions", this.inheritsPermissionsImpl, this.inheritsPermissionsImplOriginal);
            serInfo.SetValue("Owner", this, this.owner, this.ownerOriginal, typeof(string));
            serInfo.SetValue("CacheDuration", this, IntegerValueAttribute.ValueToDS(this.cacheDuration), IntegerValueAttribute.ValueToDS(this.cacheDurationOriginal), typeof(int));
            this.SaveBoolean(serInfo, "CacheSlidingExpiration", this.cacheSlidingExpiration, this.cacheSlidingExpirationOriginal);
            this.SaveBoolean(serInfo, "DisableViewState", this.disableViewState, this.disableViewStateOriginal);
        }

        protected override void nn_DeleteObject()
        {
            base.nn_DeleteObject();
            // After the base deletion, the URL relation is checked for rows still linked through
            // Page.
            this.Urls.CheckDelete(this.GetUrlsKey(), "Page");
        }

        protected override void nn_verifyData()
        {
            base.nn_verifyData();

            // The limits match the column lengths on the attributes. For example, a 51-character
            // owner throws LengthException("Owner", 50), while null values pass.
            if (this.ExternalUrl != null && this.ExternalUrl.Length > 256)
            {
                throw new LengthException("ExternalUrl", 256);
            }

            if (this.Owner != null && this.Owner.Length > 50)
            {
                throw new LengthException("Owner", 50);
            }
        }

        protected override void nn_undo()
        {
            // Every setting is set back to its last loaded or committed value, after the base
            // undo.
            base.nn_undo();

            this.navigable = this.navigableOriginal;
            this.denyAnonymous = this.denyAnonymousOriginal;
            this.requireSSL = this.requireSSLOriginal;
            this.requireCaching = this.requireCachingOriginal;
            this.denyIndexing = this.denyIndexingOriginal;
            this.pageType = this.pageTypeOriginal;
            this.defaultUrlIndex = this.defaultUrlIndexOriginal;
            this.externalUrl = this.externalUrlOriginal;
            this.inheritsPermissionsImpl = this.inheritsPermissionsImplOriginal;
            this.owner = this.ownerOriginal;
            this.cacheDuration = this.cacheDurationOriginal;
            this.cacheSlidingExpiration = this.cacheSlidingExpirationOriginal;
            this.disableViewState = this.disableViewStateOriginal;
        }

        protected override void nn_committed()
        {
            // After a commit, the current values become the new originals, so a later undo returns
            // to them.
            base.nn_committed();

            this.navigableOriginal = this.navigable;
            this.denyAnonymousOriginal = this.denyAnonymous;
            this.requireSSLOriginal = this.requireSSL;
            this.requireCachingOriginal = this.requireCaching;
            this.denyIndexingOriginal = this.denyIndexing;
            this.pageTypeOriginal = this.pageType;
            this.defaultUrlIndexOriginal = this.defaultUrlIndex;
            this.externalUrlOriginal = this.externalUrl;
            this.inheritsPermissionsImplOriginal = this.inheritsPermissionsImpl;
            this.ownerOriginal = this.owner;
            this.cacheDurationOriginal = this.cacheDuration;
            this.cacheSlidingExpirationOriginal = this.cacheSlidingExpiration;
            this.disableViewStateOriginal = this.disableViewState;
        }

        /// <summary>
        /// The relation holding the URLs of a page.
        /// </summary>
        public class Relation__Urls : Relation<CmsUrl>
        {
            /// <summary>
            /// Passes the parent, link property and loaded flag to the base. This class always
            /// passes "Page" and false.
            /// </summary>
            public Relation__Urls(IOdbClass parent, string linkProperty, bool fLoaded)
                : base(parent, linkProperty, fLoaded)
            {
            }
        }
    }
}

// Stand-in for the CMS host's assemblies, which can't be had: the CMS API the page-storage
// provider builds on (the provider base class, events, page-model interfaces, configuration,
// URL helpers, page security and exceptions). Plain in-memory code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.IO;
using Nolics.ORMapper.Base;
using Telerik.Cms.Configuration;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Workflow;

namespace Telerik.Cms
{
    /// <summary>
    /// Base class of the page-storage providers the CMS loads: the host creates the configured
    /// provider, calls <see cref="ProviderBase.Initialize"/> and then these members.
    /// </summary>
    public abstract class CmsProvider : ProviderBase
    {
        public abstract string Application { get; }
        public abstract SecurityManager SecurityManager { get; }
        public abstract Telerik.Caching.CachingManager Cache { get; }
        public abstract OutputCachingMode CachingMode { get; }
        public abstract bool AllowPageHistory { get; }
        public abstract bool AllowPageWorkflow { get; }
        public abstract string SecurityProviderName { get; }

        public abstract void SetVariable(string name, string value);
        public abstract string GetVariable(string name);

        [Obsolete("Use GetAllPages instead, for better performance")]
        public abstract IList GetPages();
        public abstract IList GetAllPages(int from, int maxRows, string sortExpr, IList<CmsQueryCondition> filter, out int totalRows);
        public abstract IList GetPages(Guid parentID);
        public abstract void SavePage(IPage page);
        public abstract void DeletePage(Guid id);
        public abstract void DeletePage(IPage page);
        public abstract void SetPageOrdinal(Guid pageId, int ordinal);
        public abstract void SetPageOrdinal(ICmsPage page, int ordinal);
        public abstract void SetParent(Guid childId, Guid parentId, int ordinal);
        public abstract void SetParent(ICmsPage child, ICmsPage parent, int ordinal);
        public abstract IRootPage CreateRootPage();
        public abstract IRootPage GetRootPage();
        public abstract ICmsPage CreatePage(string name, Guid parentId);
        public abstract ICmsPage DuplicatePage(ICmsPage page, string pageName, bool recursive, Guid parentId);
        public abstract IList GetUrls();
        public abstract IPage GetPage(Guid id, bool forEdit);
        public abstract ICmsPage GetCmsPage(Guid id);
        public abstract IPage GetChildPageByName(Guid parentId, string pageName);
        public abstract IPage GetPageByAdditionalUrl(string url);
        public abstract ICmsWebControl GetControl(Guid id, bool forEdit);
        public abstract void SaveControl(ICmsWebControl control);
        public abstract IPageTemplate CreateTemplate(string name);
        public abstract IPageTemplate DuplicateTemplate(IPageTemplate template);
        public abstract IList GetPagesForControl(Type type);
        public abstract IList GetControls(string typeName, bool isAscx);
        public abstract void SetHomePage(ICmsPage page);
        public abstract IList GetTemplates();
        public abstract IPageTemplate GetTemplate(string name);
        public abstract string GetPageFromCache(string url);
        public abstract void AddPageToCache(string url, string response);
        public abstract void ClearPageCache();
        public abstract ICmsPage GetPageLanguageVersion(Guid pageID, int langID);
        public abstract ICmsPage GetPageByWorkflow(Guid workflowID);
        public abstract System.Data.DataSet Export();
        public abstract void Import(System.Data.DataSet source);
    }

    /// <summary>
    /// Site-wide CMS events. Page objects raise them through <see cref="RaiseExecuting"/> and
    /// <see cref="RaiseExecuted"/>; handlers run synchronously on the calling thread and may
    /// cancel an operation by setting <see cref="ExecutingEventArgs.Cancel"/>.
    /// </summary>
    public static class CmsManager
    {
        /// <summary>Raised before a command runs; the sender is the provider.</summary>
        public static event EventHandler<ExecutingEventArgs> Executing;

        /// <summary>Raised after a command ran; the sender is the provider.</summary>
        public static event EventHandler<ExecutedEventArgs> Executed;

        public static void RaiseExecuting(CmsProvider provider, ExecutingEventArgs e)
        {
            EventHandler<ExecutingEventArgs> handler = Executing;
            if (handler != null)
            {
                handler(provider, e);
            }
        }

        public static void RaiseExecuted(CmsProvider provider, ExecutedEventArgs e)
        {
            EventHandler<ExecutedEventArgs> handler = Executed;
            if (handler != null)
            {
                handler(provider, e);
            }
        }
    }

    /// <summary>Data of an event raised after a command ran.</summary>
    public class ExecutedEventArgs : EventArgs
    {
        private readonly string commandName;
        private readonly Guid id;
        private readonly Type itemType;
        private readonly object item;

        public ExecutedEventArgs(string commandName, Guid id, Type itemType, object item)
        {
            this.commandName = commandName;
            this.id = id;
            this.itemType = itemType;
            this.item = item;
        }

        public string CommandName { get { return commandName; } }
        public Guid ID { get { return id; } }
        public Type ItemType { get { return itemType; } }
        public object Item { get { return item; } }
    }

    /// <summary>Data of an event raised before a command runs; a handler may cancel it.</summary>
    public class ExecutingEventArgs : EventArgs
    {
        private readonly string commandName;

        public ExecutingEventArgs(string commandName, object item)
        {
            this.commandName = commandName;
        }

        public string CommandName { get { return commandName; } }

        /// <summary>Set by a handler to stop the command.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>A provider that raises Executing/Executed events of its own.</summary>
    public interface IEventExecute
    {
    }

    /// <summary>One filter condition of <see cref="CmsProvider.GetAllPages"/>.</summary>
    public class CmsQueryCondition
    {
        private readonly bool conditionOr;
        private readonly QueryCondition condition;
        private readonly object value;

        public CmsQueryCondition(string path, QueryCondition condition, object value)
            : this(path, condition, value, false)
        {
        }

        /// <param name="conditionOr">true to OR the condition with the previous ones, false to AND it.</param>
        public CmsQueryCondition(string path, QueryCondition condition, object value, bool conditionOr)
        {
            this.Path = path;
            this.condition = condition;
            this.value = value;
            this.conditionOr = conditionOr;
        }

        /// <summary>The field path the condition applies to.</summary>
        public string Path { get; set; }
        public bool ConditionOr { get { return conditionOr; } }
        public QueryCondition Condition { get { return condition; } }
        public object Value { get { return value; } }
    }

    /// <summary>Kind of a CMS page. Stored as its int value.</summary>
    public enum CmsPageType
    {
        /// <summary>A page with content of its own.</summary>
        Normal = 0,
        /// <summary>A page without content of its own; it is published when created.</summary>
        Empty = 1
    }

    /// <summary>Publication state of a page's content.</summary>
    public enum PageStatus
    {
        New = 0,
        Staged = 1,
        Visible = 2,
        Active = 3,
        Archived = 4
    }

    /// <summary>Names of the provider variables the CMS keeps.</summary>
    public enum Variables
    {
        HomePageID
    }

    /// <summary>How page output is cached. The default value is not <see cref="None"/>.</summary>
    public enum OutputCachingMode
    {
        Framework = 0,
        AspNet = 1,
        None = 2
    }

    /// <summary>Access to the CMS configuration.</summary>
    public static class ConfigHelper
    {
        private static readonly CmsSection handler = new CmsSection();

        /// <summary>The CMS configuration.</summary>
        public static CmsSection Handler
        {
            get { return handler; }
        }
    }

    #region Page model

    public interface IPageBase
    {
        Guid ID { get; }
    }

    public interface IPage : IPageBase
    {
        IList HeaderControls { get; }
        bool ContainsUrlSrvc { get; }
        string Name { get; }
        IStagedPage Staged { get; }
    }

    public interface IPageContent
    {
        IPageTemplate Template { get; set; }
        int LangID { get; }
        int Version { get; }
    }

    public interface IPagesContainer
    {
        IList Pages { get; }
    }

    public interface ICmsPage : IPage, IPagesContainer, ISecuredBase
    {
        new ICmsPage Parent { get; set; }
        IList Urls { get; }
        CmsPageType PageType { get; }
        Guid WorkflowID { get; }
        WorkflowInstance GetWorkflow();
        ICmsUrl DefaultUrl { get; }
    }

    public interface IPageTemplate : IPage
    {
    }

    public interface IRootPage : IPagesContainer
    {
    }

    public interface IStagedPage
    {
        IPage Parent { get; }
        void CheckIn();
    }

    public interface IWebControlBase
    {
        Guid ID { get; }
    }

    public interface ICmsWebControl : IWebControlBase
    {
    }

    public interface ICmsControlProperty
    {
        IWebControlBase Parent { get; }
    }

    public interface IHeaderControl
    {
        string TagName { get; }
    }

    public interface IHtmlAttribute
    {
        IWebControlBase Control { get; }
    }

    public interface ICmsUrl
    {
        ICmsPage Page { get; }
        string Url { get; }
    }

    #endregion
}

namespace Telerik.Cms.Configuration
{
    /// <summary>The CMS configuration section, held in memory.</summary>
    public class CmsSection
    {
        private string pageExtension = ".aspx";

        /// <summary>Suffix of page URLs: ".aspx".</summary>
        public string PageExtension
        {
            get { return pageExtension; }
        }

        /// <summary>Name of a site template; none is set, so templates follow the master-page files.</summary>
        public string SiteTemplate { get; }
    }
}

namespace Telerik.Cms.Web
{
    /// <summary>URL and file helpers of the CMS.</summary>
    public static class UrlHelper
    {
        private static string applicationPath;

        /// <summary>
        /// The physical folder of the application, where App_Master and App_Themes are looked for.
        /// Defaults to the application domain's base directory; set it to point elsewhere.
        /// </summary>
        public static string ApplicationPath
        {
            get { return applicationPath ?? AppDomain.CurrentDomain.BaseDirectory; }
            set { applicationPath = value; }
        }

        /// <summary>The page extension of the CMS configuration (".aspx" by default).</summary>
        public static string PageExtension
        {
            get { return Telerik.Cms.ConfigHelper.Handler.PageExtension; }
        }

        /// <summary>Separator of URL segments.</summary>
        public static string PathSeparator
        {
            get { return "/"; }
        }

        /// <summary>The master pages in App_Master, as "~/App_Master/name.master", sorted by name.</summary>
        public static IList<string> GetMasterPages()
        {
            List<string> result = new List<string>();
            string folder = Path.Combine(ApplicationPath, "App_Master");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    if (string.Equals(Path.GetExtension(file), ".master", StringComparison.OrdinalIgnoreCase))
                    {
                        result.Add("~/App_Master/" + Path.GetFileName(file));
                    }
                }
            }
            result.Sort(StringComparer.OrdinalIgnoreCase);
            return result;
        }

        /// <summary>The names of the folders in App_Themes, sorted.</summary>
        public static IList<string> GetThemes()
        {
            List<string> result = new List<string>();
            string folder = Path.Combine(ApplicationPath, "App_Themes");
            if (Directory.Exists(folder))
            {
                foreach (string dir in Directory.GetDirectories(folder))
                {
                    result.Add(Path.GetFileName(dir));
                }
            }
            result.Sort(StringComparer.OrdinalIgnoreCase);
            return result;
        }
    }

    /// <summary>Site-map settings of the CMS.</summary>
    public class CmsSiteMap
    {
        /// <summary>When true, a missing language version is looked up along the parent cultures. Always off here.</summary>
        public static bool UseCultureFallback { get; }
    }
}

namespace Telerik.Cms.Security
{
    using Telerik.Security.Permissions;

    /// <summary>Permission settings of CMS pages.</summary>
    public class PagePermission
    {
        /// <summary>Rights granted to a page's owner: all page rights.</summary>
        public static int DefaultOwnerRights
        {
            get { return PageRights.All; }
        }
    }

    /// <summary>The rights that can be granted or denied on a page (bit flags).</summary>
    public class PageRights : Rights
    {
        public const int View = 1;
        public const int Create = 2;
        public const int Modify = 4;
        public const int Delete = 8;
        public const int ChangePermissions = 16;
        public const int All = View | Create | Modify | Delete | ChangePermissions;

        private static readonly PageRights instance = new PageRights();

        private PageRights()
        {
        }

        public static PageRights Instance
        {
            get { return instance; }
        }
    }
}

namespace Telerik.Cms.Exceptions
{
    /// <summary>Thrown when a page is checked out by another user.</summary>
    public class PageLockedException : Exception
    {
        public PageLockedException(string lockedByUser)
            : base(string.Format("The page is locked by user '{0}'.", lockedByUser))
        {
            this.LockedByUser = lockedByUser;
        }

        /// <summary>The user who holds the lock.</summary>
        public string LockedByUser { get; private set; }
    }
}

namespace Telerik.Cms.Resources
{
    // The library imports this namespace; nothing in it is used.
    internal static class CmsResourcesNamespace
    {
    }
}

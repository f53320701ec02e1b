using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration.Provider;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using Telerik.Caching;
using Telerik.Cms.Configuration;
using Telerik.Cms.Data.Resources;
using Telerik.Cms.Web;
using Telerik.DataAccess;
using Telerik.DataAccess.CustomTypes;
using Telerik.Localization;
using Telerik.Localization.Configuration;
using Telerik.Security;
using Telerik.Workflow;

namespace Telerik.Cms.Data
{
	/// <summary>
	/// A CMS Data Provider, that utulizes Nolics.ORMapper to provide an
	/// interface to a relation database.
	/// </summary>
    public class DefaultProvider : CmsProvider, IEventExecute
    {
        private static bool hasToFixDynamicLinks = false;
	    #region Query Objects

	    private class GetPageByWorkflowPage : Query<CmsPageContent>
        {}
	    #endregion

	    internal static DefaultProvider Current;
        private string app;
        private bool allowPageHistory;
        private bool allowPageWorkflow;
        private Type pageWorkflowType;
        private SecurityManager securityManager;
        private CachingManager cache;
        private OutputCachingMode cachingMode;
        private string cachingProviderName;
        private OdbDataProvider odbProvider;
        private int defaultLangID;
        /// <summary>
        /// Gets the name of the application
        /// </summary>
        public override string Application
        {
            get { return app; }
        }

        /// <summary>
        /// Gets the <see cref="SecurityManager"/> associated with this provider
        /// </summary>
        public override SecurityManager SecurityManager
        {
            get
            {
                return securityManager;
            }
        }

        /// <summary>
        /// Gets the <see cref="CachingManager"/> associated with this provider
        /// </summary>
        public override CachingManager Cache
        {
            get
            {
                InitializeCache();
                return cache;
            }
        }

        public override OutputCachingMode CachingMode
        {
            get
            {
                InitializeCache();
                return cachingMode;
            }
        }

        protected virtual void InitializeCache()
        {
            // The caching manager is built lazily on first use. The "None" mode is never upgraded,
            // so once caching is switched off it stays off.
            if (cache == null && cachingMode != OutputCachingMode.None)
            {
                if (!string.IsNullOrEmpty(cachingProviderName))
                {
                    // The no-cache marker name turns output caching off for the rest of this
                    // provider's life.
                    if (cachingProviderName.Equals(CachingManager.NoCache))
                    {
                        cachingMode = OutputCachingMode.None;
                        return;
                    }

                    // Asterisks around the configured name are stripped before it is used as a
                    // provider name.
                    cachingProviderName = cachingProviderName.Trim('*');

                    cache = new CachingManager(cachingProviderName);
                }
                else
                {
                    cache = new CachingManager();
                }


                // OutputCaching is enabled only when using Asp.Net cache.
                if (cache.Provider.GetType().Equals(typeof(AspNetCachingProvider)))
                {
                    cachingMode = OutputCachingMode.AspNet;
                }
                else
                {
                    cachingMode = OutputCachingMode.Framework;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating wheather history is allowed
        /// </summary>
        public override bool AllowPageHistory
        {
            get { return allowPageHistory; }
        }

        /// <summary>
        /// Gets a value indicating wheather workflow is allowed
        /// </summary>
        public override bool AllowPageWorkflow
        {
            get { return allowPageWorkflow; }
        }

        /// <summary>
        /// Returns the type of the page workflow. This property is provided only for extensibility
        /// reasons, factory ORM class, or any kind of custom extensions
        /// </summary>
        public virtual Type PageWorkflowType
        {
            get 
			{
                return pageWorkflowType == null ? typeof(PageWorkflow) : pageWorkflowType;
			}
            set
            {
                pageWorkflowType = value;
            }
        }

        /// <summary>
        /// Gets the configuration variable name that should be used to acquire the <see cref="SecurityProvider"/>
        /// that should be used by the <see cref="SecurityManager"/> associated with this <see cref="CmsProvider"/>
        /// </summary>
        public override string SecurityProviderName
        {
            get
            {
                return securityManager.Provider.Name;
            }
        }

        #region IPageCompositionProvider Members


        /// <summary>
        /// Sets a variable the name and value valiables
        /// </summary>
        /// <param name="name">Variable name</param>
        /// <param name="value">Variable value</param>
        /// <remarks>If a variable with the name specified already exists it will be overwritten</remarks>
        public override void SetVariable(string name, string value)
        {
            SetVariable(name, value, false);
        }

        private void SetVariable(string name, string value, bool global)
        {
            Transaction tran = new Transaction();
            SetVariable(name, value, tran, global);
            tran.Commit();
        }

        private void SetVariable(string name, string value, Transaction tran, bool global)
        {
            Variable variable = new Variable();
            // "_" is the application key for global variables, such as the schema version, that
            // are shared by every application.
            variable.Application = global ? "_" : app;
            variable.Name = name;

            Variable existing;
            // An existing variable is joined to the transaction and overwritten; a missing one is
            // created. Either way the value is set afterwards, while it is part of the
            // transaction.
            if ((existing = (Variable)OdbClass.LoadByPrimaryKey(variable, odbProvider, ObDataCache.Current)) == null)
			{
                tran.Create(variable, odbProvider);
			}
            else
            {
                tran.Join(variable = existing);
            }

            variable.Value = value;
        }

        /// <summary>
        /// Gets the previously set value of a varaible with the specified name
        /// </summary>
        /// <param name="name">Variable name</param>
        /// <returns>Returns the value, associated with the variable or empty string if variable doesn't exists</returns>
        public override string GetVariable(string name)
        {
            return GetVariable(name, false);
        }

        private string GetVariable(string name, bool global)
        {
            Variable variable = new Variable();
            variable.Application = global ? "_" : app;
            variable.Name = name;

            if ((variable = (Variable)OdbClass.LoadByPrimaryKey(variable, odbProvider, ObDataCache.Current)) != null)
            {
                return variable.Value;
            }

            // A missing variable reads as an empty string, never null.
            return string.Empty;
        }

		/// <summary>
		/// Gets a list with all root pages for the current application
		/// </summary>
		/// <returns>Returns a list with all available pages, ordered by parent, ordinal</returns>
        [Obsolete("Use GetAllPages instead, for better performance")]
        public override IList GetPages()
        {
			// optimized version
			GetPagesVersions query = new GetPagesVersions();
			query.Provider = odbProvider;
			query.Application = app;

            // In the InvariantCulture the query object doesn't need LangID condition
            if (LocalizationManager.PersistenceMode == PersistenceMode.Headers)
            {
                query.LangID = CultureInfo.InvariantCulture.LCID;
            }
            query.LoadAll();
			return query;
        }

        /// <summary>
        /// Gets the current <see cref="CultureInfo"/> that should be used
        /// when accessing page content.
        /// </summary>
        /// <returns>The current <see cref="CultureInfo"/></returns>
        /// <remarks>This method depends on the <see cref="LocalizationManager.PersistenceMode"/> property.
        /// <para>If <see cref="LocalizationManager.PersistenceMode"/> is set to <see cref="PersistenceMode.Database"/>
        /// then the current <see cref="Thread.CurrentThread"/>.<see cref="Thread.CurrentUICulture"/> is returned.
        /// This gives better performance when the page content is retrieved from a database.</para>
        /// <para>If <see cref="LocalizationManager.PersistenceMode"/> is set to <see cref="PersistenceMode.Headers"/>
        /// then <see cref="CultureInfo.InvariantCulture"/> is returned.
        /// This should be used when the page content is xml serialized and stored in different xml files.</para>
        /// </remarks>
        public virtual CultureInfo GetCurrentCulture()
        {
            if (LocalizationManager.PersistenceMode == PersistenceMode.Headers)
            {
                return CultureInfo.InvariantCulture;
            }
            // Database mode with a non-default UI culture reads that culture's content. The
            // default culture maps to the invariant version.
            if (!LocalizationManager.IsDefaultCulture)
            {
                return CultureInfo.CurrentUICulture;
            }
            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Get all pages with all versions of all language versions
        /// in a flat format sorted by ordinal.
        /// </summary>
        public override IList GetAllPages(int from, int maxRows, string sortExpr, IList<CmsQueryCondition> filter, out int totalRows)
        {
            AllCmsPagesQuery query = new AllCmsPagesQuery();
            query.Provider = odbProvider;
            query.Group = "Localization";


            // vo sekoj Query objekt na nepazenje mora da ostane uslovot za app
            query.AndCondition("Application", QueryCondition.Equal, Application);

            bool checkLangId = true;

            // Няма да проверяваме LangID ако сме в InvariantCulture и нямаме филтер за низа
            checkLangId = LocalizationManager.PersistenceMode == PersistenceMode.Headers;

            // dodbavaj gi filterite
            if (filter != null)
            {
                foreach (CmsQueryCondition cond in filter)
                {
                    // ako treba da se filtrira po ime, najdobro e da se
                    // filtrira direktno Page.LoweredName attributot
                    if (cond.Path.Equals("Name"))
                    {
                        cond.Path = "Page.LoweredName";
                    }
                    else if (checkLangId && cond.Path.Equals("LangID"))
                    {
                        checkLangId = false;
                    }

                    if (cond.ConditionOr)
                    {
                        query.OrCondition(cond.Path, cond.Condition, cond.Value);
                    }
                    else
                    {
                        query.AndCondition(cond.Path, cond.Condition, cond.Value);
                    }
                }
            }
            if (checkLangId)
            {
                query.AndCondition("LangID", QueryCondition.Equal, CultureInfo.InvariantCulture.LCID);
            }

			// sortiraj po DateModified DESC po default
            query.OrderBy = string.IsNullOrEmpty(sortExpr) ? "DateModified DESC" : sortExpr;

            // upotrebi paging load koj ni go presmetuva totalRows
            query.Load(from + maxRows, from, out totalRows);

            return query;
        }

        

		/// <summary>
		/// Gets all child pages of an <see cref="ICmsPage"/> instance with the
		/// specified ID. If such page does not exist, returns null. If <paramref name="parentID"/>
		/// is <see cref="Guid.Empty"/>, returns all pages with no parent specified.
		/// </summary>
		/// <returns>Returns a list of all child pages of the <see cref="ICmsPage"/> 
		/// instance whose ID is <paramref name="parentID"/>. If not page with such id was found
		/// returns null.</returns>
		public override IList GetPages(Guid parentID)
        {
            // Guid.Empty means root-level pages, never pages with no parent at all.
            if (parentID == Guid.Empty)
            {
                return GetRootPages();
            }

			// optimized version
			GetPages query = new GetPages();
			query.Provider = odbProvider;
			query.Application = app;
			query.ParentID = parentID;
            query.LoadAll();
			return query;
        }

        private IList GetRootPages()
        {
			// optimized version
			GetRootPages query = new GetRootPages();
			query.Provider = odbProvider;
			query.Application = app;
            query.LoadAll();
            return query;
        }

		/// <summary>
		/// Commits the changes made to an <see cref="IPage"/> to the underlying 
		/// storage. All pended changes are saved in a single transaction.
		/// </summary>
		/// <param name="page">The <see cref="IPage"/> instance to be saved.</param>
		/// <exception cref="ArgumentNullException"><paramref name="page"/> is a null reference</exception>
		/// <exception cref="InvalidOperationException"><paramref name="page"/> was loaded from 
		/// a different instance of data provider</exception>
        public override void SavePage(IPage page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            // The provider instance serializes saves, deletes and reorders, so ordinal updates
            // from concurrent requests do not interleave.
            lock (this)
            {
				IOdbClass odb = (IOdbClass)page;
                // Objects carry the ORM provider they were loaded from. Saving through a different
                // provider is refused.
                if (odb.Provider != odbProvider)
                {
                    throw new InvalidOperationException(Messages.LoadedFromDifferentProvider);
                }

                string eventName;
                Type entityType = null;
                ExecutedEventArgs executedArgs = null;

				// A page that was just created and is of the Empty type also raises a "PublishNew"
				// event, but only after the normal Create event. Updates never raise it.
				if (odb.CurrentState == OdbObjectStates.Created)
				{
					eventName = "Create";

					if (page is ICmsPage && ((ICmsPage)page).PageType == CmsPageType.Empty)
					{
						executedArgs = new ExecutedEventArgs("PublishNew", page.ID, typeof(ICmsPage), page);
					}
				}
				else
				{
                    eventName = "Update";
				}

                if (page is ICmsPage)
                {
                    eventName += "Page";
                    entityType = typeof(ICmsPage);
                }
                else if (page is IPageTemplate)
                {
                    eventName += "Template";
                    entityType = typeof(IPageTemplate);
                }

                // Only pages and templates raise events, and only they can be cancelled by an
                // Executing handler. Cancelling returns before anything is committed.
                if (entityType != null)
                {
					ExecutingEventArgs executingArgs = new ExecutingEventArgs(eventName, page);
					OnExecuting(executingArgs);

					if (executingArgs.Cancel)
					{
						return;
					}
				}

				// A page fetched for editing already carries a transaction. Otherwise a new one is
				// made: a New object is inserted, and any other state is joined for an update.
				Transaction tran = odb.CurrentTransaction;
				if (tran == null)
				{
					tran = new Transaction();

					if (odb.CurrentState == OdbObjectStates.New)
					{
						tran.Create(odb, odbProvider);
					}
					else
					{
						tran.Join(odb);
					}
				}

				// set the modified date automatically
				if (odb is PageBase)
				{
					((PageBase)odb).CurrentLanguageVersion.DateModified = System.DateTime.Now;
				}

                tran.Commit();

                if (entityType != null)
                {
					OnExecuted(new ExecutedEventArgs(eventName, page.ID, 
						entityType, page));

					if (executedArgs != null)
					{
					    OnExecuted(executedArgs);
					}
                }
            }
        }

		/// <summary>
		/// Completly deletes the <see cref="IPage"/> instance and decendant instances from the
		/// underlying storage.
		/// </summary>
		/// <param name="id">Identifier of the <see cref="IPage"/> instance to delete.</param>
		public override void DeletePage(Guid id)
		{
			// The page is loaded for editing, so it is already joined to a transaction when it is
			// deleted.
			DeletePage(GetPage(id, true));
		}

        public override void DeletePage(IPage page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            lock (this)
            {

				IOdbClass odb = (IOdbClass)page;
				if (odb.Provider != odbProvider)
				{
					throw new InvalidOperationException(Messages.LoadedFromDifferentProvider);
				}

				Transaction tran = odb.CurrentTransaction;
				if (tran == null)
				{
					tran = new Transaction();
					tran.Join(odb);
				}

				if (page is ICmsPage)
				{
                    ExecutingEventArgs executingArgs = new ExecutingEventArgs("DeletePage", page);

                    OnExecuting(executingArgs);

                    if (executingArgs.Cancel)
                    {
                        tran.Rollback();
                        return;
                    }

					// The parent is read before Delete, because the deleted page no longer
					// provides it. The remaining siblings are then renumbered so their ordinals
					// stay 0..n-1 without a gap.
					Guid oldParent = ((CmsPage)page).ParentID;
					((PageBase)page).Delete();
					// The delete is committed before ArrangeChildPages queries the siblings, so
					// the deleted page is not in the list it renumbers.
					tran.Commit();

					ArrangeChildPages(oldParent, tran);
                    tran.Commit();

                    OnExecuted(new ExecutedEventArgs("DeletePage", page.ID, typeof(ICmsPage), page));
				}
				else if (page is IPageTemplate)
				{
                    ExecutingEventArgs executingArgs = new ExecutingEventArgs("DeleteTemplate", page);

                    OnExecuting(executingArgs);

                    if (executingArgs.Cancel)
                    {
                        tran.Rollback();
                        return;
                    }
                    // A template content row is a language version. Deleting its owning page
                    // object removes the template itself rather than one language version.
                    if (page is CmsTemplateContent)
                    {
                        odb = ((CmsTemplateContent)page).Page;
                    }
                    if (odb.CurrentTransaction == null)
                    {
                        tran.Join(odb);
                    }

                    odb.Delete();
                    tran.Commit();

                    OnExecuted(new ExecutedEventArgs("DeleteTemplate", page.ID, typeof(IPageTemplate), page));
				}
				else
				{
                    odb.Delete();
                    tran.Commit();
				}
            }
        }

		/// <summary>
		/// Sets the specified <paramref name="ordinal"/> of a page by its ID
		/// </summary>
		/// <param name="pageId">ID of the page that should have its ordinal changed</param>
		/// <param name="ordinal">New ordinal vlaue</param>
		public override void SetPageOrdinal(Guid pageId, int ordinal)
		{
            // The page is loaded for editing so that the reorder can join it to its existing
            // transaction.
            SetPageOrdinal((ICmsPage)GetPage(pageId, true), ordinal);
		}

		/// <summary>
		/// Sets the ordinal position of an <see cref="ICmsPage"/> instance
		/// </summary>
		/// <param name="page">Page the position of which to set.</param>
		/// <param name="ordinal">New ordinal position</param>
		public override void SetPageOrdinal(ICmsPage page, int ordinal)
		{
			SetPageOrdinal((CmsPage)page, ordinal, true);
		}

		private void SetPageOrdinal(CmsPage page, int ordinal, bool check)
		{
			if (page == null)
			{
				throw new ArgumentNullException("page");
			}

                lock (this)
                {
					// This comparison uses the ordinal as loaded. The range check below can clamp
					// the requested value, so it is compared again after clamping. A page just
					// moved by SetParent (check is false) still carries its old parent's number,
					// so it always goes on, past both comparisons, to be placed among its new
					// siblings; otherwise it could keep a number a new sibling already has.
					if (page.Ordinal != ordinal || !check)
					{
						// the sibling pages of the parent
						QueryProcedure<CmsPage> query = (QueryProcedure<CmsPage>)GetPages(page.ParentID);
						bool contains = query.Contains(page);

						// A caller that names the page directly must pass a page that belongs to
						// its parent's list. SetParent passes false because the page has just been
						// moved, and the sibling list it reads may not include it.
						if (check && !contains)
						{
							throw new InvalidOperationException();
						}

						// An ordinal below zero or past the last sibling is clamped to the end. If
						// the page is already among the siblings it moves to Count - 1; if not (a
						// move from another parent), the end is Count. Example: with 4 siblings,
						// an ordinal of 9 becomes 3 for a member and 4 for a newcomer.
						if (ordinal < 0 || ordinal > query.Count - 1)
						{
							ordinal = contains ? query.Count - 1 : query.Count;
						}

						if (page.Ordinal != ordinal || !check)
						{
							IOdbClass odb = page;
							if (odb.Provider != odbProvider)
							{
								throw new InvalidOperationException(Messages.LoadedFromDifferentProvider);
							}

							Transaction tran = odb.CurrentTransaction;
							if (tran == null)
							{
								tran = new Transaction();
								tran.Join(odb);
							}

							// Ordinals are renumbered to 0..Count-1 first, so the index-based
							// shifting below can treat query[i].Ordinal as equal to i. After any
							// renumbering the list is resorted so that positions and indexes agree
							// again.
							if (ArrangePages(query, tran))
							{
								query.Sort("Ordinal", ListSortDirection.Ascending);
							}

							int delta = 0;
							int min;
							int max;

							// Moving down shifts the pages in between up by one; moving up shifts
							// them down by one. Example: moving from 1 to 4 gives pages 2..4
							// ordinals 1..3; moving from 4 to 1 gives pages 1..3 ordinals 2..4.
							if (page.Ordinal < ordinal)
							{
								delta = -1;

								min = page.Ordinal + 1;
								max = ordinal;
							}
							else if (page.Ordinal > ordinal)
							{
								delta = 1;

								min = ordinal;
								max = page.Ordinal - 1;
							}
							else
							{
								// This branch is reached only when the ordinals already match. The
								// loop then runs once for index 0 and rewrites it to 0, which
								// changes nothing.
								min = 0;
								max = 0;
							}

							for (int i = min; i <= max; i++)
							{
								// This indexes the sorted sibling list by position. That is
								// correct only because ArrangePages has just made each page's
								// ordinal equal its index.
								CmsPage temp = query[i];
								tran.Join(temp);
								temp.Ordinal = i + delta;
							}

							// The moved page is set after the siblings, so the range loop never
							// sees its new value.
							page.Ordinal = ordinal;
							tran.Commit();

                            OnExecuted(new ExecutedEventArgs("PageOrdinalChanged", page.ID, typeof(ICmsPage), page));


                        }
					}
				}
		}

		/// <summary>
		/// Sets the parent <see cref="ICmsPage"/> and Ordinal of an <see cref="ICmsPage"/> instance
		/// </summary>
		/// <param name="childId">The id of the page the parent to set.</param>
		/// <param name="parentId">The id of the new parent page.</param>
		/// <param name="ordinal">The order position within the parent page</param>
		public override void SetParent(Guid childId, Guid parentId, int ordinal)
		{
			// Only the child is loaded for editing. A Guid.Empty parent ID returns null, which
			// means moving the page to the root.
			SetParent((ICmsPage)GetPage(childId, true), (ICmsPage)GetPage(parentId, false), ordinal);
		}

		/// <summary>
		/// Sets the parent <see cref="ICmsPage"/> and Ordinal of an <see cref="ICmsPage"/> instance
		/// </summary>
		/// <param name="child">Page the parent to set.</param>
		/// <param name="parent">New parent page.</param>
		/// <param name="ordinal">The order position within the parent page</param>
		public override void SetParent(ICmsPage child, ICmsPage parent, int ordinal)
		{
			if (child == null)
			{
				throw new ArgumentNullException("child");
			}

			lock (this)
			{
				CmsPage old = (CmsPage)child.Parent;

				// This is a reference comparison between the loaded parent object and the
				// argument. Passing the same parent as a different instance still goes through the
				// move.
				if (old != parent)
				{
					IOdbClass odb = (IOdbClass)child;
					if (odb.Provider != odbProvider)
					{
						throw new InvalidOperationException(Messages.LoadedFromDifferentProvider);
					}

					Transaction tran = odb.CurrentTransaction;
					if (tran == null)
					{
						tran = new Transaction();
						tran.Join((CmsPage)child);
					}

					((CmsPage)child).ParentID = parent == null ? Guid.Empty : parent.ID;

					// The new ParentID is committed before the old siblings are renumbered and
					// before the page is positioned among the new siblings. Both of those steps
					// query the stored parent links.
					tran.Commit();

					// This closes the gap the page left among its former siblings. A null old
					// parent means the page was a root-level page.
					ArrangeChildPages(old == null ? Guid.Empty : old.ID, tran);

					// The ordinal check is off here because the new sibling list may not yet
					// contain the moved page.
					SetPageOrdinal((CmsPage)child, ordinal, false);
					// SetPageOrdinal commits the page's current transaction, which need not be this
					// one, so this transaction may still be open and has to be committed here.
					if (tran.IsActive)
					{
						tran.Commit();
					}

                    OnExecuted(new ExecutedEventArgs("ParentChanged", child.ID, typeof(ICmsPage), child));
				}
			}
		}

		/// <summary>
		/// Creates an empty <see cref="IRootPage"/> instance and writes it to the
		/// underlying storage
		/// </summary>
		/// <returns>A newly created root page</returns>
		public override IRootPage CreateRootPage()
		{
			Transaction tran = new Transaction();

			RootPage page = new RootPage();
			page.Application = app;
			page.Name = "root";

			tran.Create(page, odbProvider);
				
			tran.Commit();

			return page;
		}

        /// <summary>
        /// Gets the root <see cref="IRootPage"/> instance.
        /// </summary>
        public override IRootPage GetRootPage()
        {
			RootPageQuery query = new RootPageQuery();
			query.Provider = odbProvider;
			query.Application = app;
			query.LoadAll();

			if (query.Count > 0)
			{
				return query[0];
			}

			// If no root page exists, one is created and stored on first request.
			return CreateRootPage();
        }

		/// <summary>
		/// Creates a new instance of an empty <see cref="ICmsPage"/> writes it to the
		/// underlying storage
		/// </summary>
		/// <param name="name">Name of the page</param>
		/// <param name="parentId">Identifier of the parent page. If the page is root,
		/// pass <see cref="Guid.Empty"/>.</param>
		/// <returns>A newly created <see cref="ICmsPage"/> instance</returns>
		public override ICmsPage CreatePage(string name, Guid parentId)
		{
			Transaction tran = new Transaction();

			CmsPage page = new CmsPage(app);
			page.Application = app;
			page.Name = name;
			page.ParentID = parentId;

			// The page is created in a transaction that is not committed here. The caller has to
			// save the page to persist it together with its language version.
			tran.Create(page, odbProvider);

			page.CreateLanguageVersion();

			return page;
		}

		/// <summary>
		/// Duplciates an <see cref="ICmsPage"/> instance optionally with all its child pages
		/// </summary>
		/// <param name="pageName">Name of the new page.</param>
        /// <param name="page">Page tof be duplicated</param>
		/// <param name="recursive">true to recreate all for pages and templates</param>
		/// <param name="parentId">New page parent ID</param>
		/// <returns>A newly create <see cref="ICmsPage"/> instance</returns>
        public override ICmsPage DuplicatePage(ICmsPage page, string pageName, bool recursive, Guid parentId)
        {
			Transaction tran = new Transaction();

            return DuplicatePage(tran, (CmsPage)page, pageName, recursive, parentId);
        }

        private CmsPage DuplicatePage(Transaction tran, CmsPage sourcePage, string pageName, bool recursive, Guid parentId)
        {
            CmsPage newPage = new CmsPage(app);
            newPage.Application = app;
            newPage.ParentID = parentId;
            newPage.Name = pageName;

            // The copy is created in the caller's transaction. Nothing is committed here,
            // including for the recursive children.
            tran.Create(newPage, odbProvider);

            newPage.CopyFrom(sourcePage);

            if (recursive)
            {
                DuplicatePagesRecursive(tran, sourcePage, newPage);
            }

            return newPage;
        }

        private void DuplicatePagesRecursive(Transaction tran, CmsPage sourceParent, CmsPage newParent)
        {
            int ordinal = 0;
            // Child copies are numbered from 0 in the source's child order, so the duplicated
            // subtree starts with clean ordinals.
            foreach (CmsPage page in sourceParent.Pages)
            {
                CmsPage newPage = DuplicatePage(tran, page, page.Name, true, newParent.ID);
                newPage.Ordinal = ordinal++;
            }
        }

		/// <summary>
		/// Gets all existing URLs in the current application
		/// </summary>
		/// <returns>Returns a list of <see cref="ICmsPage"/> urls</returns>
        public override IList GetUrls()
        {
			CmsUrls query = new CmsUrls();
			query.Provider = odbProvider;
			query.Application = app;
			query.Active = 1;
			query.LoadAll();
			return query;
        }

		/// <summary>
		/// Retrieved iformation about a page by its identifier, 
		/// via a specified version
		/// </summary>
        /// <param name="id">The page ID</param>
        /// <returns>Returns an <see cref="ICmsPage"/> instance</returns>
        /// <remarks>The method returns null if no page with the specified identifier was found</remarks>
        public override IPage GetPage(Guid id, bool forEdit)
        {
            if (id == Guid.Empty)
            {
                return null;
            }

            PageBase temp = new PageBase();
			temp.Application = app;
            temp.ID = id;

            // A page loaded for editing that has no version in the current language gets one
            // created, but only when the page joins a new transaction.
            if ((temp = (PageBase)OdbClass.LoadByPrimaryKey(temp, odbProvider, ObDataCache.Current)) != null)
            {
                if (forEdit)
                {
                    IOdbClass odb = temp;
                    if (odb.CurrentTransaction == null)
                    {
                        new Transaction().Join(odb);

                        if (!temp.HasCurrentLanguageVersion)
                        {
                            temp.CreateLanguageVersion();
                        }
                    }
                }
            }

            return temp;
        }

		/// <summary>
		/// Retrieved iformation about a page by its identifier, 
		/// via a specified version
		/// </summary>
        /// <param name="id">The page ID</param>
        /// <returns>Returns an <see cref="ICmsPage"/> instance</returns>
        /// <remarks>The method returns null if no page with the specified identifier was found</remarks>
		public override ICmsPage GetCmsPage(Guid id)
		{
			PageContentBase temp = new PageContentBase();
			temp.Application = app;
			temp.ID = id;
			temp.LangID = GetCurrentLangID();

            // The per-request data cache is cleared so that this load reads from the database.
            ObDataCache.Current = null;

			return (ICmsPage)OdbClass.LoadByPrimaryKey(temp, odbProvider, ObDataCache.Current);
		}

		/// <summary>
		/// Gets the <see cref="IPage"/> instance of a provided URI
		/// </summary>
		/// <param name="parentId">ID of the parent page of the page witch instance is requested.</param>
		/// <param name="pageName">Name of the requested page</param>
		/// <returns>
		/// A <see cref="IPage"/> instance with the specified name and parent, 
		/// or null if the requested page was not found.</returns>
		public override IPage GetChildPageByName(Guid parentId, string pageName)
		{
            PageBaseQuery query = new PageBaseQuery();
			query.Provider = odbProvider;
			query.AndCondition("Application", QueryCondition.Equal, app);

            // Root-level pages store a null ParentID, so Guid.Empty is turned into an IS NULL
            // condition.
            if (parentId != Guid.Empty)
            {
                query.AndCondition("ParentID", QueryCondition.Equal, parentId);
            }
            else
            {
                query.AndCondition("ParentID", QueryCondition.IsNull, null);
            }

            // The name is compared with the lowered name column as given, so callers must pass it
            // in lower case.
            query.AndCondition("LoweredName", QueryCondition.Equal, pageName);
			query.LoadAll();

			if (query.Count > 0)
			{
				return query[0];
			}

			return null;
		}

		/// <summary>
		/// Gets the <see cref="IPage"/> instance with a specific URL.
		/// </summary>
		/// <param name="url">A custom friendly url</param>
		/// <returns>Returns an <see cref="IPage"/> instanec of null
		/// if no such page was found</returns>
        public override IPage GetPageByAdditionalUrl(string url)
        {
			CmsUrlQuery query = new CmsUrlQuery();
			query.Provider = odbProvider;
			query.AndCondition("Application", QueryCondition.Equal, app);
			query.AndCondition("Url", QueryCondition.Equal, url);

			query.LoadAll();

			if (query.Count > 0)
			{
				return query[0].Page;
			}

			return null;
        }

		/// <summary>
		/// Gets an instance of an <see cref="ICmsWebControl"/> by its ID
		/// </summary>
		/// <param name="id">The identifier of the requested <see cref="ICmsWebControl"/></param>
		/// <returns>The instance of the <see cref="ICmsWebControl"/> with 
		/// id <parmref name="id"/></returns>
		/// <remarks>Returns null when the instance was not found</remarks>
		public override ICmsWebControl GetControl(Guid id, bool forEdit)
		{
            CmsWebControl temp = new CmsWebControl();
            temp.ID = id;

            if ((temp = (CmsWebControl)OdbClass.LoadByPrimaryKey(temp, odbProvider, ObDataCache.Current)) != null)
            {
                if (forEdit)
                {
					IOdbClass odb = temp;
					if (odb.CurrentTransaction == null)
					{
						new Transaction().Join(odb);
					}
                }
            }

            return temp;
		}

		/// <summary>
		/// Commits the save of instance of an <see cref="ICmsWebControl"/>
		/// </summary>
        /// <param name="control">A control to be saved</param>
		public override void SaveControl(ICmsWebControl control)
		{
			if(control == null)
			{
				throw new ArgumentNullException("control");
			}

			SaveObject((IOdbClass)control);
		}

		/// <summary>
		/// Creates a new template with a specified name and writes it to the underlying storage
		/// </summary>
		/// <param name="name">Name of the template.</param>
		/// <returns>A newly created <see cref="IPageTemplate"/> instance.</returns>
		public override IPageTemplate CreateTemplate(string name)
		{
			Transaction tran = new Transaction();

			PageTemplate template = new PageTemplate();
			template.Application = Application;
			template.Name = name;
			
			tran.Create(template, odbProvider);

			template.CreateLanguageVersion();

			return template;
		}

        /// <summary>
        /// Creates a clone of exsiting template with new name
        /// </summary>
        /// <param name="template">Template whose definition is requried</param>
        /// <returns>A clone instace of <see cref="IPageTemplate"/></returns>
        public override IPageTemplate DuplicateTemplate(IPageTemplate template)
        {
            PageTemplate newTemplate = (PageTemplate)CreateTemplate(string.Format("Copy of {0}", template.Name));
            StagedPage.Copy((StagedPage)template.Staged, newTemplate.CurrentLanguageVersion);

            return newTemplate;

        }

		/// <summary>
		/// Gets a list with <see cref="ICmsPage"/> objects, that uses a specified <see cref="ICmsWebControl"/> type
		/// </summary>
		/// <param name="type">Type object describing a control</param>
		/// <returns>Returns a list with pages</returns>
		public override IList GetPagesForControl(Type type)
		{
			// общо решение	
			return new List<ICmsPage>();
		}

		/// <summary>
		/// Gets all available <see cref="ICmsWebControl"/> for a specified type and file extension
		/// </summary>
		/// <param name="typeName">Type name of control</param>
		/// <param name="isAscx">True, if we need user control</param>
		public override IList GetControls(string typeName, bool isAscx) 
		{
			ControlsByType query = new ControlsByType();
			query.Provider = odbProvider;
            if (isAscx) 
            {
                query.TypeName = typeName;
            }
            else
            {
                // Non-ascx controls are matched by type name prefix with LIKE, so any
                // assembly-qualified suffix still matches.
                query.TypeName = typeName + "%";
            }
            query.LoadAll();
            return query;
        }

		/// <summary>
		/// Sets the specified <see cref="ICmsPage"/> instance as a home page
		/// </summary>
		/// <param name="page">The page to be set as a home page.</param>
		public override void SetHomePage(ICmsPage page)
		{
            // postavi go home vo staging
            SetVariable(Variables.HomePageID.ToString(), page.ID.ToString());

            OnExecuted(new ExecutedEventArgs("SetHomePage", page.ID, typeof(ICmsPage), page));
		}

		/// <summary>
		/// Gets all existing templates in the current application
		/// </summary>
		/// <returns>Returns a list of all existing templates.</returns>
		public override IList GetTemplates()
		{
			GetPageTemplates query = new GetPageTemplates();
			query.Provider = odbProvider;
			query.Application = app;

            // Templates are listed by their invariant language version only.
            query.LangID = CultureInfo.InvariantCulture.LCID;

			query.Load();
			return query;
		}

        public IList GetTemplates(bool active)
        {
            GetActiveTemplates query = new GetActiveTemplates();
            query.Provider = odbProvider;
            query.Application = app;
            // Broken is stored as 0 or 1. Passing true lists the templates whose master page
            // exists.
            query.Broken = active ? 0 : 1;

            query.LoadAll();

            return query;
        }

		/// <summary>
		/// Gets an instance of a template with the specified name at the specified version.
		/// </summary>
		/// <param name="name">Name of the template</param>
		/// <returns>An instnace of <see cref="IPageTemplate"/> object or 
		/// null if a template with such name was not found</returns>
		public override IPageTemplate GetTemplate(string name)
		{
			GetPageTemplates query = new GetPageTemplates();
			query.Provider = odbProvider;
			query.Application = app;
            query.LangID = CultureInfo.InvariantCulture.LCID;
			// The name is lower-cased before the lookup.
			query.Name = name.ToLower();

			query.LoadAll();

			if (query.Count > 0)
			{
				return query[0];
			}

			return null;
		}

		/// <summary>
		/// Gets the cached output for the current request
		/// </summary>
		/// <param name="url">Requested url</param>
		/// <returns>The available response, or null reference
		/// if not output cache is found</returns>
		public override string GetPageFromCache(string url)
		{
			OutputCache temp = new OutputCache();
			// The cache key is the hash of the URL string. Two URLs with the same hash share one
			// row, and the hash is not guaranteed to stay the same across runtime versions.
			temp.Key = url.GetHashCode();
            temp = (OutputCache)OdbClass.LoadByPrimaryKey(temp, odbProvider, ObDataCache.Current);

			return temp == null ? null : temp.Output;
		}

		/// <summary>
		/// Outputs the cache of the current request
		/// </summary>
		/// <param name="url">Requested url</param>
		/// <param name="response">Response to be cached</param>
        /// <remarks>This method can only be called from within the context of a web reqeust</remarks>
        public override void AddPageToCache(string url, string response)
		{
			OutputCache cache = new OutputCache();
			cache.Key = url.GetHashCode();

            Transaction tran = new Transaction();

            // An existing entry is overwritten and a missing one is created, so repeated caching
            // of a URL keeps a single row.
            IOdbClass odb = OdbClass.LoadByPrimaryKey(cache, odbProvider, ObDataCache.Current);
            if (odb != null)
            {
                tran.Join(odb);
                cache = (OutputCache)odb;
			}
			else
			{
                tran.Create(cache, odbProvider);
			}

            cache.Output = response;

			tran.Commit();
		}

        public override void ClearPageCache()
        {
            // iscisti ja tabelata, ako e moguce
            if (odbProvider is SQLDataProvider)
            {
                SQLDataProvider provider = odbProvider as SQLDataProvider;
                Connection connection = provider.GetConnection();

                try
                {
                    IDbCommand cmd = connection.CreateCommand();
                    // TRUNCATE is used only on SQL Server and Oracle. Other SQL databases fall
                    // back to DELETE.
                    if (odbProvider is SqlServer2000Provider || odbProvider is SqlServer2005Provider || odbProvider is OracleProvider)
                    {
                        cmd.CommandText = "TRUNCATE TABLE sf_PagesOutputCache";
                    }
                    else 
                    {
                        cmd.CommandText = "DELETE FROM sf_PagesOutputCache";
                    }
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    provider.ReleaseConnection(connection);
                }
            }
            else
            {
                GetAllOutputCache query = new GetAllOutputCache();
                query.Provider = odbProvider;
                query.LoadAll();

                Transaction tran = new Transaction();
                foreach (OutputCache oc in query)
                {
                    tran.Join(oc);
                    oc.Delete();
                }
                tran.Commit();
            }
        }

        public override ICmsPage GetPageLanguageVersion(Guid pageID, int langID)
        {
            CmsPageContent temp = new CmsPageContent();
            temp.ID = pageID;
            temp.LangID = langID;
            temp.Application = app;

            return (ICmsPage)OdbClass.LoadByPrimaryKey(temp, odbProvider, ObDataCache.Current);
        }

        public override ICmsPage GetPageByWorkflow(Guid workflowID)
        {
            GetPageByWorkflowPage query = new GetPageByWorkflowPage();
            query.Provider = odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, app);
            query.AndCondition("WorkflowID", QueryCondition.Equal, workflowID);

            // Only the first matching page is loaded.
            query.Load(1, 0);

            return query.Count > 0 ? query[0] : null;
        }
        #endregion

        #region Import/Export
        public override DataSet Export()
        {
            return Export(Guid.Empty);
        }

        public virtual DataSet Export(Guid parentPageId)
        {
            DataSet target = new DataSet(Name);
            ExportPages(target, parentPageId);

            return target;
        }

        protected virtual void ExportPages(DataSet dataSet, Guid parentPageId)
        {
            // pages
            DataTable pages = new DataTable("Pages");
            dataSet.Tables.Add(pages);
            pages.Columns.Add("ID", typeof(Guid));
            pages.Columns.Add("ParentID", typeof(Guid));
            pages.Columns.Add("Name", typeof(string));
            pages.Columns.Add("Navigable", typeof(bool));
            pages.Columns.Add("DenyAnonymous", typeof(bool));
            pages.Columns.Add("RequireCaching", typeof(bool));
            pages.Columns.Add("RequireSSL", typeof(bool));
            pages.Columns.Add("PageType", typeof(int));
            pages.Columns.Add("ExternalUrl", typeof(string));
            pages.Columns.Add("Ordinal", typeof(int));

            // page contents
            DataTable pageContents = new DataTable("PageContents");
            dataSet.Tables.Add(pageContents);
            pageContents.Columns.Add("ID", typeof(Guid));
            pageContents.Columns.Add("LangID", typeof(int));
            pageContents.Columns.Add("MenuName", typeof(string));
            pageContents.Columns.Add("TemplateID", typeof(Guid));
            pageContents.Columns.Add("MasterPage", typeof(string));
            pageContents.Columns.Add("Theme", typeof(string));
            pageContents.Columns.Add("Title", typeof(string));
            pageContents.Columns.Add("Description", typeof(string));
            pageContents.Columns.Add("Keywords", typeof(string));

            // widgets
            DataTable controls = new DataTable("Controls");
            dataSet.Tables.Add(controls);
            controls.Columns.Add("ID", typeof(Guid));
            controls.Columns.Add("PageID", typeof(Guid));
            controls.Columns.Add("Name", typeof(string));
            controls.Columns.Add("TypeName", typeof(string));
            controls.Columns.Add("ContainerID", typeof(string));
            controls.Columns.Add("IsAscx", typeof(bool));
            controls.Columns.Add("Ordinal", typeof(int));

            // widget properties
            DataTable properties = new DataTable("ControlProperties");
            dataSet.Tables.Add(properties);
            properties.Columns.Add("ControlID", typeof(Guid));
            properties.Columns.Add("Name", typeof(string));
            properties.Columns.Add("Value", typeof(string));
            properties.Columns.Add("ParentID", typeof(Guid));
            properties.Columns.Add("ParentName", typeof(string));

            // permissions
            DataTable pagePermissions = new DataTable("PagePermissions");
            dataSet.Tables.Add(pagePermissions);
            pagePermissions.Columns.Add("PageID", typeof(Guid));
            pagePermissions.Columns.Add("Role", typeof(string));
            pagePermissions.Columns.Add("Grant", typeof(int));
            pagePermissions.Columns.Add("Deny", typeof(int));

            DataTable globalPerms = new DataTable("GlobalPermissions");
            dataSet.Tables.Add(globalPerms);
            globalPerms.Columns.Add("Role", typeof(string));
            globalPerms.Columns.Add("Grant", typeof(int));
            globalPerms.Columns.Add("Deny", typeof(int));


            // first export all templates
            DataTable templates = new DataTable("Templates");
            dataSet.Tables.Add(templates);
            templates.Columns.Add("ID", typeof(Guid));
            templates.Columns.Add("Name", typeof(string));
            templates.Columns.Add("MasterPage", typeof(string));
            templates.Columns.Add("Theme", typeof(string));

            DataRow dr;
            foreach (CmsTemplateContent template in GetTemplates())
            {
                dr = templates.NewRow();
                dr["ID"] = template.ID;
                dr["Name"] = template.Name;
                dr["MasterPage"] = template.MasterPage;
                dr["Theme"] = template.Theme;
                templates.Rows.Add(dr);


                ExportControls(template, dataSet);
            }


            IPagesContainer container = null;
            if (parentPageId != Guid.Empty)
            {
                container = GetPage(parentPageId, false) as IPagesContainer;
            }
            // An unknown parent ID, or one that is not a page container, falls back to the whole
            // site from the root.
            if (container == null)
            {
                container = (RootPage)GetRootPage();
            }
            ExportPagesReqursive(container, dataSet, 0);

            // not really pages
            DataTable vars = new DataTable("Variables");
            dataSet.Tables.Add(vars);
            vars.Columns.Add("Name", typeof(string));
            vars.Columns.Add("Value", typeof(string));

            string homePageValue = GetVariable(Variables.HomePageID.ToString());
            if (!string.IsNullOrEmpty(homePageValue)) 
            {
                dr = vars.NewRow();
                dr["Name"] = Variables.HomePageID.ToString();
                dr["Value"] = homePageValue;
                vars.Rows.Add(dr);
            }
        }

        protected virtual void ExportPagesReqursive(IPagesContainer parent, DataSet dataSet, int level)
        {
            DataTable pages = dataSet.Tables["Pages"];
            DataTable pageContents = dataSet.Tables["PageContents"];

            int ordinal = 0;
            foreach (CmsPage queryPage in parent.Pages)
            {
                DataRow dr = pages.NewRow();
                dr["ID"] = queryPage.ID;
                // Top-level exported pages get Guid.Empty as their parent. Import looks for
                // exactly that value to find its starting rows, even when the export started below
                // the root.
                dr["ParentID"] = level > 0 ? queryPage.ParentID : Guid.Empty;
                dr["Name"] = queryPage.Name;
                dr["Navigable"] = queryPage.Navigable;
                dr["DenyAnonymous"] = queryPage.DenyAnonymous;
                dr["RequireCaching"] = queryPage.RequireCaching;
                dr["RequireSSL"] = queryPage.RequireSSL;
                dr["PageType"] = (int)queryPage.PageType;
                dr["ExternalUrl"] = queryPage.ExternalUrl;
                // The ordinal is recomputed from the enumeration order, so gaps in the stored
                // ordinals are not exported.
                dr["Ordinal"] = ordinal;

                pages.Rows.Add(dr);

                foreach (CmsPageContent pageContent in queryPage.LanguageVersions.Values)
                {
                    dr = pageContents.NewRow();
                    dr["ID"] = pageContent.ID;
                    dr["LangID"] = pageContent.LangID;
                    dr["MenuName"] = pageContent.MenuName;
                    dr["TemplateID"] = pageContent.TemplateID;
                    dr["MasterPage"] = pageContent.MasterPage;
                    dr["Theme"] = pageContent.Theme;
                    dr["Title"] = pageContent.Title;
                    dr["Description"] = pageContent.Description;
                    dr["Keywords"] = pageContent.Keywords;
                    pageContents.Rows.Add(dr);

                    ExportControls(pageContent, dataSet);
                }

                // if this page has child pages, export them as well
                ExportPagesReqursive(queryPage, dataSet, level + 1);

                ordinal++;
            }
        }

        protected virtual void ExportControls(PageContentBase source, DataSet dataSet)
        {
            if (source.CmsControls.Count > 0)
            {
                DataTable controls = dataSet.Tables["Controls"];
                foreach (CmsWebControlLink link in source.CmsControls_static)
                {
                    DataRow dr = controls.NewRow();
                    // A shared widget can appear in several places, so its rows are keyed by
                    // control ID and can repeat.
                    dr["ID"] = link.Control.ID; // пооплиткиот widget може да се вклучи да повеќе места. поради тоа детектираме колизии според ID
                    dr["PageID"] = source.ID;
                    dr["ContainerID"] = link.ContainerID;
                    dr["Ordinal"] = link.Ordinal;
                    
                    dr["Name"] = link.Control.Name;
                    dr["IsAscx"] = link.Control.IsAscx;
                    dr["TypeName"] = link.Control.TypeName;

                    controls.Rows.Add(dr);

                    ExportControlProperties(link.Control, dataSet);
                }
            }
        }

        protected virtual void ExportControlProperties(IPropertiesContainer parent, DataSet dataSet)
        {
            if (parent.Properties.Count > 0)
            {
                DataTable properties = dataSet.Tables["ControlProperties"];
                foreach (CmsControlProperty cp in parent.Properties_static)
                {
                    DataRow dr = properties.NewRow();

                    dr["ControlID"] = cp.ControlID;
                    dr["Name"] = cp.Name;
                    dr["Value"] = cp.Value;

                    // Nested properties record their parent property's control ID and name. Import
                    // uses that pair to rebuild the tree.
                    CmsControlProperty ccp = parent as CmsControlProperty;
                    if (ccp != null)
                    {
                        dr["ParentID"] = ccp.ControlID;
                        dr["ParentName"] = ccp.Name;
                    }

                    properties.Rows.Add(dr);

                    ExportControlProperties(cp, dataSet);
                }
            }
        }

        public override void Import(DataSet source)
        {
            Import(source, Guid.Empty);
        }

        public virtual void Import(DataSet source, Guid parentPageId)
        {
            DataSet ds = source;
            DataTable templates = ds.Tables["Templates"];
            DataTable pages = ds.Tables["Pages"];
            DataTable pageContents = ds.Tables["PageContents"];
            DataTable controls = ds.Tables["Controls"];
            DataTable properties = ds.Tables["ControlProperties"];
            DataTable permissions = ds.Tables["PagePermissions"];

            // initialize data
            pages.DefaultView.Sort = "ParentID, Ordinal ASC";

            // The relations rebuild the tree from flat rows. Only pageContent enforces a
            // constraint, so every content row must belong to an exported page.
            DataRelation parentPage = new DataRelation("parentPage", pages.Columns["ID"], pages.Columns["ParentID"], false);
            ds.Relations.Add(parentPage);

            DataRelation pageContent = new DataRelation("pageContent", pages.Columns["ID"], pageContents.Columns["ID"], true);
            ds.Relations.Add(pageContent);

            DataRelation pageControls = new DataRelation("pageControls", pageContents.Columns["ID"], controls.Columns["PageID"], false);
            ds.Relations.Add(pageControls);

            DataRelation templateControls = new DataRelation("templateControls", templates.Columns["ID"], controls.Columns["PageID"], false);
            ds.Relations.Add(templateControls);

            DataRelation controlProperties = new DataRelation("controlProperties",
                controls.Columns["ID"], properties.Columns["ControlID"], false);
            ds.Relations.Add(controlProperties);

            // Sub-properties are linked by the composite key (ControlID, Name) to (ParentID,
            // ParentName).
            DataRelation subProperties = new DataRelation("subProperties",
                new DataColumn[] { properties.Columns["ControlID"], properties.Columns["Name"] },
                new DataColumn[] { properties.Columns["ParentID"], properties.Columns["ParentName"] }, false);
            ds.Relations.Add(subProperties);

            DataRelation pagePerm = new DataRelation("pagePerm", pages.Columns["ID"], permissions.Columns["PageID"], false);
            ds.Relations.Add(pagePerm);

            Transaction tran = new Transaction();
            
            CmsPage parentPageObj = null;

            if (parentPageId != Guid.Empty)
            {
                parentPageObj = GetPage(parentPageId, false) as CmsPage;
            }

            // Templates are imported before pages so that page contents can refer to template IDs
            // that already exist. Everything goes into one transaction that is committed at the
            // end.
            ImportTemplates(tran, templates.Rows);
            ImportPages(tran, pages.Select(string.Format("ParentID='{0}'", Guid.Empty), "Ordinal ASC"), parentPageObj);

            DataTable vars = ds.Tables["Variables"];
            foreach (DataRow dr in vars.Rows)
            {
                if (dr["value"] != DBNull.Value)
                {
                    // Variables are written in the same transaction as the pages. Rows with a null
                    // value are skipped.
                    SetVariable((string)dr["Name"], (string)dr["value"], tran, false);
                }
            }

            tran.Commit();
        }

        protected virtual void ImportTemplates(Transaction tran, DataRowCollection rows)
        {
            foreach (DataRow dr in rows)
            {
                PageTemplate template = new PageTemplate();
                template.Application = app;
                template.ID = (Guid)dr["ID"];

                PageTemplate existTemplate = (PageTemplate)OdbClass.LoadByPrimaryKey(template, odbProvider, ObDataCache.Current);
                // Templates that already exist by ID are skipped completely, including their
                // controls.
                if (existTemplate == null)
                {
                    template.Name = (string)dr["Name"];
                    tran.Create(template, odbProvider);

                    CmsTemplateContent langVer = new CmsTemplateContent();
                    langVer.Application = app;
                    langVer.ID = template.ID;
                    langVer.LangID = CultureInfo.InvariantCulture.LCID;
                    langVer.MasterPage = dr["MasterPage"] == DBNull.Value ? string.Empty : (string)dr["MasterPage"];
                    langVer.Theme = dr["Theme"] == DBNull.Value ? string.Empty : (string)dr["Theme"];

                    tran.Create(langVer, odbProvider);

                    ImportControls(tran, langVer, dr.GetChildRows("templateControls"));
                }
            }
        }

        /// <summary>
        /// Importing pages by given ParentID: Guid.Empty
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="rows"></param>
        protected virtual void ImportPages(Transaction tran, DataRow[] rows, CmsPage parentPage)
        {
            IPagesContainer parent = parentPage;
            if (parent == null)
            {
                parent = GetRootPage();
            }
            // Imported pages are appended after the existing children, continuing from the current
            // count.
            int ordinal = parent.Pages.Count;

            foreach (DataRow dr in rows)
            {
                CmsPage page = new CmsPage(app);
                page.Application = app;
                page.ID = (Guid)dr["ID"];

                CmsPage existPage = (CmsPage)OdbClass.LoadByPrimaryKey(page, odbProvider, ObDataCache.Current);
                // A page whose ID already exists is skipped together with its whole imported
                // subtree.
                if (existPage == null)
                {
                    page.Name = (string)dr["Name"];
                    // The imported page hangs under the target parent, not under the ParentID
                    // stored in the row.
                    page.ParentID = parentPage != null ? parentPage.ID : Guid.Empty;

                    page.Navigable = (bool)dr["Navigable"];
                    page.RequireCaching = (bool)dr["RequireCaching"];
                    page.RequireSSL = (bool)dr["RequireSSL"];
                    page.DenyAnonymous = (bool)dr["DenyAnonymous"];
                    page.PageType = (CmsPageType)(int)dr["PageType"];
                    page.ExternalUrl = dr["ExternalUrl"] == DBNull.Value ? string.Empty : (string)dr["ExternalUrl"];
                    page.Ordinal = ordinal++;

                    tran.Create(page, odbProvider);

                    DataRow[] pageContentsRows = dr.GetChildRows("pageContent");
                    if (pageContentsRows.Length > 0)
                    {
                        ImportPageContents(tran, pageContentsRows, page);
                    }

                    ImportPages(tran, dr.GetChildRows("parentPage"), page);
                }
            }
        }

        protected virtual void ImportPageContents(Transaction tran, DataRow[] rows, CmsPage page)
        {   
            foreach (DataRow dr in rows)
            {
                CmsPageContent pageContent = new CmsPageContent();
                pageContent.Application = app;
                pageContent.ID = page.ID;
                pageContent.DateModified = System.DateTime.Now;

                pageContent.LangID = (int)dr["LangID"];
                pageContent.TemplateID = (Guid)dr["TemplateID"];

                pageContent.MasterPage = dr["MasterPage"] == DBNull.Value ? string.Empty : (string)dr["MasterPage"];
                pageContent.MenuName = dr["MenuName"] == DBNull.Value ? string.Empty : (string)dr["MenuName"];
                pageContent.Theme = dr["Theme"] == DBNull.Value ? string.Empty : (string)dr["Theme"];
                pageContent.Title = dr["Title"] == DBNull.Value ? string.Empty : (string)dr["Title"];
                pageContent.Description = dr["Description"] == DBNull.Value ? string.Empty : (string)dr["Description"];
                pageContent.Keywords = dr["Keywords"] == DBNull.Value ? string.Empty : (string)dr["Keywords"];

                tran.Create(pageContent, odbProvider);
                // Status is set after the create call, while the object is part of the
                // transaction, and marks the content as staged.
                pageContent.Status = PageStatus.Staged;

                ImportControls(tran, pageContent, dr.GetChildRows("pageControls"));
            }
        }

        protected virtual void ImportControls(Transaction tran, PageContentBase target, DataRow[] rows)
        {
            bool containsUrlSrvc = false;
            foreach (DataRow drControl in rows)
            {
                CmsWebControlLink link = new CmsWebControlLink();
                link.Page = target;
                link.ContainerID = (string)drControl["ContainerID"];
                link.Ordinal = (int)drControl["Ordinal"];

                CmsWebControl control = new CmsWebControl();
                control.ID = (Guid)drControl["ID"];
                control.TypeName = (string)drControl["TypeName"];
                control.Name = drControl["Name"] == DBNull.Value ? string.Empty : (string)drControl["Name"];
                control.IsAscx = (bool)drControl["IsAscx"];

                link.Control = control;

                // Every imported control row is created as a new control. A shared widget that
                // appears twice creates the same control ID twice.
                tran.Create(link, odbProvider);
                tran.Create(control, odbProvider);

                ImportControlProperties(tran, control, drControl.GetChildRows("controlProperties"));

                // Once one rewriter widget is found, the remaining controls are not checked.
                // Controls whose type cannot be resolved are treated as not being rewriters.
                if (!containsUrlSrvc)
                {
                    // ако постои UrlSrv widget, тогаш направи го рефлектирањето за да се провери за UrlPattern
                    try
                    {
                        containsUrlSrvc = StagedPage.HasRewriterService(control);
                    }
                    catch (FileNotFoundException)
                    {
                        // ignore this
                    }
                    catch (ControlNotResolvedException)
                    {
                        // ignore this until tpe is not resolvable
                    }
                }
            }

            // mark page as "contaisRewriter" if needed
            target.ContainsUrlSrvc = containsUrlSrvc;
        }

        protected virtual void ImportControlProperties(Transaction tran, IPropertiesContainer parent, DataRow[] rows)
        {
            foreach (DataRow drProperty in rows)
            {
                CmsControlProperty cp = new CmsControlProperty();
                cp.ControlID = (Guid)drProperty["ControlID"];
                cp.Name = (string)drProperty["Name"];
                cp.Value = drProperty["Value"] == DBNull.Value ? string.Empty : (string)drProperty["Value"];
                
                CmsControlProperty parentCP = parent as CmsControlProperty;
                if (parentCP != null)
                {
                    cp.ParentID = parentCP.ControlID;
                    cp.ParentName = parentCP.Name;
                }

                tran.Create(cp, odbProvider);

                ImportControlProperties(tran, cp, drProperty.GetChildRows("subProperties"));
            }
        }
        #endregion

		#region Helper Methods

		private CmsPage CreatePage(Transaction tran, string name, Guid parentId)
		{
			CmsPage page = new CmsPage(app);
			page.Application = app;
			page.Name = name;
			page.ParentID = parentId;

			tran.Create(page, odbProvider);

			page.CreateLanguageVersion();

			return page;
		}

		private void SaveObject(IOdbClass odb)
		{
            lock (this)
            {
                if (odb.Provider != odbProvider)
                {
                    throw new InvalidOperationException(Messages.LoadedFromDifferentProvider);
                }

                Transaction tran = odb.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();

                    if (odb.CurrentState == OdbObjectStates.New)
                    {
                        tran.Create(odb, odbProvider);
                    }
                    else
                    {
                        tran.Join(odb);
                    }
                }

                tran.Commit();
            }
		}

		protected int GetCurrentLangID()
		{
            // The current UI culture is used only in Database mode and when it is not the default
            // culture. Every other case uses the invariant LCID.
            return LocalizationManager.PersistenceMode != PersistenceMode.Headers &&
                    CultureInfo.CurrentUICulture.LCID != LocalizationManager.DefaultCulture.LCID
                        ? CultureInfo.CurrentUICulture.LCID : CultureInfo.InvariantCulture.LCID;
		}

		#endregion

        /// <summary>
        /// Renumerates all child pages of a specified parent. Only if it is necesarry it will generate queries
        /// for save, if all pages have correct ordinals, no updates are generated
        /// </summary>
        /// <param name="tran"></param>
		private void ArrangeChildPages(Guid id, Transaction tran)
		{
			ArrangePages((QueryProcedure<CmsPage>)GetPages(id), tran);
		}

		/// <summary>
		/// Rearanges the <see cref="ICmsPage"/> instances in a query
		/// </summary>
		/// <param name="query"></param>
		/// <param name="tran"></param>
		private bool ArrangePages(QueryProcedure<CmsPage> query, Transaction tran)
		{
			bool result = false;

			// Only pages whose ordinal differs from their index are joined. A list with correct
			// ordinals produces no updates, and the return value says whether anything changed.
			for (int i = 0; i < query.Count; i++)
			{
				if (query[i].Ordinal != i)
				{
					CmsPage temp = query[i];
					tran.Join(temp);
					temp.Ordinal = i;
					result = true;
				}
			}

			return result;
		}

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            lock (this)
            {
                if (string.IsNullOrEmpty(name))
                {
                    name = "DefaultSitefinityProvider";
                }

                // The provider base class expects a description entry, so an empty value is
                // replaced with the default message.
                if (string.IsNullOrEmpty(config["description"]))
                {
                    config.Remove("description");
                    config.Add("description", Messages.M0000);
                }

                base.Initialize(name, config);

                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                DataConnection.Initialize(false, assembly);

                odbProvider = NolicsHelper.SetConnection(config["connectionStringName"], name);
                // The static Current is set before the upgrade runs, so code reached during the
                // upgrade can already find this instance.
                Current = this;

                #region Upgrade
                int prevVersion = -1;
                bool upgrade = false;
                int currVersion = assembly.GetName().Version.Build;

                try
                {
                    // The stored schema version is the build number of the assembly that last
                    // upgraded this database. If the variable is missing or empty, int.Parse
                    // throws, and the database is treated as needing an upgrade with prevVersion
                    // still -1, which is a fresh install.
                    prevVersion = int.Parse(GetVariable("SchemaVersion", true));
                    if (prevVersion != currVersion)
                    {
                        upgrade = true;
                    }
                }
                catch
                {
                    upgrade = true;
                }

                // Any difference, including a downgrade, starts the upgrade path. The ORM schema
                // is upgraded first so that the tables exist before ManualUpgrade moves data into
                // them.
                if (upgrade)
                {
                    // First check security permissions
                    SecurityPermission permission = new SecurityPermission(PermissionState.Unrestricted);
                    if (!System.Security.SecurityManager.IsGranted(permission))
                    {
                        throw new ProviderDatabaseUpgradeException(this);
                    }

                    // First, upgrade ORM
                    odbProvider.Upgrade();

                    // Manual data migration is skipped on a fresh install, because there is no
                    // older data to convert.
                    if (prevVersion != -1)
                    {
                        // Continue with manual upgrade
                        ManualUpgrade(prevVersion, currVersion, assembly.GetName().Version.Revision);
                    }

                    // Update to current versions
                    SetVariable("SchemaVersion", currVersion.ToString(), true);
                }
                #endregion



                // The application name is set only after the upgrade. GetVariable and SetVariable
                // with global true do not depend on it, but every page call after this point does.
                app = ApplicationHelper.GetApplication(config);
                if (hasToFixDynamicLinks)
                {
                    hasToFixDynamicLinks = false;
                    FixDynamicLinks();
                }


                allowPageHistory = GetBooleanValue(config, "allowPageHistory", false);
                allowPageWorkflow = GetBooleanValue(config, "allowPageWorkflow", false);
                if (allowPageWorkflow)
                {
                    string pageWorkflowType = config["pageWorkflowType"];
                    if (!string.IsNullOrEmpty(pageWorkflowType))
                    {
                        this.pageWorkflowType = Telerik.Utilities.TypeResolutionService.ResolveType(pageWorkflowType, true);
                    }
                }

                // security configuration
                string securityProviderName = config["securityProviderName"];
                if (string.IsNullOrEmpty(securityProviderName))
                {
                    securityManager = new SecurityManager();
                }
                else
                {
                    securityManager = new SecurityManager(securityProviderName);
                }

                cachingProviderName = config["cachingProviderName"];
                if (cachingProviderName == null)
                {
                    cachingProviderName = string.Empty;
                }

                defaultLangID = GetIntValue(config, "defaultLanguageID", CultureInfo.InvariantCulture.LCID);

                // The physical master pages are reconciled with the template rows only when no
                // site template is configured.
                if (string.IsNullOrEmpty(ConfigHelper.Handler.SiteTemplate))
                {
                    // breakni site templates za koi ne postojat fizichki template files
                    // procitaj moguci master pages
                    IList<string> masterPages = UrlHelper.GetMasterPages();
                    IList templates = GetTemplates();

                    Transaction tran = new Transaction();

                    // prvin, site templates za koi ne postojat fizicki templates se brishat
                    foreach (CmsTemplateContent template in templates)
                    {
                        bool templateFound = false;
                        foreach (string master in masterPages)
                        {
                            if (master.Equals(template.MasterPage, StringComparison.OrdinalIgnoreCase))
                            {
                                templateFound = true;
                                break;
                            }
                        }

                        if (!templateFound)
                        {
                            // A template whose master page file is gone is deleted only if nothing
                            // uses it. Otherwise it is kept and marked Broken so the pages that
                            // use it survive.
                            if (template.Pages.Count == 0 && template.HeaderControls.Count == 0 && template.Controls.Count == 0)
                            {
                                // page is not needed, delete it
                                tran.Join(template.Page);
                                template.Page.Delete();
                            }
                            else
                            {
                                // break the current master page
                                tran.Join(template);
                                template.Broken = true;
                            }
                        }
                        else
                        {
                            // the master page exists again, so the template is no longer broken
                            if (template.Broken)
                            {
                                tran.Join(template);
                                template.Broken = false;
                            }
                        }
                    }

                    // сега proveri ja obratnata postapka: за секој pronajden master, креирај site template ако не постои веќе
                    foreach (string masterWithUrl in masterPages)
                    {
                        // The template is named after the master file name without its extension.
                        // Matching on MasterPage uses the full path, while matching on Name uses
                        // that short name.
                        string master = Path.GetFileNameWithoutExtension(masterWithUrl);
                        bool masterExists = false;
                        bool nameExists = false;
                        foreach (CmsTemplateContent template in templates)
                        {
                            if (masterWithUrl.Equals(template.MasterPage, StringComparison.OrdinalIgnoreCase))
                            {
                                masterExists = true;
                            }

                            if (master.Equals(template.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                nameExists = true;
                            }
                        }

                        // the master has no template yet
                        if (!masterExists)
                        {
                            // ako name veќе postoi, dodavame cifri za da go napravime unikatno
                            if (nameExists)
                            {
                                int i = 1;
                                while (true)
                                {
                                    bool existing = false;
                                    string next = master + i.ToString();
                                    foreach (CmsTemplateContent template in templates)
                                    {
                                        if (next.Equals(template.Name, StringComparison.OrdinalIgnoreCase))
                                        {
                                            existing = true;
                                            break;
                                        }
                                    }

                                    if (!existing)
                                    {
                                        master = next;
                                        break;
                                    }
                                    i++;
                                }
                            }

                            PageTemplate newTemplate = new PageTemplate();
                            newTemplate.Application = Application;
                            newTemplate.Name = master;

                            tran.Create(newTemplate, odbProvider);

                            newTemplate.CreateLanguageVersion();
                            newTemplate.MasterPage = masterWithUrl;
                            // on a fresh install the default template gets the first available theme
                            if (prevVersion == -1 && newTemplate.Name.Equals("default", StringComparison.OrdinalIgnoreCase))
                            {
                                IList<string> themedPages = UrlHelper.GetThemes();
                                if (themedPages.Count > 0)
                                {
                                    newTemplate.Theme = themedPages[0];
                                }
                            }
                            newTemplate.Staged.CheckIn();
                        }
                    }

                    // Commit only when something was joined or created, so a start-up with no
                    // changes makes no database round trip.
                    if (tran.Count > 0)
                    {
                        tran.Commit();
                    }
                }
            }
        }

        private void ManualUpgrade(int prevVersion, int newVersion, int editionNumber)
        {
            // Some upgrade statements need to be run once for each application.
            // However, they are only run once due to upgrade order and build version checks.
            SQLDataProvider provider = odbProvider as SQLDataProvider;
            // Every step below is SQL, so there is nothing to migrate on any other provider.
            if (provider == null)
            {
                return;
            }
            Connection connection = provider.GetConnection();
            try
            {
                // All manual upgrade steps share one connection transaction. It is committed once
                // at the end, and the connection is always released in finally.
                connection.BeginTransaction();

                IDbCommand cmd = connection.CreateCommand();

                // Table moves and control type renames run only on SQL Server providers. The later
                // steps run on any SQL provider.
                if (odbProvider is SqlServer2000Provider || odbProvider is SqlServer2005Provider)
                {
                    if (prevVersion <= 1323)
                    {
                        // Moving pages to new tables
                        // First check presence of sf_CmsPage
                        cmd.CommandText = "select count(*) from INFORMATION_SCHEMA.TABLES where ((TABLE_SCHEMA = 'dbo') and (TABLE_NAME = 'sf_CmsPage'))";
                        object o = cmd.ExecuteScalar();
                        // If the old sf_CmsPage table exists, the pre-localization schema is still
                        // in place. Its rows are copied into the split tables and the old tables
                        // are dropped.
                        if (o != null && Convert.ToInt32(o) > 0)
                        {
                            // copy sf_CmsPageBase & sf_CmsPage --> sf_PageBase(widget pages)
                            cmd.CommandText = "insert into sf_PageBase(ID, Application,	Name, Ordinal, ItemType, ParentID) select t1.ID, t1.Application, t1.Name, t1.Ordinal, t1.ItemType, t2.ParentID from sf_CmsPageBase t1 inner join sf_CmsPage t2 on t1.ID = t2.ID and t1.Application = t2.Application";
                            cmd.ExecuteNonQuery();

                            // copy sf_CmsPageBase & sf_CmsPageTemplate --> sf_PageBase(Template pages)
                            cmd.CommandText = "insert into sf_PageBase(ID, Application,	Name, Ordinal, ItemType) select t1.ID, t1.Application, t1.Name, t1.Ordinal, t1.ItemType from sf_CmsPageBase t1 inner join sf_CmsPageTemplate t2 on t1.ID = t2.ID and t1.Application = t2.Application";
                            cmd.ExecuteNonQuery();

                            // copy sf_CmsPageBase & sf_CmsPage --> sf_CmsPageProps (default language version)
                            cmd.CommandText = "insert into sf_CmsPageProps(ID, Application, MenuName, Title, Description, Keywords, Navigable, DenyAnonymous, RequireSSL, RequireCaching, PageType, DefaultUrlIndex, ExternalUrl, InheritPermissions, Owner) select t1.ID,t1.Application,t1.MenuName,t1.Title,t1.Description,t1.Keywords,t1.Navigable,t2.DenyAnonymous,t2.RequireSSL,t2.RequireCaching,t2.PageType,t2.DefaultUrlIndex,t2.ExternalUrl,t2.InheritPermissions,t2.Owner from sf_CmsPageBase t1 inner join sf_CmsPage t2 on t1.ID = t2.ID and t1.Application = t2.Application";
                            cmd.ExecuteNonQuery();

                            // move sf_CmsPageBase & sf_CmsPage --> sf_PageContentBase (widget pages)
                            cmd.CommandText = "insert into sf_PageContentBase(ID,Application,LangID,Version,MasterPage,Theme,ContainsUrlSrvc,DateCreated,DateModified,Stamp,Status,TemplateID,ItemType) select t1.ID, t1.Application, 127, t1.Version, t1.MasterPage, t1.Theme, t1.ContainesUrlSrvc, t1.DateCreated, t1.DateModified, t1.Stamp, t1.Status, t2.TemplateID, 'CmsPageContent' from sf_CmsPageBase t1 inner join sf_CmsPage t2 on t1.ID = t2.ID and t1.Application = t2.Application";
                            cmd.ExecuteNonQuery();

                            // move sf_CmsPageBase & sf_CmsPageTemplate --> sf_PageContentBase (template pages)
                            cmd.CommandText = "insert into sf_PageContentBase(ID,Application,LangID,Version,MasterPage,Theme,ContainsUrlSrvc,DateCreated,DateModified,Stamp,Status,TemplateID,ItemType) select t1.ID, t1.Application, 127, t1.Version, t1.MasterPage, t1.Theme, t1.ContainesUrlSrvc, t1.DateCreated, t1.DateModified, t1.Stamp, t1.Status, NULL, 'CmsTemplateContent' from sf_CmsPageBase t1 inner join sf_CmsPageTemplate t2 on t1.ID = t2.ID and t1.Application = t2.Application";
                            cmd.ExecuteNonQuery();

                            // move sf_CmsPageBase & sf_CmsPageTemplate --> sf_CmsTemplContent
                            cmd.CommandText = "insert into sf_CmsTemplContent(ID,Application,LangID,Broken) select t1.ID, t1.Application, 127, t2.Broken from sf_CmsPageBase t1 inner join sf_CmsPageTemplate t2 on t1.ID = t2.ID and t1.Application = t2.Application";
                            cmd.ExecuteNonQuery();

                            // move sf_StagedPage --> sf_StagedPageContent
                            cmd.CommandText = "insert into sf_StagedPageContent(ID,LangID,Version,MasterPage,Theme,Modifier,Stamp,Locked,Application,TemplateID) select ID,127,Version,MasterPage,Theme,Modifier,Stamp,Locked,ParentApp,TemplateID from sf_StagedPage";
                            cmd.ExecuteNonQuery();

                            // move sf_CmsWebControlLink --> sf_CmsCtrlLinks
                            cmd.CommandText = "insert into sf_CmsCtrlLinks(LangID,PageID,ControlID,ContainerID,Ordinal,PageApp) select 127,PageID,ControlID,ContainerID,Ordinal, '/' from sf_CmsWebControlLink";
                            cmd.ExecuteNonQuery();

                            // move sf_StagedControlLink --> sf_StagedCtrlLinks
                            cmd.CommandText = "insert into sf_StagedCtrlLinks(LangID,PageID,ControlID,Version,ContainerID,Ordinal) select 127,PageID,ControlID,Version,ContainerID,Ordinal from sf_StagedControlLink";
                            cmd.ExecuteNonQuery();

                            // fill in localization data sf_CmsPageBase --> sf_CmsPageContent
                            List<PageCultureInfo> pages = new List<PageCultureInfo>();
                            cmd.CommandText = "select ID,Application,MenuName,Title,Description,Keywords from sf_CmsPageBase where ItemType='CmsPage'";
                            using (IDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // The text is parsed as a multi-language string, and the
                                    // default culture's value is kept. The assignment from
                                    // CurrentUICulture is overwritten by the very next line.
                                    CultureInfo ci = CultureInfo.CurrentUICulture;
                                    ci = LocalizationManager.DefaultCulture;

                                    string mn = GetDefaultLocText(reader.GetString(2), ci.TwoLetterISOLanguageName);
                                    string ti = GetDefaultLocText(reader.GetString(3), ci.TwoLetterISOLanguageName);
                                    string d = GetDefaultLocText(reader.GetString(4), ci.TwoLetterISOLanguageName);
                                    string kw = GetDefaultLocText(reader.GetString(5), ci.TwoLetterISOLanguageName);

                                    pages.Add(new PageCultureInfo(reader.GetGuid(0), reader.GetString(1), mn, ti, d, kw));
                                }
                                reader.Close();
                            }

                            // One parameterized insert is reused for every page, changing only the
                            // parameter values. Every row is written with the invariant LCID.
                            if (pages.Count > 0)
                            {
                                cmd.CommandText = "insert into sf_CmsPageContent (Application, LangID, ID, MenuName, Title, Description, Keywords) values (@Application, @LangID, @ID, @MenuName, @Title, @Description, @Keywords)";
                                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Application", System.Data.SqlDbType.NVarChar));
                                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LangID", System.Data.SqlDbType.Int));
                                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.UniqueIdentifier));
                                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@MenuName", System.Data.SqlDbType.NVarChar));
                                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Title", System.Data.SqlDbType.NVarChar));
                                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.NVarChar));
                                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Keywords", System.Data.SqlDbType.NVarChar));

                                foreach (PageCultureInfo pi in pages)
                                {
                                    ((System.Data.SqlClient.SqlParameter)cmd.Parameters["@Application"]).Value = pi.Application;
                                    ((System.Data.SqlClient.SqlParameter)cmd.Parameters["@LangID"]).Value = CultureInfo.InvariantCulture.LCID;
                                    ((System.Data.SqlClient.SqlParameter)cmd.Parameters["@ID"]).Value = pi.ID;
                                    ((System.Data.SqlClient.SqlParameter)cmd.Parameters["@MenuName"]).Value = pi.MenuName;
                                    ((System.Data.SqlClient.SqlParameter)cmd.Parameters["@Title"]).Value = pi.Title;
                                    ((System.Data.SqlClient.SqlParameter)cmd.Parameters["@Description"]).Value = pi.Description;
                                    ((System.Data.SqlClient.SqlParameter)cmd.Parameters["@Keywords"]).Value = pi.Keywords;

                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // drop old tables
                            cmd.CommandText = "drop table sf_CmsPage";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "drop table sf_CmsPageBase";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "drop table sf_StagedControlLink";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "drop table sf_CmsWebControlLink";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "drop table sf_StagedPage";
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // the old tables are already gone; populate the template contents via the sf_CmsPageTemplate table
                            try
                            {
                                cmd.CommandText = "insert into sf_CmsTemplContent(ID,Application,LangID,Broken) select t1.ID, t1.Application, t1.LangID, t2.Broken from sf_PageContentBase t1 inner join sf_CmsPageTemplate t2 on t1.ID = t2.ID and t1.Application = t2.Application and t1.LangID = 127";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "update sf_PageContentBase set ItemType = 'CmsTemplateContent' where ItemType = 'PageContentBase'";
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                // most probbably template controls have already been moved, ignore this section
                            }
                        }
                    }

                    // Fix type names of widgets moved to a different folder
                    if (prevVersion <= 1412)
                    {
                        cmd.CommandText = "UPDATE sf_WebControlBase SET Type = '~/Sitefinity/UserControls/Navigation/SitePanelbar.ascx' WHERE Type = '~/Sitefinity/UserControls/SitePanelbar.ascx'";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "UPDATE sf_WebControlBase SET Type = '~/Sitefinity/UserControls/Navigation/SiteMenu.ascx' WHERE Type = '~/Sitefinity/UserControls/SiteMenu.ascx'";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "UPDATE sf_WebControlBase SET Type = '~/Sitefinity/UserControls/Navigation/SiteTabstrip.ascx' WHERE Type = '~/Sitefinity/UserControls/SiteTabstrip.ascx'";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "UPDATE sf_WebControlBase SET Type = '~/Sitefinity/UserControls/Navigation/SiteTreeview.ascx' WHERE Type = '~/Sitefinity/UserControls/SiteTreeview.ascx'";
                        cmd.ExecuteNonQuery();
                    }

                }

                // Roles are lower-cased so later role comparisons can match them exactly. Errors
                // are ignored so that a missing table does not stop the upgrade.
                if (prevVersion < 1467)
                {
                    // Run lower case transform on permission roles
                    try
                    {
                        cmd = connection.CreateCommand();
                        cmd.CommandText = "update sf_PagePermissions set Role = Lower(Role)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "update sf_GlobalPermissions set Role = Lower(Role)";
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        // Ignore exceptions here
                    }
                }

                if (prevVersion <= 1598)
                {
                    // Modifiy type names of web controls depending on version
                    try
                    {
                        // The build number inside assembly-qualified type names is rewritten from
                        // the previous build to the current one. The edition number, taken from
                        // the revision, stays the same.
                        cmd.CommandText = string.Format("UPDATE sf_WebControlBase SET Type = Replace(type, '.{0}.{1}, Culture=neutral, PublicKeyToken=dfeaee0e3978ac79', '.{2}.{1}, Culture=neutral, PublicKeyToken=dfeaee0e3978ac79')", 
                                prevVersion, editionNumber, newVersion);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "UPDATE sf_WebControlBase SET Type = Replace(type, 'Telerik.Blogs.WebControls.Archive, Telerik.Blogs', 'Telerik.Blogs.WebControls.BlogArchive')";
                        cmd.ExecuteNonQuery();

						// LoweredName is filled in because page lookups by name query that column.
						cmd.CommandText = "UPDATE sf_PageBase SET LoweredName = LOWER(Name)";
						cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        // Ignore exceptions here
                    }
                }

                #region Fix Limbo Templates
                if (prevVersion < 1850)
                {
                    // The file lists control template paths. Every property whose value matches
                    // one of them is deleted, and then the file is removed so the step runs only
                    // once.
                    string fullPath = Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, "App_Data\\upgrade_3_6_templates.txt");
                    if (File.Exists(fullPath))
                    {
                        IDbCommand deleteCmd = connection.CreateCommand();
                        deleteCmd.CommandText = "delete from sf_CmsControlProperty where [Value] like @Value";
                        IDbDataParameter valueParam = deleteCmd.CreateParameter();
                        valueParam.ParameterName = "@Value";
                        valueParam.DbType = DbType.String;
                        deleteCmd.Parameters.Add(valueParam);

                        using (StreamReader templateListReader = new StreamReader(fullPath))
                        {
                            string templatePath;
                            while ((templatePath = templateListReader.ReadLine()) != null)
                            {
                                // Only lines under the control templates folder are used. Because
                                // the parameter feeds a LIKE, each line acts as a pattern.
                                if (templatePath.StartsWith("~/Sitefinity/ControlTemplates/"))
                                {
                                    try
                                    {
                                        valueParam.Value = templatePath;
                                        deleteCmd.ExecuteNonQuery();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        // remove file if it exists
                        try
                        {
                            File.Delete(fullPath);
                        }
                        catch
                        {
                        }
                    }
                }
                #endregion

                #region Fix Dynamic Links
                // The link fix runs only for databases whose previous build was exactly this one,
                // after the upgrade, once the application name is set.
                if (prevVersion == 1920)
                {
                    hasToFixDynamicLinks = true;
                }
                #endregion
                
                #region WorkflowStatus
                if (prevVersion <= 2077)
                {
                	//update WorkflowStatus
                    try
                    {
                        // Every page content row first gets workflow status 5 and a last modifier
                        // taken from its matching staged version. Rows with Status 0 are then
                        // reset to workflow status 0, so the order of these two statements
                        // matters.
                        cmd.CommandText = @"
UPDATE 
	sf_PageContentBase 
SET 
    WorkflowStatus = 5,
	LastModifier = (select Modifier from sf_StagedPageContent 
		where ID = sf_PageContentBase.ID and LangID = sf_PageContentBase.LangID and Version = sf_PageContentBase.Version)
";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"
UPDATE 
	sf_PageContentBase 
SET 
	WorkflowStatus = 0 
WHERE
    Status = 0
";
						cmd.ExecuteNonQuery();
                    }
                    catch { }
                }
                #endregion
                connection.Commit();
            }
            finally
            {
                provider.ReleaseConnection(connection);
            }
        }
        private bool FixItemDynamicLinks(PageItemContainer pageItem, GenericContentProperty item, out string newValue)
        {
            // The pattern matches a quoted relative link to the page's URL. The whole quoted link
            // is replaced by "[provider name]" followed by the page ID, in quotes. This method
            // always returns true.
            Regex xpattern = new Regex(pageItem.Pattern, RegexOptions.IgnoreCase);
            newValue = xpattern.Replace(item.Value, string.Format("\"[{0}]{1}\"", Name, pageItem.ID.ToString()));
            return true;
        }

        private void FixDynamicLinks()
        {
            if (odbProvider is SQLDataProvider)
            {
                SQLDataProvider provider = odbProvider as SQLDataProvider;
                Connection connection = provider.GetConnection();

                try
                {
                    try
                    {
                        // get pages and replace
                        List<PageItemContainer> pageItems = new List<PageItemContainer>();
                        
                        foreach (ICmsPage cmsPage in GetPages())
                        {
                            pageItems.Add(new PageItemContainer(cmsPage.ID, cmsPage.DefaultUrl.Url));
                        }

                        if (pageItems.Count == 0)
                        {
                            return;
                        }
                        
                        IDbCommand selectCmd = connection.CreateCommand();
                        IDbCommand update = connection.CreateCommand();

                        // The parameter prefix depends on the database client: ":" for Oracle, "?"
                        // for MySql, and "@" otherwise.
                        string parameter;
                        if (provider is OracleProvider)
                        {
                            parameter = ":";
                        }
                        else if (update.GetType().ToString().Equals("MySql.Data.MySqlClient.MySqlCommand"))
                        {
                            parameter = "?";
                        }
                        else
                        {
                            parameter = "@";
                        }

                        update.CommandText = string.Format("update sf_CmsControlProperty set Value={0}Value where Name={0}Name and ControlID={0}ControlID", parameter);
                        IDbDataParameter p = update.CreateParameter();

                        p.ParameterName = "Value";
                        p.DbType = DbType.String;
                        update.Parameters.Add(p);

                        p = update.CreateParameter();
                        p.ParameterName = "Name";
                        p.DbType = DbType.String;
                        update.Parameters.Add(p);

                        p = update.CreateParameter();
                        p.ParameterName = "ControlID";
                        p.DbType = DbType.Guid;
                        update.Parameters.Add(p);

                        // for each page find containers
                        selectCmd.CommandText = string.Format("select ControlID, Name, Value FROM sf_CmsControlProperty where Name='Content' and Value LIKE {0}Pattern", parameter);
                        IDbDataParameter patternParam = selectCmd.CreateParameter();
                        patternParam.ParameterName = "Pattern";
                        patternParam.DbType = DbType.String;
                        selectCmd.Parameters.Add(patternParam);

                        string newValue;
                        foreach (PageItemContainer pageItem in pageItems)
                        {
                            try
                            {
                                List<GenericContentProperty> items = new List<GenericContentProperty>();
                                
                                // load with the select command
                                patternParam.Value = "%" + pageItem.Url.Substring(2) + "%";
                                IDataReader reader = selectCmd.ExecuteReader();
                                while (reader.Read())
                                {
                                    items.Add(new GenericContentProperty(reader.GetGuid(0), reader.GetString(1), reader.GetString(2)));
                                }

                                reader.Close();

                                foreach (GenericContentProperty item in items)
                                {
                                    try
                                    {
                                        if (FixItemDynamicLinks(pageItem, item, out newValue))
                                        {
                                            ((IDataParameter)update.Parameters["Value"]).Value = newValue;
                                            ((IDataParameter)update.Parameters["Name"]).Value = item.Name;
                                            ((IDataParameter)update.Parameters["ControlID"]).Value = item.ControlID;

                                            update.ExecuteNonQuery();
                                        }
                                    }
                                    catch
                                    {
                                        // a failed update of a single property is ignored
                                    }
                                }
                            }
                            catch
                            {
                                // a failure for a single page is ignored
                            }
                        }
                    }
                    catch
                    {
                        // failing to fix the links is not fatal for the load of the provider
                    }
                }
                finally
                {
                    provider.ReleaseConnection(connection);
                }
            }
        }

        #region Upgrade Helpers
        private struct PageCultureInfo
        {
            public Guid ID;
            public string Application;
            public string MenuName;
            public string Title;
            public string Description;
            public string Keywords;

            public PageCultureInfo(Guid id, string application, string menuName, string title, string
            description,
                string keywords)
            {
                ID = id;
                Application = application;
                MenuName = menuName;
                Description = description;
                Title = title;
                Keywords = keywords;
            }
        }

        private string GetDefaultLocText(string locText, string langName)
        {
            LanguageStringSet lss = LanguageStringSet.Parse(locText);
            string result = lss.GetValue(langName);
            if (string.IsNullOrEmpty(result))
            {
                result = lss.Value;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// This normalizes a URL to the "~/" form. Example: "/a" gives "~/a", and "a" gives "~/a".
        /// </summary>
        private string FixUrl(string url)
        {
            if (url.StartsWith("~/"))
            {
                return url;
            }
            if (url.StartsWith("/"))
            {
                return "~" + url;
            }
            return "~/" + url;
        }

        private string GetFullPath(ICmsPage page)
        {
            // This builds a path from the root page name down, joined with "/". Example: pages a,
            // b and c give "a/b/c".
            if (page.Parent == null)
            {
                return page.Name;
            }
            return GetFullPath(page.Parent) + "/" + page.Name;
        }

        private bool GetBooleanValue(NameValueCollection config, string valueName, bool defaultValue)
        {
            bool result;
            string value = config[valueName];
            if (value == null)
            {
                return defaultValue;
            }
            // A present but non-boolean setting is a configuration error. Only a missing setting
            // falls back to the default.
            if (!bool.TryParse(value, out result))
            {
                throw new ProviderException(string.Format("Value must be boolean: {0}", valueName));
            }
            return result;
        }

        private int GetIntValue(NameValueCollection config, string valueName, int defaultValue)
        {
            int result;
            string value = config[valueName];
            if (value == null)
            {
                return defaultValue;
            }
            if (!int.TryParse(value, out result))
            {
                throw new ProviderException(string.Format("Value must be an integer: {0}", valueName));
            }
            return result;
        }

        #region PageItemContainer helper class
        private class PageItemContainer
        {
            public Guid ID;
            public string Url;

            public PageItemContainer(Guid id, string url)
            {
                this.ID = id;
                this.Url = url;
            }

            public string Pattern
            {
                get
                {
                    // This matches a quote, one or more dots or slashes, the URL without "~/", any
                    // characters other than a quote, and a closing quote. Example:
                    // "../about.aspx?x=1" matches for "~/about.aspx".
                    return @"""[\./]+" + Regex.Escape(this.Url.Substring(2)) + @"[^""]*""";
                }
            }
        }
        #endregion

        #region GenericContentProperty helper class
        private class GenericContentProperty
        {
            public Guid ControlID;
            public string Value;
            public string Name;

            public GenericContentProperty(Guid id, string name, string value)
            {
                ControlID = id;
                Name = name;
                Value = value;
            }
        }
        #endregion

        /// <summary>
        /// Helper method to sort DataRows, accoridng to comprator and give driection
        /// </summary>
        private class DataRowComparer : IComparer
        {
            private string sortBy;
            private ListSortDirection direction;

            /// <summary>
            /// Constructor for the DataRowsComorator
            /// </summary>
            /// <param name="sortBy">DataTables coloumn name to be used for sorting</param>
            /// <param name="direction">Direction to be used for underlaing sorting</param>
            public DataRowComparer(string sortBy, ListSortDirection direction)
            {
                this.sortBy = sortBy;
                this.direction = direction;
            }

            /// <summary>
            /// Interface implementation method Compare to User undelaing IComparator for sorting
            /// </summary>
            public int Compare(Object x, Object y)
            {
                DataRow dr1 = x as DataRow;
                DataRow dr2 = y as DataRow;

                // Nulls sort first in ascending order and last in descending order. A descending
                // sort swaps the operands rather than negating the result.
                if (direction == ListSortDirection.Ascending)
                {
                    if (dr1 != null && dr2 == null) return 1;
                    if (dr1 == null && dr2 != null) return -1;
                    return ((IComparable)dr1[sortBy]).CompareTo(dr2[sortBy]);
                }
                else
                {
                    if (dr2 != null && dr1 == null) return 1;
                    if (dr2 == null && dr1 != null) return -1;
                    return ((IComparable)dr2[sortBy]).CompareTo(dr1[sortBy]);
                }
            }
        }

        #region IEventExecute Members

        private EventHandler<ExecutingEventArgs> executing;
        private EventHandler<ExecutedEventArgs> executed;

        /// <summary>
        /// Handlers run synchronously on the calling thread, inside the provider lock when they are
        /// raised from saves, deletes and reorders.
        /// </summary>
        internal void OnExecuting(ExecutingEventArgs args)
        {
            if (executing != null)
            {
                executing(this, args);
            }
        }

        internal void OnExecuted(ExecutedEventArgs args)
        {
            if (executed != null)
            {
                executed(this, args);
            }
        }

        public event EventHandler<ExecutingEventArgs> Executing
        {
            add
            {
                executing += value;
            }
            remove
            {
                executing -= value;
            }
        }

        public event EventHandler<ExecutedEventArgs> Executed
        {
            add
            {
                executed += value;
            }
            remove
            {
                executed -= value;
            }
        }

        #endregion

    }
}

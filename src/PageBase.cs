/*
 * Maps one CMS page record to the sf_PageBase table, keyed by Application and ID, with its name,
 * lowered name, ordinal, parent link and item type. Most content members (controls, theme,
 * template, history, status, dates) forward to a per-language PageContentBase that
 * CurrentLanguageVersion picks lazily, falling back through parent cultures, the invariant version
 * and then the first stored version. Each mapped column keeps a current _fld__ value and an _org__
 * copy: loading fills both, nn_committed copies current to original, nn_undo copies back, and
 * saving writes both. Header controls, child pages and language versions are lazy Relation
 * objects, where the plain getter refreshes against the primary key and the _static getter returns
 * the held collection unchanged. The delete and edit hooks pull header controls, language versions
 * and the current version into the page's transaction.
 */
namespace Telerik.Cms.Data
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Collections.Generic;
	using Nolics.ORMapper.Base;
	using Telerik.Cms.Data;
	using System.Web.UI;
	using System.Globalization;
	using Telerik.Localization;
	using Telerik.Cms.Web;
	using Telerik.Cms.Data.Resources;

	/// <summary>
	/// Each property with a value attribute below becomes a column of sf_PageBase; the Length and
	/// Mandatory settings in those attributes are enforced again by nn_verifyData at commit.
	/// </summary>
	[NObject(TableName="sf_PageBase"), DataSource()]
	public class PageBase : IPage, IPageContent, IPageBase, IOdbEventDelete, IOdbEventCreate, IOdbEventEdit, IOdbEventVerify, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Cached language version picked by CurrentLanguageVersion; null means none is picked yet,
		/// so the next read resolves it again. CreateLanguageVersion and the property setter
		/// replace it directly.
		/// </summary>
		private PageContentBase currentLangVersion;
		/// <summary>
		/// Map from stored LangID to content, filled once by LanguageVersions; nothing else in this
		/// class assigns or clears it.
		/// </summary>
		private IDictionary<int, IPageContent> langVersions;
		/// <summary>
		/// The four nn_ fields hold ORM state and are written through OdbClassHelper by ref in
		/// LoadDSData, Create, Attach, Join, Leave and Undelete.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		/// <summary>
		/// Pattern for every column: _fld__ is the current value, _org__ is the value as loaded or
		/// last committed, used by nn_undo and passed to SaveDSData.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		private System.Guid _fld__ID;
		private System.Guid _org__ID;
		private string _fld__Name;
		private string _org__Name;
		private string _fld__LoweredName;
		private string _org__LoweredName;
		private int _fld__Ordinal;
		private int _org__Ordinal;
		/// <summary>
		/// Relation holders are created on first access or replaced in nn_LoadDSData.
		/// </summary>
		private PageBase.Relation__HeaderControls _fld__HeaderControls;
		private PageBase.Relation__ChildPages _fld__ChildPages;
		private PageBase.Relation__languageVersions _fld__languageVersions;
		private System.Guid _fld__ParentID;
		private System.Guid _org__ParentID;
		/// <summary>
		/// Resolved parent page; the Application and ParentID setters call Unresolve so the next
		/// Parent read resolves against the new link fields.
		/// </summary>
		private LinkToValue<PageBase> _fld__Parent;
		private string _fld__ItemType;
		private string _org__ItemType;

		/// <summary>
		/// Initializes a new instance of the <see cref="PageBase"/> class.
		/// </summary>
		/// <param name="application">The application.</param>
		public PageBase(string application)
			: this()
		{
			// Runs after the parameterless constructor has prepared ORM state; going through the
			// setter fires PropertyChanged and refreshes the parent foreign key.
			this.Application = application;
		}

		/// <summary>
		/// Reading HeaderControls.Count runs DoAutoRefresh first; both branches hand back the same
		/// _fld__HeaderControls instance.
		/// </summary>
		System.Collections.IList IPage.HeaderControls
		{
			get
			{
				if (HeaderControls.Count > 0)
					return HeaderControls_static;

				return HeaderControls;
			}
		}

		/// <summary>
		/// Adds the header control.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <returns></returns>
		public IHeaderControl AddHeaderControl(Control control)
		{
			// A null control is rejected before any transaction work starts.
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			// The page must already be joined to a transaction, otherwise creating the child
			// record has nowhere to go and E0003 is thrown.
			Transaction transaction = ((IOdbClass)this).CurrentTransaction;
			if (transaction == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			HeaderControl instance = new HeaderControl(control);
			// The new control is placed after the existing ones: with three header controls
			// loaded, Count is 3 and the new control gets ordinal 3.
			instance.Ordinal = this.HeaderControls.Count;
			// Created in the page's transaction with the page's provider, then linked through its
			// Page property.
			transaction.Create(instance, ((IOdbView)this).Provider);
			instance.Page = this;

			return instance;
		}

		/// <summary>
		/// Deletes all header controls.
		/// </summary>
		public void DeleteAllHeaderControls() 
		{
			// Same transaction precondition as AddHeaderControl.
			Transaction transaction = ((IOdbClass)this).CurrentTransaction;
			if (transaction == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}
		
			if (this.HeaderControls.Count > 0)
			{
				// The loop runs over a snapshot list, so controls can be deleted without the loop
				// enumerating the relation itself.
				List<HeaderControl> controls = new List<HeaderControl>(this.HeaderControls_static);
				foreach (HeaderControl control in controls)
				{				
					// Each control joins the page's transaction before Delete, so the deletions
					// commit or roll back with the page.
					transaction.Join(control);
					control.Delete();
				}
			}
		}

		/// <summary>
		/// list of ICmsWebControls, which constitute the page
		/// </summary>
		/// <value>The controls.</value>
		public IList<ICmsWebControl> Controls
		{
			get
			{
				// This member and the ones after it forward to CurrentLanguageVersion, so they act
				// on the version for the thread's language or whatever fallback that property
				// picked.
				return this.CurrentLanguageVersion.Controls;
			}
		}

		/// <summary>
		/// gets an instance of a staged page which reflects the changes made to the 
		/// page in this iteration
		/// </summary>
		/// <returns></returns>
		public IStagedPage Staged
		{
			get
			{
				return this.CurrentLanguageVersion.Staged;
			}
		}

		/// <summary>
		/// retrieves the specified version from the page history
		/// </summary>
		/// <param name="version">version number</param>
		/// <returns>staged page object represent the page version</returns>
		public IStagedPage GetVersion(int version)
		{
			return this.CurrentLanguageVersion.GetVersion(version);
		}

		/// <summary>
		/// retrieves all page history
		/// </summary>
		/// <returns>list of history staged page objects represent a historical version of the page</returns>
		public IList<IStagedPage> GetAllHistory()
		{
            return this.CurrentLanguageVersion.GetAllHistory();
		}

		/// <summary>
		/// retrieves all page history
		/// </summary>
		/// <returns>list of history staged page objects represent a historical version of the page</returns>
		public IList<IStagedPage> GetHistory(int from, int maxRows, out int totalRows)
		{
			return this.CurrentLanguageVersion.GetHistory(from, maxRows, out totalRows);
		}

		/// <summary>
		/// If a page contains a control which has a associated url service configuration file is expected in the
		/// config folder "PageName_rewrite.config". In other words this property will become true when the required
		/// rewrite urls config files are presented. If this flag is set to true the page itself should be re-mapped.
		/// </summary>
		public bool ContainsUrlSrvc
		{
			get
			{
				return this.CurrentLanguageVersion.ContainsUrlSrvc;
			}
		}

		bool IPage.ContainsUrlSrvc
		{
			get
			{
				// The cast routes the call to the content's explicit IPage implementation, which
				// is a separate member from its public ContainsUrlSrvc.
				return ((IPage)this.CurrentLanguageVersion).ContainsUrlSrvc;
			}
		}

		public System.Type[] GetRewriterServices() 
		{ 
			return this.CurrentLanguageVersion.GetRewriterServices();
		}

		#region IPage

		/// <summary>
		/// version property
		/// </summary>
		/// <value></value>
		public int Version
		{
			get
			{
				return this.CurrentLanguageVersion.Version;
			}
			set
			{
                // Writes go to the language version's record, not to a PageBase column, so they
                // persist only when that version is saved.
                this.CurrentLanguageVersion.Version = value;
			}
		}

		/// <summary>
		/// Theme property
		/// </summary>
		/// <value></value>
		public string Theme
		{
			get
			{
				return this.CurrentLanguageVersion.Theme;
			}
			set
			{
				this.CurrentLanguageVersion.Theme = value;
			}
		}

		/// <summary>
		/// MasterPage property
		/// </summary>
		/// <value></value>
		public string MasterPage
		{
			get
			{
				return this.CurrentLanguageVersion.MasterPage;
			}
			set
			{
				this.CurrentLanguageVersion.MasterPage = value;
			}
		}

		/// <summary>
		/// the template assigend to this page
		/// </summary>
        /// <value></value>       
		public IPageTemplate Template
		{
			get
			{
				return this.CurrentLanguageVersion.Template;
			}
			set
			{
				// The value is cast to PageTemplate; any other IPageTemplate implementation throws
				// InvalidCastException, while null passes through.
				this.CurrentLanguageVersion.Template = (PageTemplate)value;
			}
		}

		/// <summary>
		/// Gets the lang ID.
		/// </summary>
		/// <value>The lang ID.</value>
		public virtual int LangID
		{
			get
			{
				// This is the LangID of the version actually picked, which can differ from
				// GetCurrentLangID when a fallback version was chosen.
				return this.CurrentLanguageVersion.LangID;
			}
		}

		/// <summary>
		/// DateCreated property
		/// </summary>
		/// <value></value>
		public DateTime DateCreated
		{
			get
			{
                return this.CurrentLanguageVersion.DateCreated;
			}
		}

		/// <summary>
		/// DateModified property
		/// </summary>
		/// <value></value>
		public DateTime DateModified
		{
			get
			{
				return this.CurrentLanguageVersion.DateModified;
			}
		}

		/// <summary>
		/// LastModifier property
		/// </summary>
		/// <value></value>
		public string LastModifier
		{
			get
			{
				return this.CurrentLanguageVersion.LastModifier;
			}
		}
		#endregion

		#region Object events

        /// <summary>
        /// Creates the object.
        /// </summary>
		public virtual void CreateObject(OdbDataProvider provider)
		{
		}

        /// <summary>
        /// Verifies the object.
        /// </summary>
		public virtual void VerifyObject()
		{
			// Pages that are being deleted skip the refresh. ToLower uses the current thread
			// culture.
			bool isDeleted = (this as IOdbClass).CurrentState == OdbObjectStates.Deleted;
			if (!isDeleted) 
			{
				// LoweredName is mandatory and is checked in nn_verifyData, so it is refreshed
				// here for new and existing pages alike.
				this.LoweredName = this.Name.ToLower();
			}
		}

		/// <summary>
		/// Deletes the object.
		/// </summary>	
		public virtual void DeleteObject()
		{
			// Cascade order is header controls first, then language versions, each joined to the
			// page's transaction before its own Delete.
			Transaction transaction = ((IOdbClass)this).CurrentTransaction;
			//remove all header controls
			if (HeaderControls.Count > 0)
			{
				List<HeaderControl> controls = new List<HeaderControl>(HeaderControls_static);
				foreach (HeaderControl control in controls)
				{				
					transaction.Join(control);
					control.Delete();
				}
			}

			// Count goes through the refreshing getter; the snapshot is then taken from the held
			// collection so deletions do not touch the list being looped over.
			if (this.languageVersions.Count > 0)
			{
				List<PageContentBase> items = new List<PageContentBase>(this.languageVersions_static);
				foreach (PageContentBase item in items)
				{
					transaction.Join(item);
					item.Delete();
				}
			}
		}
		#endregion

		/// <summary>
		/// defines the object store provider
		/// </summary>
		/// <value></value>
		public CmsProvider CmsProvider
		{
			get
			{
				// Does not depend on this page; it returns the process-wide
				// DefaultProvider.Current.
				return DefaultProvider.Current;
			}
		}

		public PageStatus Status
		{
			get
			{
				// When no language version can be found, the page reads as Active.
				return this.CurrentLanguageVersion != null ? this.CurrentLanguageVersion.Status : PageStatus.Active;
			}
			set
			{
				CurrentLanguageVersion.Status = value;
			}
		}

		#region IOdbEventEdit Members
		/// <summary>
		/// Editeds the object.
		/// </summary>
		public void EditObject()
		{
		}

		/// <summary>
		/// Editings the object.
		/// </summary>
		/// <param name="transaction">The transaction.</param>
		public void EditingObject(Transaction transaction)
		{
			// Joining the current version lets edits made through the forwarding properties commit
			// with the page. Reading CurrentLanguageVersion here may load or pick a version first.
			if (this.CurrentLanguageVersion != null)
			{
				transaction.Join(this.CurrentLanguageVersion);
			}
		}
		#endregion

		/// <summary>
		/// Creates the page content instance.
		/// </summary>
		/// <returns></returns>
		protected virtual PageContentBase CreatePageContentInstance()
		{
			// Factory for the language version type; subclasses override it to supply their own
			// content class, and both CurrentLanguageVersion and CreateLanguageVersion go through
			// it.
			return new PageContentBase();
		}

		/// <summary>
		/// try to get the LanguageID of the current thread
		/// </summary>
		/// <returns></returns>
		protected virtual int GetCurrentLangID()
		{
			// The base version returns the invariant culture's LCID; subclasses override it to
			// pick the thread's language.
			return CultureInfo.InvariantCulture.LCID;
		}

		/// <summary>
		/// Gets a value indicating whether [has current language version].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [has current language version]; otherwise, <c>false</c>.
		/// </value>
		public bool HasCurrentLanguageVersion 
		{
			get 
			{
				// True only when the picked version is for exactly the current language and is not
				// a New object, so a fallback version or one made by CreateLanguageVersion but not
				// yet saved gives false. Reading it may trigger version resolution.
				return this.CurrentLanguageVersion != null && this.CurrentLanguageVersion.LangID == GetCurrentLangID() 
					&& (this.CurrentLanguageVersion as IOdbClass).CurrentState != OdbObjectStates.New;

			}
		}

		/// <summary>
		/// Provides all avaliable language versions 
		/// </summary>
		/// <value></value>
		public IDictionary<int, IPageContent> LanguageVersions
		{
			get
			{
				// Built only on first access.
				if (this.langVersions == null)
				{
					this.langVersions = new Dictionary<int, IPageContent>();

					if (this.languageVersions.Count > 0)
					{
						foreach (PageContentBase item in this.languageVersions_static)
						{
							// Versions stored under the invariant LCID stand for the default
							// culture, so that culture is the one checked; the dictionary key
							// stays the stored LangID. Versions whose culture TryGetCulture
							// rejects are left out, and Dictionary.Add throws if two versions
							// share a LangID.
							int langId = item.LangID == CultureInfo.InvariantCulture.LCID ? LocalizationManager.DefaultCulture.LCID : item.LangID;
							CultureInfo culture;
							if (LocalizationManager.TryGetCulture(langId, out culture))
							{
								this.langVersions.Add(item.LangID, item);
							}
						}
					}
				}

				return this.langVersions;
			}
		}

		/// <summary>
		/// Gets the current language version.
		/// </summary>
		/// <value>The current language version.</value>
		public PageContentBase CurrentLanguageVersion
		{
			get 
			{
				// Resolution order: exact match by primary key, then the parent-culture chain if
				// enabled, then the invariant version, then the first stored version. The result
				// stays cached until replaced.
				if (this.currentLangVersion == null) 
				{
					// if all language version are not loaded the related objects are loaded on dmand
					int langID = this.GetCurrentLangID();

					// A probe instance carries the key fields (Page, LangID, Application) so
					// LoadByPrimaryKey can look up the exact version in the cache or provider.
					PageContentBase instance = this.CreatePageContentInstance();
					instance.Page = this;
					instance.LangID = langID;
					instance.Application = this.Application;
					this.currentLangVersion = OdbClass.LoadByPrimaryKey(instance, ((IOdbView)this).Provider, ObDataCache.Current) as PageContentBase;

					if (this.currentLangVersion == null) 
					{
						// Fallbacks use the filtered LanguageVersions map; if it is empty, the
						// else branch takes the raw relation's first item.
						if (this.LanguageVersions.Count > 0)
						{
							// First, try to load the culture fallback chain
							if (CmsSiteMap.UseCultureFallback)
							{
								// GetCultureInfo throws for an LCID that is not a known culture.
								CultureInfo culture = CultureInfo.GetCultureInfo(langID);
								// Neutral and invariant starting cultures skip the chain. For
								// de-AT the loop body runs once and tries de; de's parent is the
								// invariant culture, which ends the loop.
								if (!culture.IsNeutralCulture && !culture.Equals(System.Globalization.CultureInfo.InvariantCulture))
								{
									culture = culture.Parent;
									do 
									{									
										// The default culture's version is stored under the
										// invariant LCID, so that culture is looked up by the
										// invariant key instead of its own LCID.
										int lcid = LocalizationManager.DefaultCulture.Equals(culture) ? System.Globalization.CultureInfo.InvariantCulture.LCID : culture.LCID;
										if (TryGetLanguageVersion(lcid, out this.currentLangVersion))
										{
											break;
										}
										culture = culture.Parent;
									}
									while (!culture.IsNeutralCulture && !culture.Equals(System.Globalization.CultureInfo.InvariantCulture));
								}
							}

							// If still no version found, try to use the invariant culture version
							if (this.currentLangVersion == null && !TryGetLanguageVersion(System.Globalization.CultureInfo.InvariantCulture.LCID, out this.currentLangVersion))
							{
								// if cannot find via culture fallback - load first available 
								this.currentLangVersion = this.languageVersions_static[0];
							}
						}
						else
						{
							// If the relation is empty too, the property returns null.
							if (this.languageVersions_static.Count > 0)
							{
								this.currentLangVersion = this.languageVersions_static[0];
							}
						}
					}
				}

				return this.currentLangVersion;
			}
			set
			{
				// Assigning null makes the next read resolve the version again.
				this.currentLangVersion = value;
			}
		}

		/// <summary>
		/// Tries the get language version.
		/// </summary>
		/// <param name="langID">The lang ID.</param>
		/// <param name="langVersion">The lang version.</param>
		/// <returns></returns>
		private bool TryGetLanguageVersion(int langID, out PageContentBase langVersion)
		{
			// Looks only in the filtered LanguageVersions map, so versions dropped there are not
			// found even if stored.
			IPageContent version = null;
			if (this.LanguageVersions.TryGetValue(langID, out version))
			{
				langVersion = (PageContentBase)version;
				return true;
			}
			else
			{
				langVersion = null;
				return false;
			}
		}

		/// <summary>
		/// Creates the language version for the current 
		/// language of current thread 
		/// and use the specified composer and page template composers. 
		/// </summary>
		public virtual void CreateLanguageVersion()
		{
			// Uses the thread's language as returned by GetCurrentLangID.
			this.CreateLanguageVersion(this.GetCurrentLangID());
		}

		/// <summary>
		/// Creates the language version for the specified
		/// language ID 
		/// and use the specified composer and page template composers. 
		/// </summary>
		public virtual void CreateLanguageVersion(int langID)
		{
			// Replaces the cached current version; the new instance is not added to the
			// LanguageVersions map.
			this.currentLangVersion = this.CreatePageContentInstance();
			this.currentLangVersion.Page = this;
			this.currentLangVersion.LangID = langID;
			this.currentLangVersion.Application = this.Application;

			Transaction t = ((IOdbClass)this).CurrentTransaction;
			// Without a transaction the new version is only cached on the page and is not handed
			// to the provider.
			if (t != null)
			{
				t.Create(this.currentLangVersion, ((IOdbView)this).Provider);
			}
		}

		/// <summary>
		/// Language version of this page 
		/// </summary>
		[RelationTo(Groups="Localization", Transient=true, ChildLinkProperty="Page")]
		protected virtual PageBase.Relation__languageVersions languageVersions 
		{ 
			get 
			{ 
				if (this._fld__languageVersions == null) 
				{ 
					this._fld__languageVersions = new PageBase.Relation__languageVersions(this, "Page", false);
				}
				// Each read refreshes the relation against this page's primary key;
				// languageVersions_static returns the same object without that refresh.
				this._fld__languageVersions.DoAutoRefresh(new PageContentBase.FK__Page(((IOdbClass)this).GetPrimaryKey())); 
				return this._fld__languageVersions;
			} 
		}
	
		/// <summary>
		/// Language version of this page 
		/// </summary>
		protected virtual PageBase.Relation__languageVersions languageVersions_static
		{ 
			get 
			{ 
				if (this._fld__languageVersions == null) 
				{ 
					this._fld__languageVersions = new PageBase.Relation__languageVersions(this, "Page", false);
				} 
				return this._fld__languageVersions;
			}
		}

		public PageBase()
		{
			// ORM setup for every instance; the constructor taking an application chains here
			// first.
			OdbClassHelper.ContructClass(this);
		}

		/// <summary>
		/// The explicit interface members below expose the nn_ state set by OdbClassHelper.
		/// </summary>
		OdbDataProvider IOdbView.Provider
		{
			get
			{
				return this.nn_provider;
			}
		}

		ObDataCache IOdbView.Cache
		{
			get
			{
				return this.nn_cache;
			}
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get
			{
				return this.nn_state;
			}
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get
			{
				return this.nn_transaction;
			}
		}
		protected Transaction CurrentTransaction { get { return nn_transaction; } }
		protected OdbDataProvider Provider { get { return nn_provider; } }
		/// <summary>
		/// Application is half of both the primary key (with ID) and the parent link (with
		/// ParentID), so changing it affects both.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.Label), StringValue(Length=50, Mandatory=false, DefaultValue=null)]
		public virtual string Application
		{
			get
			{
				return this._fld__Application;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Application", this._fld__Application, value);
				this._fld__Application = value;
				this.FirePropertyChanged("Application");
				// The parent link shares Application, so the cached parent is dropped and the
				// foreign key recomputed.
				this._fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		/// <summary>
		/// A new page with an empty ID gets a fresh Guid in Create.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.Label, Ordinal=1), GuidValue(Mandatory=false, DefaultValue="System.Guid.Empty", AutoGenGUID=true)]
		public virtual System.Guid ID
		{
			get
			{
				return this._fld__ID;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", this._fld__ID, value);
				this._fld__ID = value;
				this.FirePropertyChanged("ID");
			}
		}
		
		/// <summary>
		/// Gets or sets the name of the page.
		/// </summary>
		/// <value>The name.</value>
		[StringValue(Length=50, Mandatory=true, DefaultValue=null)]
		public virtual string Name
		{
			get
			{
				return this._fld__Name;
			}
			set
			{
				// Changing Name does not touch LoweredName; VerifyObject recomputes it before
				// commit.
				OdbClassHelper.CheckAssign(this, "Name", this._fld__Name, value);
				this._fld__Name = value;
				this.FirePropertyChanged("Name");
			}
		}
		/// <summary>
		/// Private and indexed; it is filled only from Name in VerifyObject and must be set by
		/// commit or nn_verifyData throws MandatoryException.
		/// </summary>
		[StringValue(Length=50, Mandatory=true, DefaultValue=null), Index("IX_PageBase_Name")]
		private string LoweredName
		{
			get
			{
				return this._fld__LoweredName;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "LoweredName", this._fld__LoweredName, value);
				this._fld__LoweredName = value;
				this.FirePropertyChanged("LoweredName");
			}
		}
		/// <summary>
		/// Gets or sets the order of the page const to the others in the same path
		/// The all pages must be sorted 
		/// </summary>
		/// <value>The ordinal.</value>
		[IntegerValue(Mandatory=false, DefaultValue=null)]
		public virtual int Ordinal
		{
			get
			{
				return this._fld__Ordinal;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "Ordinal", this._fld__Ordinal, value);
				this._fld__Ordinal = value;
				this.FirePropertyChanged("Ordinal");
			}
		}
		/// <summary>
		/// Gets all header controls on this page
		/// </summary>
		[RelationTo(Transient=true, ChildLinkProperty="Page")]
		public virtual PageBase.Relation__HeaderControls HeaderControls 
		{ 
			get 
			{ 
				if (this._fld__HeaderControls == null) 
				{ 
					this._fld__HeaderControls = new PageBase.Relation__HeaderControls(this, "Page", false);
				}
				// Refreshes against header controls whose Page key matches this page's primary
				// key.
				this._fld__HeaderControls.DoAutoRefresh(new HeaderControl.FK__Page(((IOdbClass)this).GetPrimaryKey())); 
				return this._fld__HeaderControls;
			} 
		}
	
		/// <summary>
		/// Gets all header controls on this page
		/// </summary>
		public virtual PageBase.Relation__HeaderControls HeaderControls_static
		{ 
			get 
			{ 
				if (this._fld__HeaderControls == null) 
				{ 
					this._fld__HeaderControls = new PageBase.Relation__HeaderControls(this, "Page", false);
				} 
				return this._fld__HeaderControls;
			}
		}
		/// <summary>
		/// Gets all child pages on this page
		/// </summary>
		[RelationTo(Transient=true, ChildLinkProperty="Parent")]
		public virtual PageBase.Relation__ChildPages ChildPages 
		{ 
			get 
			{ 
				if (this._fld__ChildPages == null) 
				{ 
					this._fld__ChildPages = new PageBase.Relation__ChildPages(this, "Parent", false);
				}
				// Children are pages whose (Application, ParentID) equals this page's
				// (Application, ID), as built into FK__Parent from the primary key.
				this._fld__ChildPages.DoAutoRefresh(new PageBase.FK__Parent(((IOdbClass)this).GetPrimaryKey())); 
				return this._fld__ChildPages;
			} 
		}
	
		/// <summary>
		/// Gets all child pages on this page
		/// </summary>
		public virtual PageBase.Relation__ChildPages ChildPages_static
		{ 
			get 
			{ 
				if (this._fld__ChildPages == null) 
				{ 
					this._fld__ChildPages = new PageBase.Relation__ChildPages(this, "Parent", false);
				} 
				return this._fld__ChildPages;
			}
		}
		[GuidValue(Mandatory=false, DefaultValue="System.Guid.Empty")]
		public virtual System.Guid ParentID
		{
			get
			{
				return this._fld__ParentID;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "ParentID", this._fld__ParentID, value);
				this._fld__ParentID = value;
				this.FirePropertyChanged("ParentID");
				// The link key changed, so the cached parent is dropped and the foreign key
				// recomputed.
				this._fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		/// <summary>
		/// Gets the parent URL
		/// </summary>
		[LinkTo(LinkFields="Application,ParentID", Indexed=true, Constraint=ConstraintModes.NoDatabaseConstraint)]
		public virtual PageBase Parent
		{
			get
			{
				// A null Application or an empty ParentID means the page has no parent.
				if ((this._fld__Application == null) || (this._fld__ParentID == System.Guid.Empty))
				{
					this._fld__Parent.ResolveNull();
				}
				else
				{
					// The parent is looked up by this page's Application plus ParentID, so a
					// parent always shares the child's Application.
					this._fld__Parent.Resolve(new PageBase.PrimaryKey(((IOdbView)this).Provider, this._fld__Application, this._fld__ParentID), this);
				}
				return this._fld__Parent.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Parent", this._fld__Parent, value);
				// Clearing the link sets Application to null as well as emptying ParentID;
				// Application is also part of this page's own key.
				if (value == null)
				{
					this.Application = null;
					this.ParentID = System.Guid.Empty;
				}
				else
				{
					// Keys come in PrimaryKey.Keys order, Application then ID, so the parent's ID
					// becomes ParentID and its Application overwrites this page's Application.
					object[] keys = (value as IOdbClass).GetPrimaryKey().Keys();
					this.Application = ((string)(keys[0]));
					this.ParentID = ((System.Guid)(keys[1]));
				}
			}
		}
		[StringValue(Length=64, Mandatory=false, DefaultValue=null), NControlProperty(NControlPropertyTypes.PageType)]
		public virtual string ItemType
		{
			get
			{
				return this._fld__ItemType;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ItemType", this._fld__ItemType, value);
				this._fld__ItemType = value;
				this.FirePropertyChanged("ItemType");
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public virtual void FirePropertyChanged(string propertyName)
		{
			// The raising of the event is left to the ORM helper.
			OdbClassHelper.PropertyChanged(this.PropertyChanged,  this, propertyName);
		}

		ObKey IOdbClass.GetPrimaryKey()
		{
			// A null key is returned until both parts are set, for example for a new page before
			// Create assigns an ID.
			if ((this._fld__Application == null) || (this._fld__ID == System.Guid.Empty))
			{
				return new PageBase.PrimaryKey(this.nn_provider, System.DBNull.Value);
			}
			else
			{
				return new PageBase.PrimaryKey(this.nn_provider, this._fld__Application, this._fld__ID);
			}
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// Load order: the helper begins, the fields are filled, then EndLoadClass sets state,
			// transaction, provider and cache by ref.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			this.nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Each column is read twice: current value (false) and original value (true).
			this._fld__Application = ((string)(serInfo.GetValue("Application", false)));
			this._org__Application = ((string)(serInfo.GetValue("Application", true)));
			this._fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			this._org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			this._fld__Name = ((string)(serInfo.GetValue("Name", false)));
			this._org__Name = ((string)(serInfo.GetValue("Name", true)));
			this._fld__LoweredName = ((string)(serInfo.GetValue("LoweredName", false)));
			this._org__LoweredName = ((string)(serInfo.GetValue("LoweredName", true)));
			this._fld__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", false));
			this._org__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", true));
			// Relations are recreated unloaded so collections from an earlier load are not reused.
			_fld__HeaderControls = new Relation__HeaderControls(this, "Page", false);
			_fld__ChildPages = new Relation__ChildPages(this, "Parent", false);
			_fld__languageVersions = new Relation__languageVersions(this, "Page", false);
			this._fld__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", false));
			this._org__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", true));
			this._fld__Parent.Unresolve();
			this._fld__ItemType = ((string)(serInfo.GetValue("ItemType", false)));
			this._org__ItemType = ((string)(serInfo.GetValue("ItemType", true)));
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			this.nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// After a group load, the relations are filled from the loader; language versions come
			// only with the Localization group, and Parent is preloaded when the link belongs to
			// the default group.
			this.HeaderControls_static.LoadRelation2(loader, new HeaderControl.FK__Page(((IOdbClass)this).GetPrimaryKey()), null);
			this.ChildPages_static.LoadRelation2(loader, new FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
			this.languageVersions_static.LoadRelation2(loader, new PageContentBase.FK__Page(((IOdbClass)this).GetPrimaryKey()), "Localization");
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(this.Parent);
			}
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			// The helper writes class-level data first, then each column with its current and
			// original value.
			OdbClassHelper.SaveClass(this, serInfo);
			this.nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof(string));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(this._fld__ID),  GuidValueAttribute.ValueToDS(this._org__ID), typeof(System.Guid));
			serInfo.SetValue("Name", this, this._fld__Name, this._org__Name, typeof(string));
			serInfo.SetValue("LoweredName", this, this._fld__LoweredName, this._org__LoweredName, typeof(string));
			serInfo.SetValue("Ordinal", this, IntegerValueAttribute.ValueToDS(this._fld__Ordinal),  IntegerValueAttribute.ValueToDS(this._org__Ordinal), typeof(int));
			serInfo.SetValue("ParentID", this, GuidValueAttribute.ValueToDS(this._fld__ParentID),  GuidValueAttribute.ValueToDS(this._org__ParentID), typeof(System.Guid));
			serInfo.SetValue("ItemType", this, this._fld__ItemType, this._org__ItemType, typeof(string));
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// An empty ID gets a new Guid, then nn_committed makes the current values the
			// originals, so a later undo returns to the state at creation.
			if (this._fld__ID == Guid.Empty)
			{
				this._fld__ID = System.Guid.NewGuid();
			}
			this.nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref this.nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
		}

		public virtual void Delete()
		{
			// Relations are checked before DeleteClass changes the object's state.
			this.nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref this.nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
			// Each relation is checked with the foreign key pointing at this page and the name of
			// its link property.
			this.HeaderControls.CheckDelete(new HeaderControl.FK__Page(((IOdbClass)this).GetPrimaryKey()), "Page");
			this.ChildPages.CheckDelete(new FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
			this.languageVersions.CheckDelete(new PageContentBase.FK__Page(((IOdbClass)this).GetPrimaryKey()), "Page");
		}

		void IOdbClass.BeginCommit()
		{
			// The helper's verification runs first, then the column checks in nn_verifyData.
			OdbClassHelper.VerifyClass(this);
			this.nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			// Application and ItemType are optional but length-limited; Name and LoweredName are
			// required. A 51-character Name throws LengthException("Name", 50).
			if ((this.Application != null) && (this.Application.Length > 50))
			{
				throw new LengthException("Application", 50);
			}
			if (this.Name != null)
			{
				if (this.Name.Length > 50)
				{
					throw new LengthException("Name", 50);
				}
			}
			else
			{
				throw new MandatoryException("Name");
			}
			if (this.LoweredName != null)
			{
				if (this.LoweredName.Length > 50)
				{
					throw new LengthException("LoweredName", 50);
				}
			}
			else
			{
				throw new MandatoryException("LoweredName");
			}
			if ((this.ItemType != null) && (this.ItemType.Length > 64))
			{
				throw new LengthException("ItemType", 64);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref this.nn_transaction, ref this.nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref this.nn_transaction, ref this.nn_state);
			// On undo every column is restored from _org__; on success the current values become
			// the new originals.
			if (undo)
			{
				this.nn_undo();
			}
			else
			{
				this.nn_committed();
			}
		}

		protected virtual void nn_undo()
		{
			this._fld__Application = this._org__Application;
			this._fld__ID = this._org__ID;
			this._fld__Name = this._org__Name;
			this._fld__LoweredName = this._org__LoweredName;
			this._fld__Ordinal = this._org__Ordinal;
			this._fld__ParentID = this._org__ParentID;
			// ParentID or Application may have reverted, so the cached parent is dropped.
			this._fld__Parent.Unresolve();
			this._fld__ItemType = this._org__ItemType;
		}

		protected virtual void nn_committed()
		{
			this._org__Application = this._fld__Application;
			this._org__ID = this._fld__ID;
			this._org__Name = this._fld__Name;
			this._org__LoweredName = this._fld__LoweredName;
			this._org__Ordinal = this._fld__Ordinal;
			this._org__ParentID = this._fld__ParentID;
			this._org__ItemType = this._fld__ItemType;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return this.nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return this.nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Index 0 is the only foreign key, the parent link; any other index gives null.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			switch (index)
			{
				case 0:
				{
					if ((this._fld__Application == null) || (this._fld__ParentID == System.Guid.Empty))
					{
						return new PageBase.FK__Parent(((IOdbView)this).Provider, System.DBNull.Value);
					}
					else
					{
						return new PageBase.FK__Parent(((IOdbView)this).Provider, this._fld__Application, this._fld__ParentID);
					}
				}
				default:
				{
					return null;
				}
			}
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Parent))
			{
				// Same null rule as the primary key: a missing Application or empty ParentID gives
				// the DBNull key.
				if ((this._fld__Application == null) || (this._fld__ParentID == System.Guid.Empty))
				{
					return new PageBase.FK__Parent(((IOdbView)this).Provider, System.DBNull.Value);
				}
				else
				{
					return new PageBase.FK__Parent(((IOdbView)this).Provider, this._fld__Application, this._fld__ParentID);
				}
			}
			return null;
		}

		/// <summary>
		/// Primary key for PageBase
		/// </summary>
		public class PrimaryKey : ObKey
		{
			/// <summary>
			/// Fields are kept in the order Keys() returns them, Application then ID, which the
			/// ObKey constructor and the Parent setter read by index.
			/// </summary>
			private string f__Application;
			private System.Guid f__ID;
			public PrimaryKey(OdbDataProvider _provider, string p__Application, System.Guid p__ID) :  base(_provider)
			{
				this.f__Application = p__Application;
				this.f__ID = p__ID;
			}

			public PrimaryKey(ObKey key) :  base(key)
			{
				object[] keys = key.Keys();
				this.f__Application = ((string)(keys[0]));
				this.f__ID = ((System.Guid)(keys[1]));
			}

			/// <summary>
			/// Represents a missing key; the fields keep their default values.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) :  base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// Equality needs both Application and ID to match; the argument is cast to
				// PrimaryKey.
				return ((this.f__Application == ((PrimaryKey)(key)).f__Application) && (this.f__ID == ((PrimaryKey)(key)).f__ID));
			}

			protected override int KeysHash()
			{
				// Combines the hashes of both key parts through ObKey.AddHash.
				return ObKey.AddHash(this.f__Application.GetHashCode(),this.f__ID.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] _keys = new object[2];
				_keys[0]=this.f__Application;
				_keys[1]=this.f__ID;
				return _keys;
			}
		}

		/// <summary>
		/// The relation subclasses only fix the element type; all behaviour comes from
		/// Relation&lt;T&gt;.
		/// </summary>
		public class Relation__HeaderControls : Relation<HeaderControl>
		{
			public Relation__HeaderControls(IOdbClass parent, string linkProperty, bool fLoaded) :  base(parent, linkProperty, fLoaded)
			{
			}
		}

		public class Relation__ChildPages : Relation<PageBase>
		{
			public Relation__ChildPages(IOdbClass parent, string linkProperty, bool fLoaded) :  base(parent, linkProperty, fLoaded)
			{
			}
		}

		public class Relation__languageVersions : Relation<PageContentBase>
		{
			public Relation__languageVersions(IOdbClass parent, string linkProperty, bool fLoaded) :  base(parent, linkProperty, fLoaded)
			{
			}
		}

		/// <summary>
		/// Same shape as PrimaryKey, but holds a child's Application and ParentID so they can be
		/// matched against a parent's Application and ID.
		/// </summary>
		public class FK__Parent : ObKey
		{
			private string f__Application;
			private System.Guid f__ParentID;
			public FK__Parent(OdbDataProvider _provider, string p__Application, System.Guid p__ParentID) :  base(_provider)
			{
				this.f__Application = p__Application;
				this.f__ParentID = p__ParentID;
			}

			public FK__Parent(ObKey key) :  base(key)
			{
				object[] keys = key.Keys();
				// Reads the source key by index: Application first, then the Guid.
				this.f__Application = ((string)(keys[0]));
				this.f__ParentID = ((System.Guid)(keys[1]));
			}

			public FK__Parent(OdbDataProvider _provider, System.DBNull _null) :  base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return ((this.f__Application == ((FK__Parent)(key)).f__Application) && (this.f__ParentID == ((FK__Parent)(key)).f__ParentID));
			}

			protected override int KeysHash()
			{
				return ObKey.AddHash(this.f__Application.GetHashCode(),this.f__ParentID.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] _keys = new object[2];
				_keys[0]=this.f__Application;
				_keys[1]=this.f__ParentID;
				return _keys;
			}
		}
	}
}

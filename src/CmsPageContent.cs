/*
 * Persists one language version of a CMS page in the sf_CmsPageContent table, keeping its own menu
 * name, title, description, keywords and workflow ID, and forwarding URL, navigation, caching and
 * security members to the CmsPage it belongs to. Each persisted field has a current (_fld__) and a
 * committed (_org__) copy: setters change the current copy, load and save pass both copies through
 * the serializer, commit copies current into committed, and undo copies committed back. The
 * status-changing methods use the current transaction, or join this object to a new one when there
 * is none. GetPagesVersions runs the sf_GetPagesVersions procedure for these rows, and
 * GetPagesVersions_TB exposes it to the designer.
 */
namespace Telerik.Cms.Data

{
	using System;

	using System.Data;

	using System.Data.SqlClient;


	

	using Nolics.ORMapper.Base;

	

	using Telerik.Localization;

	using Telerik.Security.Permissions;


	using Telerik.Workflow;

	using Telerik.Cms;
	using Telerik.Caching;
	using System.Collections.Generic;

	/// <summary>

	/// Represents an instance of CmsPageContent object.

	/// </summary>

	[NObject(TableName = "sf_CmsPageContent")]
	public class CmsPageContent : PageContentBase, ICmsPage
	{
		#region Public Members

		/// <summary>
		/// Uses the ambient transaction, or enlists this object in a new one, then hands publishing
		/// to the staged page. Unlike Archive and UpdateStatus, it does not commit here.
		/// </summary>
		public void Publish()
		{
			Transaction transaction = CurrentTransaction;

			// A null CurrentTransaction means the object is not enlisted yet, so a new Transaction
			// is created and this object joins it. The change is then tracked there.
			if(transaction == null)
			{
				transaction = new Transaction();
				transaction.Join(this);
			}

			((StagedPage)Staged).Publish();
		}

		public void Archive()
		{
			Transaction transaction = CurrentTransaction;

			if(transaction == null)
			{
				transaction = new Transaction();
				transaction.Join(this);
			}

			// The commit below applies to whichever transaction was picked. If the caller's
			// transaction was already current, that transaction is committed too, including any
			// other work enlisted in it.
			this.Status = PageStatus.Archived;			
			
			transaction.Commit();
		}

		public int DefaultOwnerRights
		{
			get
			{
				return this.CmsPage.DefaultOwnerRights;
			}
		}

		/// <summary>
		/// Every forwarding member below goes through this cast of the inherited Page. If Page
		/// holds an object that is not a CmsPage, each of them throws InvalidCastException.
		/// </summary>
		public CmsPage CmsPage
		{
			get
			{
				return (CmsPage)this.Page;
			}
		}

		/// <summary>
		/// Returns true no matter which language is current.
		/// </summary>
		public bool HasCurrentLanguageVersion
		{
			get
			{
				return true;
			}
		}

		public void DeleteLanguageVersion(IPageContent langVersion)
		{
			this.CmsPage.DeleteLanguageVersion(langVersion);
		}

		public IDictionary<int, IPageContent> LanguageVersions
		{
			get
			{
				return this.CmsPage.LanguageVersions;
			}
		}

		public bool Navigable
		{
			get
			{
				return this.CmsPage.Navigable;
			}
			set
			{
				this.CmsPage.Navigable = value;
			}
		}

		public string StaticUrl
		{
			get
			{
				return this.CmsPage.StaticUrl;
			}
		}

		public ICmsUrl DefaultUrl
		{
			get
			{
				return this.CmsPage.DefaultUrl;
			}
		}

		public short DefaultUrlIndex
		{
			get
			{
				return this.CmsPage.DefaultUrlIndex;
			}
			set
			{
				this.CmsPage.DefaultUrlIndex = value;
			}
		}

		public bool DenyAnonymous
		{
			get
			{
				return this.CmsPage.DenyAnonymous;
			}
			set
			{
				this.CmsPage.DenyAnonymous = value;
			}
		}

		public bool RequireCaching
		{
			get
			{
				return this.CmsPage.RequireCaching;
			}
			set
			{
				this.CmsPage.RequireCaching = value;
			}
		}

		public bool DisableViewState
		{
			get
			{
				return this.CmsPage.DisableViewState;
			}
			set
			{
				this.CmsPage.DisableViewState = value;
			}
		}

		public ICacheSettings CacheSettings
		{
			get
			{
				return this.CmsPage.CacheSettings;
			}
			set
			{
				this.CmsPage.CacheSettings = value;
			}
		}

		public bool DenyIndexing
		{
			get
			{
				return this.CmsPage.DenyIndexing;
			}
			set
			{
				this.CmsPage.DenyIndexing = value;
			}
		}


		/// <summary>
		/// The setter casts to CmsPage. An ICmsPage of another type throws InvalidCastException,
		/// and null is passed through as null.
		/// </summary>
		public ICmsPage Parent
		{
			get
			{
				return (ICmsPage)this.CmsPage.Parent;
			}
			set
			{
				this.CmsPage.Parent = (CmsPage)value;
			}
		}

		public Guid ParentID
		{
			get
			{
				return this.CmsPage.ParentID;
			}
			set
			{
				this.CmsPage.ParentID = value;
			}
		}

		public System.Collections.IList Pages
		{
			get
			{
				return this.CmsPage.Pages;
			}
		}

		public int Ordinal
		{
			get
			{
				return this.CmsPage.Ordinal;
			}
			set
			{
				this.CmsPage.Ordinal = value;
			}
		}

		public bool RequireSSL
		{
			get
			{
				return this.CmsPage.RequireSSL;
			}
			set
			{
				this.CmsPage.RequireSSL = value;
			}
		}

		public System.Collections.IList Urls
		{
			get
			{
				return this.CmsPage.Urls;
			}
		}

		public string ExternalUrl
		{
			get
			{
				return this.CmsPage.ExternalUrl;
			}
			set
			{
				this.CmsPage.ExternalUrl = value;
			}
		}

		public CmsPageType PageType
		{
			get
			{
				return this.CmsPage.PageType;
			}
			set
			{
				this.CmsPage.PageType = value;
			}
		}

		public IList<ICmsUrl> GetUrls()
		{
			return this.CmsPage.GetUrls();
		}

		public ICmsUrl AddUrl(string url, string queryString)
		{
			return this.CmsPage.AddUrl(url, queryString);
		}

		public ICmsUrl AddUrl(string url)
		{
			return this.CmsPage.AddUrl(url);
		}

		public void DeleteUrl(ICmsUrl url)
		{
			this.CmsPage.DeleteUrl(url);
		}

		public void DeleteAllUrls()
		{
			this.CmsPage.DeleteAllUrls();
		}

		#endregion

		#region IPageContent Members

		/// <summary>
		/// Stores the enum's integer value in WorkflowStatus, then commits the transaction, which
		/// is created and joined first if none is current.
		/// </summary>
		public void UpdateStatus(ApprovalStatus status)
		{
			Transaction transaction = CurrentTransaction;

			if(transaction == null)
			{
				transaction = new Transaction();
				transaction.Join(this);
			}

			this.WorkflowStatus = (int)status;
			
			transaction.Commit();
		}
		
		#endregion

		#region ICmsPage Members

		/// <summary>
		/// Guid.Empty in WorkflowID means no workflow is attached, so null is returned without
		/// asking the runtime. Any other ID is looked up through the WorkflowRuntime singleton.
		/// </summary>
		public Telerik.Workflow.WorkflowInstance GetWorkflow()
		{
			Guid workflowID = this.WorkflowID;
			
			if (workflowID != Guid.Empty)
			{
				return Telerik.Workflow.WorkflowRuntime.Instance.GetWorkflow(workflowID);
			}

			return null;
		}

		#endregion

		#region ISecured Members

		public string Owner
		{
			get
			{
				return this.CmsPage.Owner;
			}
			set
			{
				this.CmsPage.Owner = value;
			}
		}

		public string ObjectType
		{
			get
			{
				return this.CmsPage.ObjectType;
			}
		}

		public string SecurityProviderName
		{
			get
			{
				return this.CmsPage.SecurityProviderName;
			}
		}

		public bool InheritsPermissions
		{
			get
			{
				return this.CmsPage.InheritsPermissions;
			}
			set
			{
				this.CmsPage.InheritsPermissions = value;
			}
		}

		public ApplicationPermission GetPermission(string roleProvider, params string[] roles)
		{
			return this.CmsPage.GetPermission(roleProvider, roles);
		}

		public void SetPermissions(int grant, int deny, string roleProvider, params string[] roles)
		{
			this.CmsPage.SetPermissions(grant, deny, roleProvider, roles);
		}

		public IDictionary<string, ApplicationPermission> GetPermissions(string roleProvider)
		{
			return this.CmsPage.GetPermissions(roleProvider);
		}

		#endregion

		#region ISecuredBase Members

		/// <summary>
		/// The explicit ISecuredBase parent is the page's own ISecuredBase parent. The permission
		/// hierarchy is therefore walked over CmsPage objects, not over content rows.
		/// </summary>
		ISecuredBase ISecuredBase.Parent
		{
			get
			{
				return ((ISecuredBase)this.CmsPage).Parent;
			}
			set
			{
				((ISecuredBase)this.CmsPage).Parent = value;
			}
		}

		public Rights GetRights()
		{
			return this.CmsPage.GetRights();
		}

		public void SetInheritance()
		{
			this.CmsPage.SetInheritance();
		}

		public void BreakInheritance(bool copyParentPermissions)
		{
			this.CmsPage.BreakInheritance(copyParentPermissions);
		}

		#endregion

		#region ISecured Members

		/// <summary>
		/// Routes through the ISecuredBase.Parent above rather than straight to CmsPage. The setter
		/// casts the ISecured value to ISecuredBase, so a value not implementing it throws
		/// InvalidCastException.
		/// </summary>
		ISecured ISecured.Parent
		{
			get
			{
				return ((ISecuredBase)this).Parent;
			}
			set
			{
				((ISecuredBase)this).Parent = (ISecuredBase)value;
			}
		}

		public ApplicationPermission GetPermission(params string[] roles)
		{
			return this.CmsPage.GetPermission(roles);
		}

		public void SetPermissions(int grant, int deny, params string[] roles)
		{
			this.CmsPage.SetPermissions(grant, deny, roles);
		}

		public IDictionary<string, ApplicationPermission> Permissions
		{
			get
			{
				return this.CmsPage.Permissions;
			}
		}

		#endregion


		#region Construction & Destruction

		/// <summary>

		/// Initializes a new instance of the CmsPageContent class.

		/// </summary>

		public CmsPageContent()

		{

			OdbClassHelper.ContructClass(this);

		}

		#endregion

		#region Persistent Fields

		/// <summary>
		/// Fields come in pairs. _fld__ is the value being edited, and _org__ is the last committed
		/// value, which nn_undo restores and nn_SaveDSData sends alongside the current value.
		/// </summary>
		private string _fld__MenuName;

		private string _org__MenuName;

		private string _fld__Title;

		private string _org__Title;

		private string _fld__Description;

		private string _org__Description;

		private string _fld__Keywords;

		private string _org__Keywords;

		private Guid _fld__WorkflowID;

		private Guid _org__WorkflowID;

		/// <summary>

		/// [private] Gets or sets the MenuName value.

		/// </summary>

		[StringValue(Length=125)]

		public virtual string MenuName
		{

			get

			{

				return _fld__MenuName;

			}

			set

			{

				// Called before the field is overwritten, so it receives the old value and the new
				// one. FirePropertyChanged runs only after the write, so listeners read the new
				// value.
				OdbClassHelper.CheckAssign(this, "MenuName", _fld__MenuName, value);

				_fld__MenuName = value;

				FirePropertyChanged("MenuName");

			}

		}

		/// <summary>

		/// [private] Gets or sets the Title value.

		/// </summary>

		[StringValue(Length=125)]

		public virtual string Title
		{
			get
			{
				return _fld__Title;
			}
			set
			{
				// Same order as MenuName: check with the old value, write, then notify.
				OdbClassHelper.CheckAssign(this, "Title", _fld__Title, value);
				_fld__Title = value;
				FirePropertyChanged("Title");
			}
		}

		/// <summary>

		/// [private] Gets or sets the Description value.

		/// </summary>

		[StringValue(Length=500)]

		public virtual string Description

		{

			get

			{

				return _fld__Description;

			}

			set

			{

				// The Length=500 on the attribute matches the limit enforced in nn_verifyData.
				OdbClassHelper.CheckAssign(this, "Description", _fld__Description, value);

				_fld__Description = value;

				FirePropertyChanged("Description");

			}

		}

		/// <summary>

		/// [private] Gets or sets the Keywords value.

		/// </summary>

		[StringValue(Length=500)]

		public virtual string Keywords

		{

			get

			{

				return _fld__Keywords;

			}

			set

			{

				OdbClassHelper.CheckAssign(this, "Keywords", _fld__Keywords, value);

				_fld__Keywords = value;

				FirePropertyChanged("Keywords");

			}

		}

		/// <summary>
		/// [private] Gets or sets the ID of the workflow instance for this page.
		/// </summary>
		[GuidValue()]
		public virtual Guid WorkflowID
		{
			get
			{
				return _fld__WorkflowID;
			}
			set
			{
				// Guid.Empty here is what makes GetWorkflow return null.
				OdbClassHelper.CheckAssign(this, "WorkflowID", _fld__WorkflowID, value);
				_fld__WorkflowID = value;
				FirePropertyChanged("WorkflowID");
			}
		}


		#endregion

		#region Persistence Implementation



		/// <summary>

		/// Loads the state of the object from an OdbSerializationLoad.

		/// </summary>

		protected override void nn_LoadDSData(OdbSerializationLoad serInfo)

		{

			// The base class loads its own columns first. Each column here is then read twice:
			// with false into the current field, and with true into the committed copy.
			base.nn_LoadDSData(serInfo);

			_fld__MenuName = (string)serInfo.GetValue("MenuName", false);

			_org__MenuName = (string)serInfo.GetValue("MenuName", true);

			_fld__Title = (string)serInfo.GetValue("Title", false);

			_org__Title = (string)serInfo.GetValue("Title", true);

			_fld__Description = (string)serInfo.GetValue("Description", false);

			_org__Description = (string)serInfo.GetValue("Description", true);

			_fld__Keywords = (string)serInfo.GetValue("Keywords", false);

			_org__Keywords = (string)serInfo.GetValue("Keywords", true);
			// The Guid goes through GuidValueAttribute.ValueFromDS instead of a direct cast, so
			// the data-store form is converted to a Guid.
			_fld__WorkflowID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("WorkflowID", false));
			_org__WorkflowID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("WorkflowID", true));
		}



		protected override void nn_LoadedDSData(GroupLoader loader)

		{

			base.nn_LoadedDSData(loader);

		}



		/// <summary>

		/// Stores the state of the object in an OdbSerializationSave.

		/// </summary>

		protected override void nn_SaveDSData(OdbSerializationSave serInfo)

		{

			base.nn_SaveDSData(serInfo);

			// Both the current and the committed value are handed to the serializer for each
			// column. WorkflowID is converted back with ValueToDS, mirroring the load.
			serInfo.SetValue("MenuName", this, _fld__MenuName, _org__MenuName, typeof(string));

			serInfo.SetValue("Title", this, _fld__Title, _org__Title, typeof(string));
			serInfo.SetValue("Description", this, _fld__Description, _org__Description, typeof(string));
			serInfo.SetValue("Keywords", this, _fld__Keywords, _org__Keywords, typeof(string));
			serInfo.SetValue("WorkflowID", this, GuidValueAttribute.ValueToDS(_fld__WorkflowID), GuidValueAttribute.ValueToDS(_org__WorkflowID), typeof(System.Guid));
		}



		/// <summary>

		/// Called when the object is about to be deleted.

		/// </summary>

		protected override void nn_DeleteObject()

		{

			base.nn_DeleteObject();

		}



		/// <summary>

		/// Performs integrity checks on the object's data.

		/// </summary>

		protected override void nn_verifyData()

		{

			base.nn_verifyData();
			
			// Null values pass, and the limits equal the StringValue lengths. For example, a
			// 126-character Title throws LengthException("Title", 125). WorkflowID has no check
			// here.
			if (MenuName != null && MenuName.Length > 125)

			{

				throw new LengthException("MenuName", 125);
			}
			if (Title != null && Title.Length > 125)
			{
				throw new LengthException("Title", 125);
			}
			if (Description != null && Description.Length > 500)

			{

				throw new LengthException("Description", 500);
			}
			if (Keywords != null && Keywords.Length > 500)
			{
				throw new LengthException("Keywords", 500);
			}
		}



		/// <summary>

		/// Called when the current transaction is being rolled-back and all object

		/// modifications must be discarded.

		/// </summary>

		protected override void nn_undo()

		{

			base.nn_undo();

			// Rollback discards edits by copying every committed value back over its current
			// field. The base undo runs first.
			_fld__MenuName = _org__MenuName;

			_fld__Title = _org__Title;
			_fld__Description = _org__Description;
			_fld__Keywords = _org__Keywords;
			_fld__WorkflowID = _org__WorkflowID;
		}



		/// <summary>

		/// Called after the current transaction is committed and the changes to the

		/// object must be stored as the 'current' committed values.

		/// </summary>

		protected override void nn_committed()

		{

			base.nn_committed();

			// After commit, the current values become the new baseline that a later nn_undo
			// returns to.
			_org__MenuName = _fld__MenuName;

			_org__Title = _fld__Title;
			_org__Description = _fld__Description;
			_org__Keywords = _fld__Keywords;
			_org__WorkflowID = _fld__WorkflowID;
		}



		/// <summary>

		/// Prepares a foreign object key of the requested index.

		/// </summary>

		protected override ObKey nn_GetForeignKey(int index)

		{

			return base.nn_GetForeignKey(index);

		}



		/// <summary>

		/// Prepares a foreign object key of the requested type.

		/// </summary>

		protected override ObKey nn_GetForeignKey(System.Type keyType)
		{
			return base.nn_GetForeignKey(keyType);
		}

		#endregion

	}






	/// <summary>
	/// Binds the query to the sf_GetPagesVersions stored procedure with results ordered by
	/// DateModified, newest first. The ToolboxItem(false) keeps this class itself off the toolbox.
	/// </summary>
	[QueryProcedure("GetPagesVersions", ProcedureName = "sf_GetPagesVersions", OrderBy = "DateModified DESC")]

	[System.ComponentModel.ToolboxItem(false)]
	public class GetPagesVersions : QueryProcedure<CmsPageContent>
	{
		#region Construction & Destruction

		/// <summary>

		/// Initializes a new instance of the GetPagesVersions query.

		/// </summary>

		public GetPagesVersions()

		{

		}



		#endregion

		#region Query Conditions

		/// <summary>
		/// Optional condition. Leaving Application unset drops it from the filter instead of
		/// matching null.
		/// </summary>
		private string _fld__Application;

		/// <summary>
		/// Nullable and optional, so a query built directly can leave the language unfiltered.
		/// GetResults always sets it from an int.
		/// </summary>
		private System.Nullable<Int32> _fld__LangID;

		/// <summary>
		/// [Public Property]
		/// </summary>
		[StringValue(Length = 50)]
		[QueryCondition(QueryCondition.Equals, ConditionField = "Application", Optional = true)]
		public virtual string Application
		{
			get
			{
				return _fld__Application;
			}
			set
			{
				_fld__Application = value;
			}
		}

		/// <summary>
		/// [Public Property]
		/// </summary>
		[IntegerValue(Nullable = true)]
		[QueryCondition(QueryCondition.Equals, ConditionField = "LangID", Optional = true)]
		public virtual System.Nullable<Int32> LangID
		{
			get
			{
				return _fld__LangID;
			}
			set
			{
				_fld__LangID = value;
			}
		}


		#endregion

		#region Query Serialization

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);
			// A query has no committed state, so the same value is passed as both the current and
			// the original argument.
			serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
			// LangID goes through IntegerValueAttribute.ValueToDS so a null Nullable<int> converts
			// to the data-store form.
			serInfo.SetValue("LangID", this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_fld__LangID), typeof(System.Int32));
		}

		#endregion

		#region Static Query Method & Results Materialization

		/// <summary>
		/// [Results]
		/// </summary>
		public static GetPagesVersions GetResults(string p__Application, int p__LangID)
		{
			// Builds the query, sets both conditions and runs LoadAll at once, so the returned
			// object already holds the loaded CmsPageContent rows. Because p__LangID is an int,
			// this path always filters by a language.
			GetPagesVersions query = new GetPagesVersions();
			query.Application = p__Application;
			query.LangID = p__LangID;
			query.LoadAll();
			return query;
		}

		#endregion
	}

	/// <summary>
	/// Designer-only companion. ActualType tells the toolbox that dropping this item creates a
	/// GetPagesVersions query.
	/// </summary>
	[System.ComponentModel.ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
	public class GetPagesVersions_TB : Nolics.ORMapper.Base.Designer.Query
    {
        public override System.Type ActualType()
        {
            return typeof(global::Telerik.Cms.Data.GetPagesVersions);
        }
    }


}

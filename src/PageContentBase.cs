/*
 * Stores one language version of a page or template in sf_PageContentBase, keyed by Application,
 * LangID and ID. Each column keeps current and original values, so leaving a transaction can undo
 * or commit them. It links to its page by Application and ID, to its template by Application and
 * TemplateID, and to its control links through CmsControls, keyed by its own primary key. On top
 * of that it serves the page members: sorted controls, staged versions and history, and rewriter
 * services. Staged remembers a staged row it created in an open transaction, and DeleteObject
 * removes links, unused controls and staged versions in the deleting transaction.
 */
namespace Telerik.Cms.Data
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;

	using Nolics.ORMapper.Base;

	using Telerik.Utilities;
	using Telerik.Web;

	/// <summary>
	/// One language version of a page or a template: the published content (template, master page,
	/// theme, controls) and its status. <see cref="CmsPageContent"/> and
	/// <see cref="CmsTemplateContent"/> extend it.
	/// </summary>
	[DataSource]
	[NObject(TableName = "sf_PageContentBase")]
	public class PageContentBase : IPage, IPageContent, IPageBase, IOdbEventDelete, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		#region Persistent data

		/// <summary>
		/// Set through the ref arguments of the OdbClassHelper calls in load, create, attach, join
		/// and leave.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		private string _fld__Application;
		private string _org__Application;
		private int _fld__LangID;
		private int _org__LangID;
		private Guid _fld__ID;
		private Guid _org__ID;
		/// <summary>
		/// Cached target of the page link. It is dropped with Unresolve when Application or ID
		/// changes, is reloaded or is undone.
		/// </summary>
		private LinkToValue<PageBase> _fld__Page;
		private int _fld__Version;
		private int _org__Version;
		private string _fld__MasterPage;
		private string _org__MasterPage;
		private string _fld__Theme;
		private string _org__Theme;
		private Guid _fld__TemplateID;
		private Guid _org__TemplateID;
		/// <summary>
		/// Cached target of the template link. It is dropped when Application or TemplateID
		/// changes, is reloaded or is undone.
		/// </summary>
		private LinkToValue<PageTemplate> _fld__Template;
		private bool _fld__ContainsUrlSrvc;
		private bool _org__ContainsUrlSrvc;
		private int _fld__UrlServicesHash;
		private int _org__UrlServicesHash;
		private PageStatus _fld__Status;
		private PageStatus _org__Status;
		private int _fld__WorkflowStatus;
		private int _org__WorkflowStatus;
		private DateTime _fld__DateCreated;
		private DateTime _org__DateCreated;
		private DateTime _fld__DateModified;
		private DateTime _org__DateModified;
		private string _fld__LastModifier;
		private string _org__LastModifier;
		private DateTime _fld__Stamp;
		private DateTime _org__Stamp;
		private string _fld__ItemType;
		private string _org__ItemType;
		/// <summary>
		/// Created on first use by CmsControls or CmsControls_static, and replaced with a fresh,
		/// empty one on every load.
		/// </summary>
		private Relation__CmsControls _fld__CmsControls;

		/// <summary>
		/// The staged row this object created and has not seen committed yet: queries read only
		/// stored rows, so until then it is found here.
		/// </summary>
		private StagedPage createdStaged;

		public PageContentBase()
		{
			OdbClassHelper.ContructClass(this);
		}

		OdbDataProvider IOdbView.Provider
		{
			get { return nn_provider; }
		}

		ObDataCache IOdbView.Cache
		{
			get { return nn_cache; }
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get { return nn_state; }
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get { return nn_transaction; }
		}

		/// <summary>
		/// The transaction this language version is enlisted in, or null.
		/// </summary>
		protected Transaction CurrentTransaction
		{
			// Reads the same field as the explicit IOdbClass.CurrentTransaction, for use by
			// subclasses.
			get { return nn_transaction; }
		}

		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		[StringValue(Length = 50)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set
			{
				// Application, LangID, ID and ItemType go through CheckCPAssign; the other columns
				// use CheckAssign.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				// Application is part of both links, so both cached targets are dropped.
				_fld__Page.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Page));
				_fld__Template.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Template));
			}
		}

		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
		[IntegerValue]
		public virtual int LangID
		{
			get { return _fld__LangID; }
			set
			{
				// No link uses LangID, so no cached target is dropped here.
				OdbClassHelper.CheckCPAssign(this, "LangID", _fld__LangID, value);
				_fld__LangID = value;
				FirePropertyChanged("LangID");
			}
		}

		/// <summary>
		/// The ID of the page this is a language version of (not generated here).
		/// </summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 2)]
		[GuidValue]
		public virtual Guid ID
		{
			get { return _fld__ID; }
			set
			{
				// ID belongs to the page link but not to the template link, so only the page is
				// dropped.
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
				_fld__Page.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Page));
			}
		}

		[LinkTo(LinkFields = "Application,ID", Indexed = true)]
		public virtual PageBase Page
		{
			get
			{
				// Either part unset means no page. LangID plays no part because a page is keyed by
				// Application and ID alone.
				if (_fld__Application == null || _fld__ID == Guid.Empty)
				{
					_fld__Page.ResolveNull();
				}
				else
				{
					_fld__Page.Resolve(new PageBase.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ID), this);
				}
				return _fld__Page.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Page", _fld__Page, value);
				if (value == null)
				{
					// Application becomes null here, which also empties the template link, because
					// its getter checks Application too and the Application setter drops the
					// cached template.
					Application = null;
					ID = Guid.Empty;
					return;
				}
				// The page's key lists Application first and ID second.
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				Application = (string)keys[0];
				ID = (Guid)keys[1];
			}
		}

		/// <summary>
		/// The published version number.
		/// </summary>
		[IntegerValue]
		public virtual int Version
		{
			get { return _fld__Version; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Version", _fld__Version, value);
				_fld__Version = value;
				FirePropertyChanged("Version");
			}
		}

		[StringValue(Length = 256)]
		public virtual string MasterPage
		{
			get { return _fld__MasterPage; }
			set
			{
				OdbClassHelper.CheckAssign(this, "MasterPage", _fld__MasterPage, value);
				_fld__MasterPage = value;
				FirePropertyChanged("MasterPage");
			}
		}

		[StringValue(Length = 50)]
		public virtual string Theme
		{
			get { return _fld__Theme; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Theme", _fld__Theme, value);
				_fld__Theme = value;
				FirePropertyChanged("Theme");
			}
		}

		[GuidValue]
		public virtual Guid TemplateID
		{
			get { return _fld__TemplateID; }
			set
			{
				OdbClassHelper.CheckAssign(this, "TemplateID", _fld__TemplateID, value);
				_fld__TemplateID = value;
				FirePropertyChanged("TemplateID");
				_fld__Template.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Template));
			}
		}

		[LinkTo(LinkFields = "Application,TemplateID", Indexed = true, Constraint = ConstraintModes.None)]
		public virtual PageTemplate Template
		{
			get
			{
				if (_fld__Application == null || _fld__TemplateID == Guid.Empty)
				{
					_fld__Template.ResolveNull();
				}
				else
				{
					// A template is looked up with PageBase.PrimaryKey, the same two-part key as a
					// page, built from Application and TemplateID.
					_fld__Template.Resolve(new PageBase.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__TemplateID), this);
				}
				return _fld__Template.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Template", _fld__Template, value);
				// Application is part of this record's primary key, so only TemplateID follows
				// the template.
				if (value == null)
				{
					TemplateID = Guid.Empty;
					return;
				}
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				// For example, with Application "A" and a template keyed ("B", t), TemplateID
				// becomes t and the getter then looks up ("A", t).
				if (Application == null)
				{
					Application = (string)keys[0];
				}
				TemplateID = (Guid)keys[1];
			}
		}

		/// <summary>
		/// True when a control of this version has a URL rewriter service.
		/// </summary>
		[BooleanValue]
		public virtual bool ContainsUrlSrvc
		{
			get { return _fld__ContainsUrlSrvc; }
			set
			{
				OdbClassHelper.CheckAssign(this, "ContainsUrlSrvc", _fld__ContainsUrlSrvc, value);
				_fld__ContainsUrlSrvc = value;
				FirePropertyChanged("ContainsUrlSrvc");
			}
		}

		/// <summary>
		/// Hash of the joined rewriter service type names of the controls; 0 when there are none.
		/// </summary>
		[IntegerValue]
		public virtual int UrlServicesHash
		{
			get { return _fld__UrlServicesHash; }
			set
			{
				OdbClassHelper.CheckAssign(this, "UrlServicesHash", _fld__UrlServicesHash, value);
				_fld__UrlServicesHash = value;
				FirePropertyChanged("UrlServicesHash");
			}
		}

		/// <summary>
		/// Stored as its integer value; 0 is <see cref="PageStatus.New"/>.
		/// </summary>
		[EnumValue]
		public virtual PageStatus Status
		{
			get { return _fld__Status; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Status", _fld__Status, value);
				_fld__Status = value;
				FirePropertyChanged("Status");
			}
		}

		/// <summary>
		/// 0 is none, 1 awaiting approval, 5 published; otherwise an approval status value.
		/// </summary>
		[IntegerValue]
		public virtual int WorkflowStatus
		{
			get { return _fld__WorkflowStatus; }
			set
			{
				OdbClassHelper.CheckAssign(this, "WorkflowStatus", _fld__WorkflowStatus, value);
				_fld__WorkflowStatus = value;
				FirePropertyChanged("WorkflowStatus");
			}
		}

		/// <summary>
		/// Set when the version is created, unless already given.
		/// </summary>
		public virtual DateTime DateCreated
		{
			get { return _fld__DateCreated; }
			set
			{
				OdbClassHelper.CheckAssign(this, "DateCreated", _fld__DateCreated, value);
				_fld__DateCreated = value;
				FirePropertyChanged("DateCreated");
			}
		}

		/// <summary>
		/// Written by the callers that change the version (save, publish, import).
		/// </summary>
		public virtual DateTime DateModified
		{
			get { return _fld__DateModified; }
			set
			{
				OdbClassHelper.CheckAssign(this, "DateModified", _fld__DateModified, value);
				_fld__DateModified = value;
				FirePropertyChanged("DateModified");
			}
		}

		[StringValue(Length = 50)]
		public virtual string LastModifier
		{
			get { return _fld__LastModifier; }
			set
			{
				OdbClassHelper.CheckAssign(this, "LastModifier", _fld__LastModifier, value);
				_fld__LastModifier = value;
				FirePropertyChanged("LastModifier");
			}
		}

		[UtcModifiedValue]
		public virtual DateTime Stamp
		{
			get { return _fld__Stamp; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Stamp", _fld__Stamp, value);
				_fld__Stamp = value;
				FirePropertyChanged("Stamp");
			}
		}

		[StringValue(Length = 64), NControlProperty(NControlPropertyTypes.PageType)]
		public virtual string ItemType
		{
			get { return _fld__ItemType; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ItemType", _fld__ItemType, value);
				_fld__ItemType = value;
				FirePropertyChanged("ItemType");
			}
		}

		[RelationTo(Transient = true, ChildLinkProperty = "Page")]
		public virtual Relation__CmsControls CmsControls
		{
			get
			{
				// The relation is built once, with CmsWebControlLink's link property "Page" and
				// not marked as loaded.
				if (_fld__CmsControls == null)
				{
					_fld__CmsControls = new Relation__CmsControls(this, "Page", false);
				}
				// Every read refreshes the relation with the CmsWebControlLink.FK__Page built from
				// this primary key, which works because both keys list Application, LangID and ID
				// in the same order. CmsControls_static returns the same relation without
				// refreshing it.
				_fld__CmsControls.DoAutoRefresh(new CmsWebControlLink.FK__Page(((IOdbClass)this).GetPrimaryKey()));
				return _fld__CmsControls;
			}
		}

		public virtual Relation__CmsControls CmsControls_static
		{
			get
			{
				// Used where the relation was just refreshed through CmsControls or is being
				// filled by a group load.
				if (_fld__CmsControls == null)
				{
					_fld__CmsControls = new Relation__CmsControls(this, "Page", false);
				}
				return _fld__CmsControls;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

		ObKey IOdbClass.GetPrimaryKey()
		{
			// Any unset part, including LangID 0, gives the null key from DBNull.Value.
			if (_fld__Application == null || _fld__LangID == 0 || _fld__ID == Guid.Empty)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			return new PrimaryKey(nn_provider, _fld__Application, _fld__LangID, _fld__ID);
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Each column is read with false for the current field and true for its original.
			// Dates go through DateTimeFromDS and the enum through EnumValueAttribute.
			_fld__Application = (string)serInfo.GetValue("Application", false);
			_org__Application = (string)serInfo.GetValue("Application", true);
			_fld__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", false));
			_org__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", true));
			_fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			_org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			_fld__Page.Unresolve();
			_fld__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", false));
			_org__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", true));
			_fld__MasterPage = (string)serInfo.GetValue("MasterPage", false);
			_org__MasterPage = (string)serInfo.GetValue("MasterPage", true);
			_fld__Theme = (string)serInfo.GetValue("Theme", false);
			_org__Theme = (string)serInfo.GetValue("Theme", true);
			_fld__TemplateID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("TemplateID", false));
			_org__TemplateID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("TemplateID", true));
			_fld__Template.Unresolve();
			_fld__ContainsUrlSrvc = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("ContainsUrlSrvc", false));
			_org__ContainsUrlSrvc = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("ContainsUrlSrvc", true));
			_fld__UrlServicesHash = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("UrlServicesHash", false));
			_org__UrlServicesHash = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("UrlServicesHash", true));
			_fld__Status = (PageStatus)EnumValueAttribute.ValueFromDS(serInfo.GetValue("Status", false));
			_org__Status = (PageStatus)EnumValueAttribute.ValueFromDS(serInfo.GetValue("Status", true));
			_fld__WorkflowStatus = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("WorkflowStatus", false));
			_org__WorkflowStatus = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("WorkflowStatus", true));
			_fld__DateCreated = DateTimeFromDS(serInfo.GetValue("DateCreated", false));
			_org__DateCreated = DateTimeFromDS(serInfo.GetValue("DateCreated", true));
			_fld__DateModified = DateTimeFromDS(serInfo.GetValue("DateModified", false));
			_org__DateModified = DateTimeFromDS(serInfo.GetValue("DateModified", true));
			_fld__LastModifier = (string)serInfo.GetValue("LastModifier", false);
			_org__LastModifier = (string)serInfo.GetValue("LastModifier", true);
			_fld__Stamp = UtcModifiedValueAttribute.ValueFromDS(serInfo.GetValue("Stamp", false));
			_org__Stamp = UtcModifiedValueAttribute.ValueFromDS(serInfo.GetValue("Stamp", true));
			_fld__ItemType = (string)serInfo.GetValue("ItemType", false);
			_org__ItemType = (string)serInfo.GetValue("ItemType", true);
			// The relation is recreated empty on load and filled afterwards.
			_fld__CmsControls = new Relation__CmsControls(this, "Page", false);
			// A reloaded object forgets any staged row it created before, so Staged then relies on
			// its query alone.
			createdStaged = null;
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// The control links are loaded into the freshly created relation first, keyed by the
			// same foreign key CmsControls refreshes with. After that, the page and template links
			// are preloaded when LoadedInGroup allows.
			CmsControls_static.LoadRelation2(loader, new CmsWebControlLink.FK__Page(((IOdbClass)this).GetPrimaryKey()), null);
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(Page);
			}
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(Template);
			}
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("LangID", this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_org__LangID), typeof(int));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(Guid));
			serInfo.SetValue("Version", this, IntegerValueAttribute.ValueToDS(_fld__Version), IntegerValueAttribute.ValueToDS(_org__Version), typeof(int));
			serInfo.SetValue("MasterPage", this, _fld__MasterPage, _org__MasterPage, typeof(string));
			serInfo.SetValue("Theme", this, _fld__Theme, _org__Theme, typeof(string));
			serInfo.SetValue("TemplateID", this, GuidValueAttribute.ValueToDS(_fld__TemplateID), GuidValueAttribute.ValueToDS(_org__TemplateID), typeof(Guid));
			serInfo.SetValue("ContainsUrlSrvc", this, BooleanValueAttribute.SaveAsBool(_fld__ContainsUrlSrvc), BooleanValueAttribute.SaveAsBool(_org__ContainsUrlSrvc), typeof(bool));
			serInfo.SetValue("UrlServicesHash", this, IntegerValueAttribute.ValueToDS(_fld__UrlServicesHash), IntegerValueAttribute.ValueToDS(_org__UrlServicesHash), typeof(int));
			// Status is written as its integer value, both current and original.
			serInfo.SetValue("Status", this, (int)_fld__Status, (int)_org__Status, typeof(int));
			serInfo.SetValue("WorkflowStatus", this, IntegerValueAttribute.ValueToDS(_fld__WorkflowStatus), IntegerValueAttribute.ValueToDS(_org__WorkflowStatus), typeof(int));
			// DateTime.MinValue is written as a database null, and DateTimeFromDS reads a null
			// back as MinValue, so an unset date survives a save and reload unchanged.
			serInfo.SetValue("DateCreated", this, DateTimeToDS(_fld__DateCreated), DateTimeToDS(_org__DateCreated), typeof(DateTime));
			serInfo.SetValue("DateModified", this, DateTimeToDS(_fld__DateModified), DateTimeToDS(_org__DateModified), typeof(DateTime));
			serInfo.SetValue("LastModifier", this, _fld__LastModifier, _org__LastModifier, typeof(string));
			serInfo.SetValue("Stamp", this, UtcModifiedValueAttribute.ValueToDS(_fld__Stamp), UtcModifiedValueAttribute.ValueToDS(_org__Stamp), typeof(DateTime));
			serInfo.SetValue("ItemType", this, _fld__ItemType, _org__ItemType, typeof(string));
		}

		/// <summary>
		/// A database null (or no value) reads as <see cref="DateTime.MinValue"/>.
		/// </summary>
		private static DateTime DateTimeFromDS(object value)
		{
			if (value == null || value is DBNull)
			{
				return DateTime.MinValue;
			}
			return Convert.ToDateTime(value);
		}

		/// <summary>
		/// <see cref="DateTime.MinValue"/> is stored as a database null.
		/// </summary>
		private static object DateTimeToDS(DateTime value)
		{
			if (value == DateTime.MinValue)
			{
				return DBNull.Value;
			}
			return value;
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// The ID is the page's ID and is never generated here. The creation date and the
			// discriminator are filled in when the caller left them empty.
			if (_fld__DateCreated == DateTime.MinValue)
			{
				// Uses local time from DateTime.Now. A DateCreated that is already set is kept.
				_fld__DateCreated = DateTime.Now;
			}
			if (_fld__ItemType == null)
			{
				// Takes the runtime type name, so a subclass instance stores its own class name
				// rather than PageContentBase.
				_fld__ItemType = GetType().Name;
			}
			// The defaults filled in above become originals too, before the helper creates the
			// object.
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		public virtual void Delete()
		{
			// nn_DeleteObject runs before DeleteClass marks the object deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
			// Reading CmsControls refreshes the relation first; CheckDelete then gets the foreign
			// key the links use and the name of their link property.
			CmsControls.CheckDelete(new CmsWebControlLink.FK__Page(((IOdbClass)this).GetPrimaryKey()), "Page");
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			// A null passes. The limits are 50, 256, 50, 50 and 64, as declared on the columns, so
			// a 257-character MasterPage throws LengthException.
			if (Application != null && Application.Length > 50)
			{
				throw new LengthException("Application", 50);
			}
			if (MasterPage != null && MasterPage.Length > 256)
			{
				throw new LengthException("MasterPage", 256);
			}
			if (Theme != null && Theme.Length > 50)
			{
				throw new LengthException("Theme", 50);
			}
			if (LastModifier != null && LastModifier.Length > 50)
			{
				throw new LengthException("LastModifier", 50);
			}
			if (ItemType != null && ItemType.Length > 64)
			{
				throw new LengthException("ItemType", 64);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// The helper settles transaction and state first, and then the fields follow the
			// outcome.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
			{
				nn_undo();
				return;
			}
			nn_committed();
		}

		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__LangID = _org__LangID;
			_fld__ID = _org__ID;
			// The restored key fields may point elsewhere, so the cached page and template are
			// dropped.
			_fld__Page.Unresolve();
			_fld__Version = _org__Version;
			_fld__MasterPage = _org__MasterPage;
			_fld__Theme = _org__Theme;
			_fld__TemplateID = _org__TemplateID;
			_fld__Template.Unresolve();
			_fld__ContainsUrlSrvc = _org__ContainsUrlSrvc;
			_fld__UrlServicesHash = _org__UrlServicesHash;
			_fld__Status = _org__Status;
			_fld__WorkflowStatus = _org__WorkflowStatus;
			_fld__DateCreated = _org__DateCreated;
			_fld__DateModified = _org__DateModified;
			_fld__LastModifier = _org__LastModifier;
			_fld__Stamp = _org__Stamp;
			_fld__ItemType = _org__ItemType;
			// A staged row created in the undone transaction is gone with it.
			createdStaged = null;
		}

		protected virtual void nn_committed()
		{
			// createdStaged is left as it is on commit; Staged clears it once the row has left the
			// Created state.
			_org__Application = _fld__Application;
			_org__LangID = _fld__LangID;
			_org__ID = _fld__ID;
			_org__Version = _fld__Version;
			_org__MasterPage = _fld__MasterPage;
			_org__Theme = _fld__Theme;
			_org__TemplateID = _fld__TemplateID;
			_org__ContainsUrlSrvc = _fld__ContainsUrlSrvc;
			_org__UrlServicesHash = _fld__UrlServicesHash;
			_org__Status = _fld__Status;
			_org__WorkflowStatus = _fld__WorkflowStatus;
			_org__DateCreated = _fld__DateCreated;
			_org__DateModified = _fld__DateModified;
			_org__LastModifier = _fld__LastModifier;
			_org__Stamp = _fld__Stamp;
			_org__ItemType = _fld__ItemType;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Index 0 is the page link and index 1 the template link.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Returns the same keys as the type-based overload below: index 0 gives FK__Page,
			// index 1 gives FK__Template, and any other index gives null.
			if (index == 0)
			{
				if (_fld__Application == null || _fld__ID == Guid.Empty)
				{
					return new FK__Page(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Page(((IOdbView)this).Provider, _fld__Application, _fld__ID);
			}
			if (index == 1)
			{
				if (_fld__Application == null || _fld__TemplateID == Guid.Empty)
				{
					return new FK__Template(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Template(((IOdbView)this).Provider, _fld__Application, _fld__TemplateID);
			}
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Page))
			{
				if (_fld__Application == null || _fld__ID == Guid.Empty)
				{
					return new FK__Page(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Page(((IOdbView)this).Provider, _fld__Application, _fld__ID);
			}
			if (keyType == typeof(FK__Template))
			{
				if (_fld__Application == null || _fld__TemplateID == Guid.Empty)
				{
					return new FK__Template(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Template(((IOdbView)this).Provider, _fld__Application, _fld__TemplateID);
			}
			return null;
		}

		#endregion

		#region Page members

		/// <summary>
		/// The name of the owning page; it is not stored with the language version.
		/// </summary>
		public string Name
		{
			get
			{
				// The read resolves the page link, so a version without Application or ID has a
				// null Name.
				PageBase page = Page;
				return page != null ? page.Name : null;
			}
		}

		public CmsProvider CmsProvider
		{
			// Always DefaultProvider.Current, whatever provider this object was loaded through.
			get { return DefaultProvider.Current; }
		}

		/// <summary>
		/// The header controls, which belong to the owning page and not to a language version.
		/// </summary>
		public IList HeaderControls
		{
			get
			{
				PageBase page = Page;
				// Without a page, a new empty list is returned on each read, so items added to it
				// are not kept.
				return page != null ? ((IPage)page).HeaderControls : new ArrayList();
			}
		}

		IList IPage.HeaderControls
		{
			get { return HeaderControls; }
		}

		bool IPage.ContainsUrlSrvc
		{
			get { return ContainsUrlSrvc; }
		}

		IPageTemplate IPageContent.Template
		{
			get { return Template; }
			// The value must be a PageTemplate or null. Null clears TemplateID, and any other
			// IPageTemplate fails the cast.
			set { Template = (PageTemplate)value; }
		}

		/// <summary>
		/// The published controls sorted by ordinal, each carrying the container and ordinal of its
		/// link.
		/// </summary>
		public IList<ICmsWebControl> Controls
		{
			get
			{
				// Reading CmsControls refreshes the relation and sizes the list; the loop then
				// uses the refreshed static relation.
				IList<ICmsWebControl> list = new List<ICmsWebControl>(CmsControls.Count);

				// The sort is done in place on the relation itself, so its order stays ascending
				// by Ordinal afterwards.
				CmsControls_static.Sort("Ordinal", ListSortDirection.Ascending);
				foreach (CmsWebControlLink link in CmsControls_static)
				{
					CmsWebControl ctrl = link.Control;
					if (ctrl == null)
					{
						// A link whose control cannot be resolved is skipped, so the list can be
						// shorter than the relation.
						continue;
					}
					// The link's placement is written onto the control object itself, so a control
					// placed by several links carries the values of the one read last.
					ctrl.Ordinal = link.Ordinal;
					ctrl.ContainerID = link.ContainerID;
					list.Add(ctrl);
				}

				return list;
			}
		}

		/// <summary>
		/// The newest staged version of this language version. It is joined to this object's
		/// transaction when it has none. When there is none yet, it is created (with a copy of the
		/// published content) in this object's transaction, or in a transaction of its own that is
		/// committed at once.
		/// </summary>
		public IStagedPage Staged
		{
			get
			{
				// Without a complete key there is nothing to look up or create, so null is
				// returned and no row is made.
				if (_fld__Application == null || _fld__LangID == 0 || _fld__ID == Guid.Empty)
				{
					return null;
				}

				StagedPage result = null;

				// The query filters by LangID and PageID, and the first row it returns is taken.
				GetPageStaged query = new GetPageStaged();
				query.Provider = nn_provider;
				query.LangID = LangID;
				query.PageID = ID;
				query.LoadAll();
				if (query.Count > 0)
				{
					result = query[0];
				}

				// A row created here and not yet committed is invisible to the query.
				StagedPage created = createdStaged;
				if (created != null)
				{
					// An uncommitted row still in the Created state wins when nothing was found or
					// when its Version is higher, for example staged Version 4 over a stored 3.
					OdbObjectStates state = ((IOdbClass)created).CurrentState;
					if (state == OdbObjectStates.Created)
					{
						if (result == null || created.Version > result.Version)
						{
							result = created;
						}
					}
					else
					{
						// Once the row has left the Created state it is forgotten, and the query
						// is left to find it.
						createdStaged = null;
					}
				}

				if (result == null)
				{
					// The staged number starts from the published one: Version 3 gives 3, and
					// Version 0 gives 1.
					result = new StagedPage();
					result.Parent = this;
					// Version 0 would give the staged row a null key.
					result.Version = Math.Max(Version, 1);

					Transaction tran = nn_transaction;
					// When this object has no transaction, one is created just for the new row.
					bool ownTransaction = tran == null;
					if (ownTransaction)
					{
						tran = new Transaction();
					}

					// The row is created in the transaction before StagedPage.Copy fills it from
					// this version.
					tran.Create(result, nn_provider);
					StagedPage.Copy(this, result);

					if (ownTransaction)
					{
						// Once committed, the row is visible to later queries, so createdStaged
						// stays unset.
						tran.Commit();
					}
					else
					{
						// Kept so that later reads in the same transaction find the row the query
						// cannot see yet.
						createdStaged = result;
					}
				}
				else if (nn_transaction != null && ((IOdbClass)result).CurrentTransaction == null)
				{
					// Publishing goes through the staged row's transaction.
					nn_transaction.Join(result);
				}

				return result;
			}
		}

		/// <summary>
		/// The staged version with the given number, or null. It is joined to this object's
		/// transaction when it has none.
		/// </summary>
		public IStagedPage GetVersion(int version)
		{
			// The probe carries only the key parts LangID, ID and Version. It is handed to
			// LoadByPrimaryKey together with ObDataCache.Current rather than this object's cache.
			StagedPage temp = new StagedPage();
			temp.LangID = LangID;
			temp.ID = ID;
			temp.Version = version;

			StagedPage result = OdbClass.LoadByPrimaryKey(temp, nn_provider, ObDataCache.Current) as StagedPage;
			// A row already in a transaction is left in it; a free one joins this object's
			// transaction, as in Staged.
			if (result != null && nn_transaction != null && ((IOdbClass)result).CurrentTransaction == null)
			{
				nn_transaction.Join(result);
			}
			return result;
		}

		/// <summary>
		/// All staged versions, newest first.
		/// </summary>
		public IList<IStagedPage> GetAllHistory()
		{
			// Filtered by LangID and PageID; Application is not set on the query.
			GetPageHistory query = new GetPageHistory();
			query.Provider = nn_provider;
			query.LangID = LangID;
			query.PageID = ID;
			query.LoadAll();

			// Each row is added as an IStagedPage in the order the query returns it.
			List<IStagedPage> result = new List<IStagedPage>(query.Count);
			foreach (StagedPage item in query)
			{
				result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// A page of the staged versions, newest first: at most <paramref name="maxRows"/> of them
		/// from row <paramref name="from"/> on. <paramref name="totalRows"/> is the number of all
		/// versions.
		/// </summary>
		public IList<IStagedPage> GetHistory(int from, int maxRows, out int totalRows)
		{
			IList<IStagedPage> all = GetAllHistory();
			// totalRows counts all versions before paging.
			totalRows = all.Count;

			if (from < 0)
			{
				// A negative start is read as 0.
				from = 0;
			}
			// A negative maxRows takes every row from the start. For example, 12 versions with
			// from 10 and maxRows 5 give to = min(12, 15) = 12, so rows 10 and 11 come back and
			// totalRows is 12; a start of 12 or more returns an empty list.
			int to = maxRows < 0 ? all.Count : Math.Min(all.Count, from + maxRows);

			List<IStagedPage> result = new List<IStagedPage>();
			for (int i = from; i < to; i++)
			{
				result.Add(all[i]);
			}
			return result;
		}

		/// <summary>
		/// The types of the URL rewriter services of the published controls; an empty array when
		/// there are none. Controls that cannot be loaded are left out.
		/// </summary>
		public Type[] GetRewriterServices()
		{
			List<Type> result = new List<Type>();

			// The loop bound reads CmsControls, which refreshes the relation on each test, while
			// the body indexes CmsControls_static.
			for (int i = 0; i < CmsControls.Count; i++)
			{
				CmsWebControl ctrl = CmsControls_static[i].Control;
				if (ctrl == null)
				{
					continue;
				}

				// FileNotFoundException and ControlNotResolvedException only skip this control;
				// any other exception leaves the method.
				try
				{
					Type serviceType = null;

					// A rewriter container is loaded and asked for its service. A null answer
					// leaves serviceType null, so the attribute path below is tried.
					if (typeof(IUrlRewriterContainer).IsAssignableFrom(ctrl.ControlType))
					{
						IUrlRewriterService service = ((IUrlRewriterContainer)ctrl.LoadControl()).GetUrlRewriterService();
						if (service != null)
						{
							serviceType = service.GetType();
						}
					}

					if (serviceType == null)
					{
						// The first UrlRewriterServiceAttribute with a non-empty ServiceType
						// decides; its name is resolved with ResolveType, passing false.
						foreach (Attribute attribute in TypeDescriptor.GetAttributes(ctrl.ControlType))
						{
							UrlRewriterServiceAttribute rewriter = attribute as UrlRewriterServiceAttribute;
							if (rewriter != null && !String.IsNullOrEmpty(rewriter.ServiceType))
							{
								serviceType = TypeResolutionService.ResolveType(rewriter.ServiceType, false);
								break;
							}
						}
					}

					// Duplicates are dropped, so two controls with the same service give one
					// entry.
					if (serviceType != null && !result.Contains(serviceType))
					{
						result.Add(serviceType);
					}
				}
				catch (FileNotFoundException)
				{
					// The control is not deployed; it has no service.
				}
				catch (ControlNotResolvedException)
				{
					// The control cannot be resolved; it has no service.
				}
			}

			return result.ToArray();
		}

		#endregion

		#region IOdbEventDelete Members

		/// <summary>
		/// Deleting a language version deletes its control links (and the controls nothing else
		/// uses) and all its staged versions in the same transaction.
		/// </summary>
		public virtual void DeleteObject()
		{
			// Without a transaction nothing is deleted, because every delete below joins this
			// transaction.
			Transaction tran = nn_transaction;
			if (tran == null)
			{
				return;
			}

			// Reading CmsControls refreshes the relation before the count is taken.
			if (CmsControls.Count > 0)
			{
				// The links are copied to a list first, so the loop walks a fixed list while each
				// link is deleted.
				List<CmsWebControlLink> links = new List<CmsWebControlLink>(CmsControls_static);
				foreach (CmsWebControlLink link in links)
				{
					CmsWebControl ctrl = link.Control;
					// A control is deleted along with its link when it has fewer than two
					// published links and no staged links. A control also placed on another page
					// has PageLinks.Count 2 and survives, losing only this link.
					if (ctrl != null && ctrl.PageLinks.Count < 2 && ctrl.StagedLinks.Count == 0)
					{
						// Each object joins the transaction before Delete, so all removals commit
						// or roll back together.
						tran.Join(ctrl);
						ctrl.Delete();
					}
					tran.Join(link);
					link.Delete();
				}
			}

			foreach (IStagedPage item in GetAllHistory())
			{
				StagedPage staged = (StagedPage)item;
				// The history query does not filter by Application, so staged rows of another
				// application are skipped here, while rows with no Application are deleted.
				if (staged.Application != null && staged.Application != Application)
				{
					continue;
				}
				tran.Join(staged);
				staged.Delete();
			}
			// Any remembered created row is forgotten along with the version.
			createdStaged = null;
		}

		#endregion

		#region Keys and relations

		/// <summary>
		/// The parts are held in the order Application, LangID, ID, which is the order
		/// CmsWebControlLink.FK__Page reads by position when it is built from this key.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private int f__LangID;
			private Guid f__ID;

			public PrimaryKey(OdbDataProvider _provider, string p__Application, int p__LangID, Guid p__ID)
				: base(_provider)
			{
				f__Application = p__Application;
				f__LangID = p__LangID;
				f__ID = p__ID;
			}

			public PrimaryKey(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__LangID = (int)keys[1];
				f__ID = (Guid)keys[2];
			}

			public PrimaryKey(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// The argument is cast to PrimaryKey, so only keys of this class can be compared.
				PrimaryKey other = (PrimaryKey)key;
				return f__Application == other.f__Application && f__LangID == other.f__LangID && f__ID == other.f__ID;
			}

			protected override int KeysHash()
			{
				// The part hashes are folded pairwise with AddHash, starting with Application.
				return AddHash(AddHash(f__Application.GetHashCode(), f__LangID.GetHashCode()), f__ID.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] keys = new object[3];
				keys[0] = f__Application;
				keys[1] = f__LangID;
				keys[2] = f__ID;
				return keys;
			}
		}

		/// <summary>
		/// Typed relation holding the CmsWebControlLink rows of one language version.
		/// </summary>
		public class Relation__CmsControls : Relation<CmsWebControlLink>
		{
			public Relation__CmsControls(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{
			}
		}

		/// <summary>
		/// The key of the owning page: Application and ID.
		/// </summary>
		public class FK__Page : ObKey
		{
			private string f__Application;
			private Guid f__ID;

			public FK__Page(OdbDataProvider _provider, string p__Application, Guid p__ID)
				: base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
			}

			/// <summary>
			/// Reads Application then ID by position, the order in which the Page setter reads a
			/// page's key.
			/// </summary>
			public FK__Page(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
			}

			public FK__Page(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				FK__Page other = (FK__Page)key;
				return f__Application == other.f__Application && f__ID == other.f__ID;
			}

			protected override int KeysHash()
			{
				return AddHash(f__Application.GetHashCode(), f__ID.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] keys = new object[2];
				keys[0] = f__Application;
				keys[1] = f__ID;
				return keys;
			}
		}

		/// <summary>
		/// The key of the template: Application and TemplateID.
		/// </summary>
		public class FK__Template : ObKey
		{
			private string f__Application;
			private Guid f__TemplateID;

			public FK__Template(OdbDataProvider _provider, string p__Application, Guid p__TemplateID)
				: base(_provider)
			{
				f__Application = p__Application;
				f__TemplateID = p__TemplateID;
			}

			public FK__Template(ObKey key)
				: base(key)
			{
				// Reads Application then TemplateID by position, matching the order Keys returns.
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__TemplateID = (Guid)keys[1];
			}

			public FK__Template(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				FK__Template other = (FK__Template)key;
				return f__Application == other.f__Application && f__TemplateID == other.f__TemplateID;
			}

			protected override int KeysHash()
			{
				return AddHash(f__Application.GetHashCode(), f__TemplateID.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] keys = new object[2];
				keys[0] = f__Application;
				keys[1] = f__TemplateID;
				return keys;
			}
		}

		#endregion
	}
}

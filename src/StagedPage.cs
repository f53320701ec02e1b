/*
 * Persists one staged (draft) version of a page's content row, keyed by language, ID and version,
 * with links to its published parent content and its template, and keeps the ordered controls
 * placed in the page's containers. Each persisted value has a current and an original copy:
 * setters change the current value and raise PropertyChanged, nn_committed copies current into
 * original on create and on a committed leave, and nn_undo restores the originals. Editing runs
 * check-out, modify, check-in: CheckOut locks the row for the current user, possibly creating a
 * newer version, and makes sure a transaction exists. The control methods need that transaction
 * and commit it. CheckIn either starts a workflow or calls Publish, which copies the staged
 * controls onto the published parent. The static Copy overloads move template, master page, theme
 * and controls between staged and published objects under one shared lock.
 */
namespace Telerik.Cms.Data
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Text;

	using System.Web.UI;

	using Nolics.ORMapper.Base;

	using Telerik.Cms.Configuration;
	using Telerik.Cms.Exceptions;
	using Telerik.Cms.Resources;
	using Telerik.DataAccess.CustomTypes;
	using Telerik.Localization;
	using Telerik.Security;
	using Telerik.Web;
	using Telerik.Workflow;

	using Messages = Resources.Messages;

	[DataSource]
	[NObject(TableName="sf_StagedPageContent")]
	public class StagedPage : IOdbClass, IOdbView, INotifyPropertyChanged, IStagedPage, IPageContent, IPageBase, IOdbEventDelete, IOdbEventVerify
	{
		#region Persistent data

		/// <summary>
		/// Provider, cache, transaction and state are written only by the OdbClassHelper calls that
		/// take them by ref (load, create, attach, join, leave, delete, undelete); the explicit
		/// interface members expose them read-only.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		/// <summary>
		/// Each persisted value has a _fld__ current value and an _org__ value holding the last
		/// loaded or committed one; nn_SaveDSData hands both to the serializer and nn_undo copies
		/// _org__ back into _fld__.
		/// </summary>
		private int _fld__LangID;
		private int _org__LangID;
		private Guid _fld__ID;
		private Guid _org__ID;
		private int _fld__Version;
		private int _org__Version;
		private string _fld__MasterPage;
		private string _org__MasterPage;
		private string _fld__Theme;
		private string _org__Theme;
		private string _fld__Modifier;
		private string _org__Modifier;
		private DateTime _fld__Stamp;
		private DateTime _org__Stamp;
		private bool _fld__Locked;
		private bool _org__Locked;
		/// <summary>
		/// Created lazily by CmsControls or CmsControls_static and recreated on every load; it has
		/// no _org__ pair, so nn_undo does not restore it.
		/// </summary>
		private Relation__CmsControls _fld__CmsControls;
		private string _fld__Application;
		private string _org__Application;
		/// <summary>
		/// Cached Parent link; the setters of Application, LangID and ID unresolve it, so the next
		/// read of Parent resolves it from the new key fields.
		/// </summary>
		private LinkToValue<PageContentBase> _fld__Parent;
		private Guid _fld__TemplateID;
		private Guid _org__TemplateID;
		/// <summary>
		/// Cached Template link; it depends on Application and TemplateID, whose setters unresolve
		/// it.
		/// </summary>
		private LinkToValue<PageTemplate> _fld__Template;
		private PropertyChangedEventHandler propertyChanged;

		public StagedPage()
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
		/// First part of the (LangID, ID, Version) primary key read by GetPrimaryKey. Key columns
		/// are checked with CheckCPAssign and the others with CheckAssign. LangID is also a Parent
		/// link field, so the setter unresolves Parent and refreshes the FK__Parent key after
		/// raising the change event.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		[IntegerValue]
		public virtual int LangID
		{
			get { return _fld__LangID; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "LangID", _fld__LangID, value);
				_fld__LangID = value;
				FirePropertyChanged("LangID");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}

		/// <summary>
		/// Second key part and the last Parent link field; the setter does the same link
		/// invalidation as LangID.
		/// </summary>
		[GuidValue]
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
		public virtual Guid ID
		{
			get { return _fld__ID; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}

		/// <summary>
		/// Third key part, not part of the Parent link, so no link is touched. CheckOut and Publish
		/// compare it with the parent's staged Version to decide whether a newer version is needed.
		/// </summary>
		[IntegerValue]
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 2)]
		public virtual int Version
		{
			get { return _fld__Version; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Version", _fld__Version, value);
				_fld__Version = value;
				FirePropertyChanged("Version");
			}
		}

		/// <summary>
		/// The 256-character limit is enforced only at commit, in nn_verifyData, not by this
		/// setter.
		/// </summary>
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

		[StringValue(Length = 50)]
		public virtual string Modifier
		{
			get { return _fld__Modifier; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Modifier", _fld__Modifier, value);
				_fld__Modifier = value;
				FirePropertyChanged("Modifier");
			}
		}

		/// <summary>
		/// Exposed to callers as DateModified.
		/// </summary>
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

		/// <summary>
		/// The check-out flag; together with Modifier it identifies who holds the lock, as checked
		/// by CheckOut.
		/// </summary>
		[BooleanValue]
		public virtual bool Locked
		{
			get { return _fld__Locked; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Locked", _fld__Locked, value);
				_fld__Locked = value;
				FirePropertyChanged("Locked");
			}
		}

		/// <summary>
		/// Every read runs DoAutoRefresh with a FK__Page built from the current primary key. Code
		/// below reads CmsControls once, for example through Count, and then indexes
		/// CmsControls_static so the refresh is not repeated for each element.
		/// </summary>
		[RelationTo(Transient = true, ChildLinkProperty = "Page")]
		public virtual Relation__CmsControls CmsControls
		{
			get
			{
				if (_fld__CmsControls == null)
				{
					_fld__CmsControls = new Relation__CmsControls(this, "Page", false);
				}
				_fld__CmsControls.DoAutoRefresh(new StagedControlLink.FK__Page(((IOdbClass)this).GetPrimaryKey()));
				return _fld__CmsControls;
			}
		}

		/// <summary>
		/// Same lazily created relation as CmsControls but without the refresh; it holds whatever
		/// the last refresh or load put there.
		/// </summary>
		public virtual Relation__CmsControls CmsControls_static
		{
			get
			{
				if (_fld__CmsControls == null)
				{
					_fld__CmsControls = new Relation__CmsControls(this, "Page", false);
				}
				return _fld__CmsControls;
			}
		}

		/// <summary>
		/// Application is a link field of both Parent and Template, so the setter invalidates both
		/// links and refreshes both foreign keys.
		/// </summary>
		[StringValue(Length = 50)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
				_fld__Template.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Template));
			}
		}

		/// <summary>
		/// Reading resolves to null when any link field is unset (Application null, LangID 0 or ID
		/// empty) and otherwise looks the parent up through PageContentBase.PrimaryKey. Setting
		/// copies the value's key parts in the order Application, LangID, ID, and each of those
		/// setters invalidates the link. Assigning null clears all three fields, and clearing
		/// Application also unlinks Template.
		/// </summary>
		[LinkTo(LinkFields = "Application,LangID,ID", Indexed = true, Constraint = ConstraintModes.None)]
		public virtual PageContentBase Parent
		{
			get
			{
				if (_fld__Application == null || _fld__LangID == 0 || _fld__ID == Guid.Empty)
				{
					_fld__Parent.ResolveNull();
				}
				else
				{
					_fld__Parent.Resolve(new PageContentBase.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__LangID, _fld__ID), this);
				}
				return _fld__Parent.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				if (value == null)
				{
					Application = null;
					LangID = 0;
					ID = Guid.Empty;
					return;
				}
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				Application = (string)keys[0];
				LangID = (int)keys[1];
				ID = (Guid)keys[2];
			}
		}

		/// <summary>
		/// Changing the template ID invalidates only the Template link, since Parent does not use
		/// it.
		/// </summary>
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

		/// <summary>
		/// Reading resolves to null when Application is null or TemplateID is empty. Setting takes
		/// Application and TemplateID from the template's two-part key. Assigning null clears
		/// Application as well, which also leaves Parent resolving to null.
		/// </summary>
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
					_fld__Template.Resolve(new PageBase.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__TemplateID), this);
				}
				return _fld__Template.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Template", _fld__Template, value);
				if (value == null)
				{
					Application = null;
					TemplateID = Guid.Empty;
					return;
				}
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				Application = (string)keys[0];
				TemplateID = (Guid)keys[1];
			}
		}

		/// <summary>
		/// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
		/// calls do not lose handlers.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { propertyChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { propertyChanged -= value; }
		}

		/// <summary>
		/// Called by every setter right after the backing field is written and before any link is
		/// invalidated.
		/// </summary>
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(propertyChanged, this, propertyName);
		}

		/// <summary>
		/// A row gets a usable key only when all three parts are set. Example: LangID 1033 with a
		/// real ID but Version 0 yields the DBNull key, which is why CheckOut assigns Version to a
		/// new copy before creating it.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey()
		{
			if (_fld__LangID == 0 || _fld__ID == Guid.Empty || _fld__Version == 0)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			return new PrimaryKey(nn_provider, _fld__LangID, _fld__ID, _fld__Version);
		}

		/// <summary>
		/// Fields are filled between BeginLoadClass and EndLoadClass; the latter sets state,
		/// transaction, provider and cache by ref, and its result is returned as the loaded view.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Each column is read twice: GetValue with false gives the current value and with true the
		/// original, so _fld__ and _org__ may differ after a load. Links are unresolved and the
		/// controls relation is recreated so nothing cached from an earlier load survives.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", false));
			_org__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", true));
			_fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			_org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			_fld__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", false));
			_org__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", true));
			_fld__MasterPage = (string)serInfo.GetValue("MasterPage", false);
			_org__MasterPage = (string)serInfo.GetValue("MasterPage", true);
			_fld__Theme = (string)serInfo.GetValue("Theme", false);
			_org__Theme = (string)serInfo.GetValue("Theme", true);
			_fld__Modifier = (string)serInfo.GetValue("Modifier", false);
			_org__Modifier = (string)serInfo.GetValue("Modifier", true);
			_fld__Stamp = UtcModifiedValueAttribute.ValueFromDS(serInfo.GetValue("Stamp", false));
			_org__Stamp = UtcModifiedValueAttribute.ValueFromDS(serInfo.GetValue("Stamp", true));
			_fld__Locked = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Locked", false));
			_org__Locked = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Locked", true));
			_fld__CmsControls = new Relation__CmsControls(this, "Page", false);
			_fld__Application = (string)serInfo.GetValue("Application", false);
			_org__Application = (string)serInfo.GetValue("Application", true);
			_fld__Parent.Unresolve();
			_fld__TemplateID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("TemplateID", false));
			_org__TemplateID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("TemplateID", true));
			_fld__Template.Unresolve();
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		/// <summary>
		/// Runs after a group load. The controls relation is filled from the loader using this
		/// row's FK__Page, then Parent and Template are read, which resolves them, and preloaded
		/// when LoadedInGroup reports true.
		/// </summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			CmsControls_static.LoadRelation2(loader, new StagedControlLink.FK__Page(((IOdbClass)this).GetPrimaryKey()), null);
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(Parent);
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

		/// <summary>
		/// Writes current and original values for every scalar column; the booleans go through
		/// SaveAsBool. Controls are not written here because each StagedControlLink is its own
		/// persisted object.
		/// </summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("LangID", this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_org__LangID), typeof(int));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(Guid));
			serInfo.SetValue("Version", this, IntegerValueAttribute.ValueToDS(_fld__Version), IntegerValueAttribute.ValueToDS(_org__Version), typeof(int));
			serInfo.SetValue("MasterPage", this, _fld__MasterPage, _org__MasterPage, typeof(string));
			serInfo.SetValue("Theme", this, _fld__Theme, _org__Theme, typeof(string));
			serInfo.SetValue("Modifier", this, _fld__Modifier, _org__Modifier, typeof(string));
			serInfo.SetValue("Stamp", this, UtcModifiedValueAttribute.ValueToDS(_fld__Stamp), UtcModifiedValueAttribute.ValueToDS(_org__Stamp), typeof(DateTime));
			serInfo.SetValue("Locked", this, BooleanValueAttribute.SaveAsBool(_fld__Locked), BooleanValueAttribute.SaveAsBool(_org__Locked), typeof(bool));
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("TemplateID", this, GuidValueAttribute.ValueToDS(_fld__TemplateID), GuidValueAttribute.ValueToDS(_org__TemplateID), typeof(Guid));
		}

		/// <summary>
		/// nn_committed runs first so the originals equal the values about to be inserted, then the
		/// helper registers the object with the transaction, provider and cache.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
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

		/// <summary>
		/// The controls relation is checked before the helper changes the state to deleted.
		/// </summary>
		public virtual void Delete()
		{
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
			// Uses a CmsControls read, so the relation is refreshed for the current key before
			// CheckDelete runs with the same FK__Page and link name.
			CmsControls.CheckDelete(new StagedControlLink.FK__Page(((IOdbClass)this).GetPrimaryKey()), "Page");
		}

		/// <summary>
		/// Runs the helper's attribute checks first, then the explicit length checks.
		/// </summary>
		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		/// <summary>
		/// Limits match the StringValue attributes: 256 for MasterPage and 50 for Theme, Modifier
		/// and Application. Null strings pass. Example: a 51-character Theme throws
		/// LengthException("Theme", 50) at commit, although the setter accepted it.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			if (MasterPage != null && MasterPage.Length > 256)
			{
				throw new LengthException("MasterPage", 256);
			}
			if (Theme != null && Theme.Length > 50)
			{
				throw new LengthException("Theme", 50);
			}
			if (Modifier != null && Modifier.Length > 50)
			{
				throw new LengthException("Modifier", 50);
			}
			if (Application != null && Application.Length > 50)
			{
				throw new LengthException("Application", 50);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		/// <summary>
		/// The helper updates transaction and state first. Then undo restores the originals, while
		/// a normal leave makes the current values the new originals.
		/// </summary>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
			{
				nn_undo();
				return;
			}
			nn_committed();
		}

		/// <summary>
		/// Backing fields are written directly, so no PropertyChanged fires and no foreign key is
		/// refreshed; only the two link caches are dropped so they re-resolve from the restored
		/// fields.
		/// </summary>
		protected virtual void nn_undo()
		{
			_fld__LangID = _org__LangID;
			_fld__ID = _org__ID;
			_fld__Version = _org__Version;
			_fld__MasterPage = _org__MasterPage;
			_fld__Theme = _org__Theme;
			_fld__Modifier = _org__Modifier;
			_fld__Stamp = _org__Stamp;
			_fld__Locked = _org__Locked;
			_fld__Application = _org__Application;
			_fld__Parent.Unresolve();
			_fld__TemplateID = _org__TemplateID;
			_fld__Template.Unresolve();
		}

		/// <summary>
		/// Links and the controls relation are left as they are; only scalar originals are updated.
		/// </summary>
		protected virtual void nn_committed()
		{
			_org__LangID = _fld__LangID;
			_org__ID = _fld__ID;
			_org__Version = _fld__Version;
			_org__MasterPage = _fld__MasterPage;
			_org__Theme = _fld__Theme;
			_org__Modifier = _fld__Modifier;
			_org__Stamp = _fld__Stamp;
			_org__Locked = _fld__Locked;
			_org__Application = _fld__Application;
			_org__TemplateID = _fld__TemplateID;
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
		/// Index 0 is the Parent key and index 1 the Template key; any other index returns null. A
		/// DBNull key is returned when a link field is unset, using the same test as the link
		/// getters.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			if (index == 0)
			{
				if (_fld__Application == null || _fld__LangID == 0 || _fld__ID == Guid.Empty)
				{
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__LangID, _fld__ID);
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

		/// <summary>
		/// Same keys as the index overload, chosen by key type; an unknown type returns null.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Parent))
			{
				if (_fld__Application == null || _fld__LangID == 0 || _fld__ID == Guid.Empty)
				{
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__LangID, _fld__ID);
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

		#region Properties

		/// <summary>
		/// Gets the value indicating whether the page content is locked for editing.
		/// </summary>
		/// <value>
		/// <c>true</c> if the object is checked-out and cannot be modified; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// <para>
		/// Note that modification of properties of the page content object is not impossible, but should not be used
		/// as locking of pages is bsed on a gentlemen's agreement and pages may become unsynchronized when not used
		/// properly.
		/// </para>
		/// <para>
		/// Staggered page content objects are locked automatically. Outdated and published content objects
		/// do not need to be locked, as all modifying methods of the <see cref="PageContentBase"/> forward the method calls
		/// to their corresponding staggered object, which is then locked properly.
		/// </para>
		/// </remarks>
		public bool IsCheckedOut
		{
			// Reads only Locked; the owner of the lock is in Modifier.
			get { return Locked; }
		}

		public CmsProvider CmsProvider
		{
			// Always the current default provider. CheckIn, UndoCheckOut and SetTemplate read the
			// parent's provider instead.
			get { return DefaultProvider.Current; }
		}

		#endregion

		#region IStaggedPage Members

		/// <summary>
		/// Checks-out the object. A versioned copy of the object is created if page history is applicable.
		/// </summary>
		/// <returns>The checked-out <see cref="StagedPage"/> object.</returns>
		/// <exception cref="InvalidOperationException">No transaction is in effect when creating a new version.</exception>
		public IStagedPage CheckOut()
		{
			// Whether a new version row is created depends on the default provider's
			// AllowPageHistory setting.
			return CheckOut(CmsProvider.AllowPageHistory);
		}

		/// <summary>
		/// Checks-out the object and optionally creates a versioned copy of the object.
		/// </summary>
		/// <param name="increaseVersion">A value indicating whether to increase version.</param>
		/// <returns>The checked-out <see cref="StagedPage"/> object.</returns>
		/// <exception cref="InvalidOperationException">No transaction is in effect when creating a new version.</exception>
		/// <remarks>No transaction will be in effect after the normal execution of this method.</remarks>
		private IStagedPage CheckOut(bool increaseVersion)
		{
			// The lock owner is compared with the current user name ignoring case, so the same
			// user may check out again.
			string userName = UserManager.GetCurrentUserName();

			StagedPage result = this;

			if (Locked && !Modifier.Equals(userName, StringComparison.OrdinalIgnoreCase))
			{
				throw new PageLockedException(Modifier);
			}

			// Locking happens only when the row is unlocked and not newer than the parent's staged
			// version. Example: this Version 3 with staged Version 3 proceeds; this Version 4 with
			// staged Version 3 skips straight to the transaction check.
			if (!Locked && Parent != null && ((IPageContent)Parent.Staged).Version >= Version)
			{
				// Creating a copy and locking both need an open transaction.
				if (((IOdbClass)this).CurrentTransaction == null)
				{
					throw new InvalidOperationException(Messages.E0003);
				}

				// With history, the copy gets the same parent (setting Application, LangID and ID)
				// and Version staged+1, for example 3 becomes 4. Both are set before Create so the
				// key is complete, and the content is copied after Create so the copy's controls
				// join that transaction.
				if (increaseVersion)
				{
					result = new StagedPage();
					result.Parent = Parent;
					result.Version = ((IPageContent)Parent.Staged).Version + 1;
					((IOdbClass)this).CurrentTransaction.Create(result, ((IOdbView)this).Provider);
					Copy(this, result);
				}

				// The lock goes on the returned object: the new copy when one was made, otherwise
				// this row.
				result.Modifier = userName;
				result.Locked = true;

				// The lock and any new copy are committed now only when this row is exactly the
				// parent's staged version; for an older row they stay in the open transaction.
				if (((IPageContent)Parent.Staged).Version == Version)
				{
					((IOdbClass)this).CurrentTransaction.Commit(false);
				}
			}

			// Makes sure the returned object is in a transaction, creating and joining a new one
			// if needed, so callers can go straight on to the control methods, which throw without
			// one.
			if (((IOdbClass)result).CurrentTransaction == null)
			{
				Transaction tran = new Transaction();
				tran.Join(result);
			}

			return result;
		}

		/// <summary>
		/// Checks-in the object.
		/// </summary>
		/// <remarks>No transaction will be in effect after the execution of this method.</remarks>
		public void CheckIn()
		{
			// Unlocking goes through the setter, so it is part of the pending transaction and is
			// saved by whichever commit follows.
			Locked = false;

			PageContentBase published = Parent;

			// With a CmsPageContent parent whose provider allows workflow, a fresh Guid names a
			// new workflow. The parent is joined to this transaction if it has none, receives the
			// workflow ID and status 1, and everything commits. Templates, or pages without
			// workflow, are published at once.
			if (published is CmsPageContent && ((CmsPageContent)published).CmsProvider.AllowPageWorkflow)
			{
				Guid id = Guid.NewGuid();
				StartWorkflow(id);
				if (((IOdbClass)published).CurrentTransaction == null)
				{
					((IOdbClass)this).CurrentTransaction.Join(published);
				}
				((CmsPageContent)published).WorkflowID = id;
				((CmsPageContent)published).WorkflowStatus = 1;
				((IOdbClass)this).CurrentTransaction.Commit();
			}
			else
			{
				Publish();
			}
		}

		/// <summary>
		/// Reverts the object to the published version and undoes modifications by checking in the object.
		/// </summary>
		/// <remarks>No transaction will be in effect after the execution of this method.</remarks>
		public void UndoCheckOut()
		{
			// Does nothing when the row is not locked or has no parent.
			if (Locked && Parent != null)
			{
				if (((IOdbClass)this).CurrentTransaction == null)
				{
					throw new InvalidOperationException(Messages.E0003);
				}

				// With history this version row is removed; without it the published content is
				// copied back over this row. Either way the lock is cleared and the transaction
				// committed.
				if (Parent.CmsProvider.AllowPageHistory)
				{
					Delete();
				}
				else
				{
					Copy(Parent, this);
				}

				Locked = false;
				((IOdbClass)this).CurrentTransaction.Commit();
			}
		}

		#endregion

		#region IVersionedPage Members

		/// <summary>
		/// Rolls back modification to the last published version of the object and checks it in.
		/// </summary>
		/// <exception cref="InvalidOperationException">No transaction is in effect.</exception>
		/// <remarks>No transaction will be in effect after the execution of this method.</remarks>
		public void Rollback()
		{
			// Deleting history rows and checking in need an open transaction.
			if (((IOdbClass)this).CurrentTransaction == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			// History entries are joined and deleted in list order until the first one whose
			// Version equals this row's. That entry and all later ones remain, and if none
			// matches, every listed entry is deleted. Each entry is cast to StagedPage.
			IList<IStagedPage> pages = Parent.GetAllHistory();

			if (pages.Count > 0)
			{
				foreach (StagedPage page in pages)
				{
					if (page.Version == Version)
					{
						break;
					}

					((IOdbClass)this).CurrentTransaction.Join(page);
					page.Delete();
				}
			}

			CheckIn();
		}

		#endregion

		#region IPageContent Members

		internal void Publish()
		{
			// The Executing event fires before any change; a handler that sets Cancel ends
			// publishing with nothing committed.
			ExecutingEventArgs executingArgs = new ExecutingEventArgs("Publish", Parent);
			CmsManager.RaiseExecuting(CmsProvider, executingArgs);
			if (executingArgs.Cancel)
			{
				return;
			}

			IOdbClass staged = this;
			IOdbClass published = Parent;
			// Parent must share this transaction: it leaves any other transaction and is then
			// joined to this one if it has none.
			if (published.CurrentTransaction != null && published.CurrentTransaction != staged.CurrentTransaction)
			{
				published.CurrentTransaction.Leave(published);
			}
			if (published.CurrentTransaction == null)
			{
				staged.CurrentTransaction.Join(Parent);
			}

			// The published parent receives this row's template, master page, theme and a fresh
			// copy of its controls.
			Copy(this, Parent);
			// If the parent's staged row is not deleted and is newer than this row, both parent
			// and this row jump past it. Example: this 2 with staged 4 gives both Version 5; this
			// 4 with staged 4 gives the parent Version 4.
			if (((IOdbClass)Parent.Staged).CurrentState != OdbObjectStates.Deleted && Version < ((IPageContent)Parent.Staged).Version)
			{
				Parent.Version = Version = ((IPageContent)Parent.Staged).Version + 1;
			}
			else
			{
				Parent.Version = Version;
			}

			bool newPage = false;
			// The modification date uses local time, and the parent's last modifier is the user
			// who held the lock. Workflow status is set to 5.
			Parent.DateModified = DateTime.Now;
			Parent.LastModifier = Modifier;
			Parent.WorkflowStatus = 5;
			Type typeOfPage;
			
			// Only page content moves from New to Visible, flags a first publish and clears the
			// workflow ID; templates are reported with the IPageTemplate type.
			if (Parent is CmsPageContent)
			{
				if (Parent.Status == PageStatus.New)
				{
					Parent.Status = PageStatus.Visible;
					newPage = true;
				}
				((CmsPageContent)Parent).WorkflowID = Guid.Empty;
				typeOfPage = typeof(ICmsPage);
			}
			else
			{
				typeOfPage = typeof(IPageTemplate);
			}
			
			// The Executed events are raised only after this commit returns, so an exception from
			// Commit skips them.
			staged.CurrentTransaction.Commit();

			CmsManager.RaiseExecuted(CmsProvider,
			                         new ExecutedEventArgs("Publish", Parent.ID, typeOfPage, Parent));

			// A first publish also raises PublishNew after the normal Publish event.
			if (newPage)
			{
				CmsManager.RaiseExecuted(CmsProvider,
				                         new ExecutedEventArgs("PublishNew", Parent.ID, typeOfPage, Parent));
			}
		}

		#region CmsControls manipulation

		/// <summary>
		/// CmsControls.Count counts controls in every container. The ordinal overload clamps it to
		/// the container's size, so the control lands at the end of the container.
		/// </summary>
		public void AddControl(string containerId, Type type, string controlId)
		{
			AddControl(containerId, type, CmsControls.Count, controlId);
		}

		/// <summary>
		/// A null type is ignored without error. The new control's ID is set on its loaded instance
		/// only when one is given, and the control is created in the transaction before it is
		/// linked.
		/// </summary>
		public void AddControl(string containerId, Type type, int ordinal, string controlId)
		{
			if (type == null)
			{
				return;
			}

			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			CmsWebControl ctrl = new CmsWebControl(type);
			if (!String.IsNullOrEmpty(controlId))
			{
				ctrl.LoadControl().ID = controlId;
			}

			tran.Create(ctrl, ((IOdbView)this).Provider);

			AddControl(containerId, ctrl, ordinal);
		}

		/// <summary>
		/// The cast keeps the null typed as a string, selecting the overload that takes a name and
		/// a Control.
		/// </summary>
		public void AddControl(string containerId, Control control)
		{
			AddControl(containerId, (string)null, control);
		}

		/// <summary>
		/// Appends at the end of the container, in the same way as the type-based overload.
		/// </summary>
		public void AddControl(string containerId, string url, string controlId)
		{
			AddControl(containerId, url, CmsControls.Count, controlId);
		}

		/// <summary>
		/// Builds the control from a URL; otherwise it follows the same steps as the type-based
		/// overload, except that it does not check for null.
		/// </summary>
		public void AddControl(string containerId, string url, int ordinal, string controlId)
		{
			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			CmsWebControl ctrl = new CmsWebControl(url);
			if (!String.IsNullOrEmpty(controlId))
			{
				ctrl.LoadControl().ID = controlId;
			}

			tran.Create(ctrl, ((IOdbView)this).Provider);

			AddControl(containerId, ctrl, ordinal);
		}

		/// <summary>
		/// The name is set after the control is created in the transaction, and the control is
		/// appended at the end of the container.
		/// </summary>
		public void AddControl(string containerId, string name, Control control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			CmsWebControl ctrl = new CmsWebControl(control);

			tran.Create(ctrl, ((IOdbView)this).Provider);

			ctrl.Name = name;
			AddControl(containerId, ctrl);
		}

		/// <summary>
		/// Adds a <see cref="Web.CmsWebControl"/> object to the specified container.
		/// </summary>
		/// <param name="containerId">The ID of the container to which to add the control.</param>
		/// <param name="cmsControl">The control to add.</param>
		/// <exception cref="InvalidOperationException">Transaction is not in effect.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="containerId"/> or <paramref name="cmsControl"/> is null.</exception>
		public void AddControl(string containerId, ICmsWebControl cmsControl)
		{
			// Passes the page-wide control count, which the next overload clamps to the
			// container's count.
			AddControl(containerId, cmsControl, CmsControls.Count);
		}

		/// <summary>
		/// Ordinals within the container are clamped to 0..count. Existing links before the
		/// insertion point keep their index and later ones shift by one. Example: A0 B1 C2 with
		/// ordinal 1 gives A0 B2 C3 and the new link at 1. The control must be a CmsWebControl, or
		/// the cast below throws.
		/// </summary>
		public void AddControl(string containerId, ICmsWebControl cmsControl, int ordinal)
		{
			if (String.IsNullOrEmpty(containerId))
			{
				throw new ArgumentNullException("containerId");
			}
			if (cmsControl == null)
			{
				throw new ArgumentNullException("cmsControl");
			}

			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			List<StagedControlLink> ctrls = GetControlsForContainer(containerId);

			if (ordinal > ctrls.Count)
			{
				ordinal = ctrls.Count;
			}
			if (ordinal < 0)
			{
				ordinal = 0;
			}

			// Reorder all controls after add
			for (int i = 0; i < ctrls.Count; i++)
			{
				StagedControlLink item = ctrls[i];

				tran.Join(item);

				if (i < ordinal)
				{
					item.Ordinal = i;
				}
				else
				{
					item.Ordinal = i + 1;
				}
			}

			StagedControlLink link = new StagedControlLink();
			link.Page = this;
			link.Control = (CmsWebControl)cmsControl;
			link.ContainerID = containerId;
			link.Ordinal = ordinal;

			tran.Create(link, ((IOdbView)this).Provider);
			tran.Commit();
		}

		/// <summary>
		/// Moves by the control's ID.
		/// </summary>
		public void MoveControl(ICmsWebControl control, string containerId, int ordinal)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			MoveControl(control.ID, containerId, ordinal);
		}

		/// <summary>
		/// Needs an open transaction. An ID not linked to this page throws ArgumentException from
		/// GetLinkForControl.
		/// </summary>
		public void MoveControl(Guid id, string containerId, int ordinal)
		{
			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			StagedControlLink link = GetLinkForControl(id);

			// When moving within one container the list still holds the moved link, so the clamp
			// allows one past the last slot; ordering is kept, only a gap may remain.
			List<StagedControlLink> ctrls = GetControlsForContainer(containerId);

			if (ordinal > ctrls.Count)
			{
				ordinal = ctrls.Count;
			}
			if (ordinal < 0)
			{
				ordinal = 0;
			}

			tran.Join(link);
			link.Ordinal = ordinal;

			string oldContainerId = link.ContainerID;
			// In the same container the moved link is taken out of the list so it is not
			// renumbered. Otherwise its container changes and the target list never contained it.
			if (oldContainerId.Equals(containerId))
			{
				ctrls.Remove(link);
			}
			else
			{
				link.ContainerID = containerId;
			}

			// Reorder all controls including the added
			for (int i = 0; i < ctrls.Count; i++)
			{
				StagedControlLink item = ctrls[i];

				tran.Join(item);

				if (i < ordinal)
				{
					item.Ordinal = i;
				}
				else
				{
					item.Ordinal = i + 1;
				}
			}

			// Reorder all controls after remove
			if (!oldContainerId.Equals(containerId))
			{
				// Re-read after the container change, so the moved link is excluded and the old
				// container is renumbered 0..n-1 without gaps.
				ctrls = GetControlsForContainer(oldContainerId);

				for (int i = 0; i < ctrls.Count; i++)
				{
					StagedControlLink item = ctrls[i];

					tran.Join(item);
					item.Ordinal = i;
				}
			}

			tran.Commit();
		}

		/// <summary>
		/// Removes the specified Control from the collection of controls associated with this page.
		/// </summary>
		/// <param name="control">The control to remove</param>
		/// <exception cref="InvalidOperationException">Transaction is not in effect.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="control"/> is <c>null</c>.</exception>
		public void RemoveControl(ICmsWebControl control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			RemoveControl(control.ID);
		}

		/// <summary>
		/// Removes the control with the specified ID from the collection of controls associated with this page.
		/// </summary>
		/// <param name="id">The ID of the control to remove.</param>
		/// <exception cref="InvalidOperationException">Transaction is not in effect.</exception>
		public void RemoveControl(Guid id)
		{
			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				throw new InvalidOperationException(Messages.E0003);
			}

			StagedControlLink link = GetLinkForControl(id);

			// If the control is used in multiple staged pages
			// and/or is also used in a published page only remove the link
			if (link.Control.PageLinks.Count > 0 || link.Control.StagedLinks.Count > 1)
			{
				tran.Join(link);
				link.Delete();
			}
			else
			{
				tran.Join(link.Control);
				link.Control.Delete();
			}

			// The removed link is dropped from the list before renumbering so the remaining links
			// get 0..n-1. Example: A0 B1 C2 removing B gives A0 C1.
			List<StagedControlLink> ctrls = GetControlsForContainer(link.ContainerID);

			ctrls.Remove(link);
			for (int i = 0; i < ctrls.Count; i++)
			{
				StagedControlLink item = ctrls[i];

				tran.Join(item);
				item.Ordinal = i;
			}

			tran.Commit();
		}

		#endregion

		public void SetTemplate(Guid templateId, string theme)
		{
			// Only page content with a non-empty template ID switches template. An unknown ID
			// returns before the theme is set and before anything is committed.
			if (Parent is CmsPageContent && templateId != Guid.Empty)
			{
				PageTemplate template = (PageTemplate)Parent.Page.CmsProvider.GetPage(templateId, false);
				if (template == null)
				{
					return;
				}
				TemplateID = template.ID;
				MasterPage = template.MasterPage;
			}

			// The theme is always applied. Commit uses the current transaction, so this method is
			// meant to run on a checked-out row.
			Theme = theme;
			((IOdbClass)this).CurrentTransaction.Commit(false);
		}

		public void CopyFromLanguage(int langID)
		{
			// Only pages whose parent page is a CmsPage can copy from another language; anything
			// else is ignored.
			CmsPage page = Parent.Page as CmsPage;
			if (page == null)
			{
				return;
			}

			// Content for the default culture is looked up under the invariant culture's LCID.
			if (langID == LocalizationManager.DefaultCulture.LCID)
			{
				langID = CultureInfo.InvariantCulture.LCID;
			}

			IPageContent content;
			// A language with no version leaves this row unchanged; otherwise its staged content
			// replaces this row's content and the transaction commits.
			if (page.LanguageVersions.TryGetValue(langID, out content))
			{
				Copy((StagedPage)((PageContentBase)content).Staged, this);
				((IOdbClass)this).CurrentTransaction.Commit();
			}
		}

		#endregion

		#region Class implementation

		#region Control management

		/// <summary>
		/// Retrieves a list of controls in the specified container sorted by their ordinal.
		/// </summary>
		/// <param name="containerId">The ID of the container.</param>
		/// <returns>A list of control sorted by ordinal matching the specified container.</returns>
		private List<StagedControlLink> GetControlsForContainer(string containerId)
		{
			// The relation is refreshed once through CmsControls, then sorted in place by Ordinal,
			// which also changes the order seen by other readers. ContainerID is matched with
			// case-sensitive String.Equals. An empty relation yields an empty list.
			List<StagedControlLink> result = new List<StagedControlLink>();

			if (CmsControls.Count > 0)
			{
				CmsControls_static.Sort("Ordinal", ListSortDirection.Ascending);
				for (int i = 0; i < CmsControls_static.Count; i++)
				{
					if (CmsControls_static[i].ContainerID.Equals(containerId))
					{
						result.Add(CmsControls_static[i]);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Retrieves the <see cref="StagedControlLink"/> for the control with the specified ID.
		/// </summary>
		/// <param name="id">The ID of the control.</param>
		/// <returns>A <see cref="StagedControlLink"/> linking the control with the staged page.</returns>
		/// <exception cref="ArgumentException">No control with the specified ID is associated witht the page.</exception>
		private StagedControlLink GetLinkForControl(Guid id)
		{
			// The loop condition reads CmsControls, so the relation is refreshed on each pass; the
			// first link whose ControlID matches is returned.
			for (int i = 0; i < CmsControls.Count; i++)
			{
				if (CmsControls_static[i].ControlID == id)
				{
					return CmsControls_static[i];
				}
			}

			throw new ArgumentException(Messages.InvalidControlId, "id");
		}

		private void StartWorkflow(Guid id)
		{
			// Any workflow already registered under this ID is terminated before the new one is
			// created. The type comes from the parent's provider, which must be a DefaultProvider,
			// and the ID is passed as the ItemId parameter.
			WorkflowRuntime.Instance.TerminateWorkflow(id);
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("ItemId", id);
			WorkflowInstance instance = WorkflowRuntime.Instance.CreateWorkflow(((DefaultProvider)((CmsPageContent)Parent).CmsProvider).PageWorkflowType, parameters, id);
			instance.Start();
		}

		#endregion

		#endregion


		#region ODBProxy Object Pending for regeneration

		#region IOdbEventDelete Members

		public void DeleteObject()
		{
			// Uses the current transaction, if any.
			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (CmsControls.Count > 0)
			{
				// Works on a snapshot because deleting links may change the live relation. A
				// control is deleted when no published page links it and at most this one staged
				// link uses it; otherwise only the link is deleted.
				List<StagedControlLink> links = new List<StagedControlLink>(CmsControls_static);
				foreach (StagedControlLink link in links)
				{
					if (link.Control.PageLinks.Count == 0 && link.Control.StagedLinks.Count < 2)
					{
						tran.Join(link.Control);
						link.Control.Delete();
					}
					else
					{
						tran.Join(link);
						link.Delete();
					}
				}
			}
		}

		#endregion

		#region IOdbEventVerify Members

		/// <summary>
		/// No extra checks; the length checks run in nn_verifyData during BeginCommit.
		/// </summary>
		public void VerifyObject()
		{
		}

		#endregion

		#endregion


		#region Utility functions

		/// <summary>
		/// Two sources are tried in turn. First, an instance implementing IUrlRewriterContainer
		/// whose service is not null gives the service class name. Second, the first
		/// UrlRewriterServiceAttribute on the control type gives its ServiceType. Otherwise the
		/// result is null. LoadControl may throw, which the publish copy catches.
		/// </summary>
		internal static string GetRewriterServiceType(CmsWebControl ctrl)
		{
			IUrlRewriterContainer container;
			IUrlRewriterService service;

			if (typeof(IUrlRewriterContainer).IsAssignableFrom(ctrl.ControlType))
			{
				container = (IUrlRewriterContainer)ctrl.LoadControl();
				service = container.GetUrlRewriterService();

				if (service != null)
				{
					return service.GetType().Name;
				}
			}

			System.ComponentModel.AttributeCollection atts = TypeDescriptor.GetAttributes(ctrl.ControlType);
			foreach (Attribute attribute in atts)
			{
				if (attribute is UrlRewriterServiceAttribute)
				{
					return ((UrlRewriterServiceAttribute)attribute).ServiceType;
				}
			}

			return null;
		}

		/// <summary>
		/// Same two tests as GetRewriterServiceType, returning a flag instead of the name; the two
		/// should stay in step.
		/// </summary>
		internal static bool HasRewriterService(CmsWebControl ctrl)
		{
			IUrlRewriterContainer container;
			IUrlRewriterService service;

			if (typeof(IUrlRewriterContainer).IsAssignableFrom(ctrl.ControlType))
			{
				container = (IUrlRewriterContainer)ctrl.LoadControl();
				service = container.GetUrlRewriterService();

				if (service != null)
				{
					return true;
				}
			}

			System.ComponentModel.AttributeCollection atts = TypeDescriptor.GetAttributes(ctrl.ControlType);
			foreach (Attribute attribute in atts)
			{
				if (attribute is UrlRewriterServiceAttribute)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Publish direction, copying staged content onto published content. All writes use the
		/// target's transaction, so the target must already be in one, as Publish ensures.
		/// </summary>
		internal static void Copy(StagedPage source, PageContentBase target)
		{
			Transaction tran;

			// The static syncRoot lock is shared by all three Copy overloads, so only one copy
			// runs at a time.
			lock (syncRoot)
			{
				tran = ((IOdbClass)target).CurrentTransaction;

				target.TemplateID = source.TemplateID;
				target.MasterPage = source.MasterPage;
				target.Theme = source.Theme;
				// Cleared first and set again at the end from what the copied controls report.
				target.ContainsUrlSrvc = false;

				if (target.CmsControls.Count > 0)
				{
					List<CmsWebControlLink> links = new List<CmsWebControlLink>(target.CmsControls_static);
					foreach (CmsWebControlLink link in links)
					{
						// Mirror of the staged rule: a control is deleted when at most this one
						// published link and no staged link use it; otherwise only the link goes.
						if (link.Control.PageLinks.Count < 2 && link.Control.StagedLinks.Count == 0)
						{
							tran.Join(link.Control);
							link.Control.Delete();
						}
						else
						{
							tran.Join(link);
							link.Delete();
						}
					}
				}
				StringBuilder sb = null;
				for (int i = 0; i < source.CmsControls.Count; i++)
				{
					StagedControlLink sourceLink = source.CmsControls_static[i];

					CmsWebControlLink link = new CmsWebControlLink();
					link.Page = target;

					// Each control is duplicated into the target transaction, so published and
					// staged rows never share a control; container and ordinal are kept.
					CmsWebControl c = sourceLink.Control.Copy(tran);
					link.Control = c;

					link.ContainerID = sourceLink.ContainerID;
					link.Ordinal = sourceLink.Ordinal;

					tran.Create(link, ((IOdbView)source).Provider);

					// A control that cannot be loaded is still copied, and only its rewriter
					// service is skipped.
					try
					{
						string serviceType = GetRewriterServiceType(c);
						if (!String.IsNullOrEmpty(serviceType))
						{
							if (sb == null)
							{
								sb = new StringBuilder();
							}
							sb.Append(serviceType);
						}
					}
					catch (FileNotFoundException)
					{
						// The page is trying to load a web control that does not exist in the file system. 
						// The database contains a reference to this page, but after a redeployment from a local build machine the controls are not loadable.
					}
					catch (ControlNotResolvedException)
					{
						// The control cannot be loaded, maybe it is missconfigured.
						// It will not have URL rewriter service.
					}
				}
				// The hash is taken over the service names joined in link order. Example: controls
				// reporting X and then Y give the hash of "XY".
				if (sb != null)
				{
					target.ContainsUrlSrvc = true;
					target.UrlServicesHash = sb.ToString().GetHashCode();
				}
				else
				{
					target.ContainsUrlSrvc = false;
					target.UrlServicesHash = 0;
				}
			}
		}

		/// <summary>
		/// Staged-to-staged copy, used by CheckOut for a new version and by CopyFromLanguage; it
		/// does not track URL rewriter services.
		/// </summary>
		internal static void Copy(StagedPage source, StagedPage target)
		{
			Transaction tran;

			lock (syncRoot)
			{
				tran = ((IOdbClass)target).CurrentTransaction;

				target.TemplateID = source.TemplateID;
				target.MasterPage = source.MasterPage;
				target.Theme = source.Theme;

				if (target.CmsControls.Count > 0)
				{
					List<StagedControlLink> links = new List<StagedControlLink>(target.CmsControls_static);
					foreach (StagedControlLink link in links)
					{
						// A control is deleted when no published page and at most this one staged
						// row use it; otherwise only the link goes.
						if (link.Control.PageLinks.Count == 0 && link.Control.StagedLinks.Count < 2)
						{
							tran.Join(link.Control);
							link.Control.Delete();
						}
						else
						{
							tran.Join(link);
							link.Delete();
						}
					}
				}
				for (int i = 0; i < source.CmsControls.Count; i++)
				{
					StagedControlLink sourceLink = source.CmsControls_static[i];

					StagedControlLink link = new StagedControlLink();
					link.Page = target;

					link.Control = sourceLink.Control.Copy(tran);

					link.ContainerID = sourceLink.ContainerID;
					link.Ordinal = sourceLink.Ordinal;

					tran.Create(link, ((IOdbView)source).Provider);
				}
			}
		}

		/// <summary>
		/// Published-to-staged copy, used by UndoCheckOut when history is off; the target's old
		/// controls are removed with the same rule as the staged copy.
		/// </summary>
		internal static void Copy(PageContentBase source, StagedPage target)
		{
			Transaction tran;

			lock (syncRoot)
			{
				tran = ((IOdbClass)target).CurrentTransaction;

				target.TemplateID = source.TemplateID;
				target.MasterPage = source.MasterPage;
				target.Theme = source.Theme;

				if (target.CmsControls.Count > 0)
				{
					List<StagedControlLink> links = new List<StagedControlLink>(target.CmsControls_static);
					foreach (StagedControlLink link in links)
					{
						if (link.Control.PageLinks.Count == 0 && link.Control.StagedLinks.Count < 2)
						{
							tran.Join(link.Control);
							link.Control.Delete();
						}
						else
						{
							tran.Join(link);
							link.Delete();
						}
					}
				}
				for (int i = 0; i < source.CmsControls.Count; i++)
				{
					CmsWebControlLink sourceLink = source.CmsControls_static[i];

					StagedControlLink link = new StagedControlLink();
					link.Page = target;

					// Published controls are duplicated into the target transaction, so the staged
					// row gets its own copies.
					link.Control = sourceLink.Control.Copy(tran);

					link.ContainerID = sourceLink.ContainerID;
					link.Ordinal = sourceLink.Ordinal;

					tran.Create(link, ((IOdbView)source).Provider);
				}
			}
		}

		#endregion

		#region Implementation of interface foreward properties

		IPageTemplate IPageContent.Template
		{
			get { return Template; }
			// Any IPageTemplate that is not a PageTemplate throws InvalidCastException on
			// assignment.
			set { Template = (PageTemplate)value; }
		}

		public IList<ICmsWebControl> Controls
		{
			get
			{
				// Builds a new list each time after sorting the relation by Ordinal. Each link's
				// ordinal and container are written onto its control, so callers can read
				// placement from the control alone.
				IList<ICmsWebControl> list = new List<ICmsWebControl>(CmsControls.Count);

				CmsControls_static.Sort("Ordinal", ListSortDirection.Ascending);
				foreach (StagedControlLink link in CmsControls_static)
				{
					CmsWebControl ctrl = link.Control;
					ctrl.Ordinal = link.Ordinal;
					ctrl.ContainerID = link.ContainerID;
					list.Add(ctrl);
				}

				return list;
			}
		}

		IPage IStagedPage.Parent
		{
			get { return Parent; }
		}

		public DateTime DateModified
		{
			// Reflects the row's UTC-modified Stamp column.
			get { return Stamp; }
		}

		#endregion

		/// <summary>
		/// Static, so it is shared by every StagedPage instance in the process.
		/// </summary>
		private static object syncRoot = new object();

		#region Keys and relations

		/// <summary>
		/// Key order is LangID, ID, Version, matching GetPrimaryKey and Keys(). The ObKey
		/// constructor casts positions 0 to 2 in that order, and the DBNull constructor makes the
		/// null key used when a part is unset.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private int f__LangID;
			private Guid f__ID;
			private int f__Version;

			public PrimaryKey(OdbDataProvider _provider, int p__LangID, Guid p__ID, int p__Version)
				: base(_provider)
			{
				f__LangID = p__LangID;
				f__ID = p__ID;
				f__Version = p__Version;
			}

			public PrimaryKey(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__LangID = (int)keys[0];
				f__ID = (Guid)keys[1];
				f__Version = (int)keys[2];
			}

			public PrimaryKey(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				PrimaryKey other = (PrimaryKey)key;
				return f__LangID == other.f__LangID && f__ID == other.f__ID && f__Version == other.f__Version;
			}

			protected override int KeysHash()
			{
				// Combines the three parts in key order.
				return AddHash(AddHash(f__LangID.GetHashCode(), f__ID.GetHashCode()), f__Version.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] keys = new object[3];
				keys[0] = f__LangID;
				keys[1] = f__ID;
				keys[2] = f__Version;
				return keys;
			}
		}

		/// <summary>
		/// Typed relation of StagedControlLink rows whose Page link points to this row.
		/// </summary>
		public class Relation__CmsControls : Relation<StagedControlLink>
		{
			public Relation__CmsControls(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{
			}
		}

		/// <summary>
		/// Field order is Application, LangID, ID, the same order the Parent setter reads from the
		/// parent's key and the Parent getter passes to PageContentBase.PrimaryKey.
		/// </summary>
		public class FK__Parent : ObKey
		{
			private string f__Application;
			private int f__LangID;
			private Guid f__ID;

			public FK__Parent(OdbDataProvider _provider, string p__Application, int p__LangID, Guid p__ID)
				: base(_provider)
			{
				f__Application = p__Application;
				f__LangID = p__LangID;
				f__ID = p__ID;
			}

			public FK__Parent(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__LangID = (int)keys[1];
				f__ID = (Guid)keys[2];
			}

			public FK__Parent(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				FK__Parent other = (FK__Parent)key;
				return f__Application == other.f__Application && f__LangID == other.f__LangID && f__ID == other.f__ID;
			}

			protected override int KeysHash()
			{
				// Application is hashed directly, so this is meant for keys built with a non-null
				// Application.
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
		/// Two-part key, Application then TemplateID, matching the order the Template setter reads
		/// from a template's key.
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

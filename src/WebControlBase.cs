/*
 * Stores a web control as a row keyed by a Guid, with a type name (or user control path), an item
 * type, and child HtmlAttribute and CmsControlProperty rows reached through two relations.
 * ControlType resolves the type lazily and caches it. LoadControl builds the instance once and
 * applies the stored attributes in ordinal order. Create writes the row and, when an instance is
 * cached, turns that instance's attributes into HtmlAttribute rows in the same transaction. Each
 * column keeps a current (_fld__) and an original (_org__) value: nn_committed copies current to
 * original, nn_undo copies back, and changing the type name clears the cached type and instance.
 */
namespace Telerik.Cms.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Web.Compilation;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using Nolics.ORMapper.Base;

	using Telerik.Utilities;

	using Messages = Resources.Messages;

	/// <summary>
	/// A control stored by type (or user control path), with its HTML attributes and its property
	/// values. <see cref="HeaderControl"/> and <see cref="CmsWebControl"/> extend it.
	/// </summary>
	[DataSource]
	[NObject(TableName = "sf_WebControlBase")]
	public class WebControlBase : IWebControlBase, IPropertiesContainer, IOdbEventDelete, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		#region Control

		/// <summary>
		/// The control instance built from (or given to) this object, once there is one.
		/// </summary>
		protected Control control;

		/// <summary>
		/// The resolved type of <see cref="TypeName"/>, once resolved.
		/// </summary>
		private Type controlType;

		/// <summary>
		/// Creates the object for a control of the given type.
		/// </summary>
		public WebControlBase(Type type)
			: this()
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			this.TypeName = type.AssemblyQualifiedName;
			// Assigned after TypeName, because the TypeName setter clears controlType; in this
			// order the known type is kept and no resolution is needed later.
			this.controlType = type;
		}

		/// <summary>
		/// Creates the object for the given control instance. Its state is stored with the object
		/// when the object is created.
		/// </summary>
		public WebControlBase(Control control)
			: this()
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.TypeName = control.GetType().AssemblyQualifiedName;
			this.controlType = control.GetType();
			// Must follow the TypeName assignment, whose setter clears control; assigned earlier,
			// the given instance would be lost and never saved by Create.
			this.control = control;
		}

		/// <summary>
		/// The type of the control: <see cref="TypeName"/> resolved, or the compiled user control
		/// for an .ascx path.
		/// </summary>
		/// <exception cref="ControlNotResolvedException">The type cannot be resolved.</exception>
		/// <exception cref="FileNotFoundException">A file the type needs is missing.</exception>
		public Type ControlType
		{
			get
			{
				// Only a successful result is cached, so after a failure every later access tries
				// to resolve again.
				if (this.controlType == null)
				{
					Type type;
					try
					{
						CmsWebControl cmsControl = this as CmsWebControl;
						// Only a CmsWebControl with IsAscx takes the BuildManager route; TypeName
						// then holds a virtual path rather than a type name.
						if (cmsControl != null && cmsControl.IsAscx)
						{
							type = BuildManager.GetCompiledType(this.TypeName);
						}
						else
						{
							type = TypeResolutionService.ResolveType(this.TypeName, true);
						}
					}
					catch (FileNotFoundException)
					{
						// A missing file passes through unwrapped, so callers can tell it apart
						// from an unresolvable type; every other failure is wrapped with the type
						// name in its message.
						throw;
					}
					catch (Exception ex)
					{
						throw new ControlNotResolvedException(string.Format(Messages.ControlNotResolvedMessage, this.TypeName), ex);
					}

					// A resolver that returns null instead of throwing is reported the same way as
					// a failure.
					if (type == null)
					{
						throw new ControlNotResolvedException(string.Format(Messages.ControlNotResolvedMessage, this.TypeName), null);
					}
					this.controlType = type;
				}
				return this.controlType;
			}
		}

		/// <summary>
		/// Builds the control once (with its stored attributes) and returns it.
		/// </summary>
		public virtual Control LoadControl()
		{
			// Built only once: later changes to the stored attributes do not reach an existing
			// instance, and an instance given to the constructor is returned without the stored
			// attributes applied.
			if (this.control == null)
			{
				// Activator.CreateInstance needs a public parameterless constructor on the
				// resolved type and throws otherwise.
				Control instance = (Control)Activator.CreateInstance(this.ControlType);
				// Attributes are applied before the instance is cached, so if applying throws,
				// control stays null and the next call builds afresh.
				this.LoadControlAttributes(instance);
				this.control = instance;
			}
			return this.control;
		}

		/// <summary>
		/// Applies the stored HTML attributes, in their order, to the control.
		/// </summary>
		protected void LoadControlAttributes(Control control)
		{
			// The count goes through Attributes, which refreshes the relation; the copy below then
			// reads Attributes_static without refreshing a second time.
			if (control == null || this.Attributes.Count == 0)
			{
				return;
			}

			// Sorting a copy leaves the order of the relation itself unchanged.
			List<HtmlAttribute> attributes = new List<HtmlAttribute>(this.Attributes_static);
			// Ordinals 2, 0, 1 are applied as 0, 1, 2; if two rows share a name, the one with the
			// higher ordinal wins.
			attributes.Sort(delegate(HtmlAttribute x, HtmlAttribute y) { return x.Ordinal.CompareTo(y.Ordinal); });

			HtmlControl htmlControl = control as HtmlControl;
			IAttributeAccessor accessor = control as IAttributeAccessor;
			foreach (HtmlAttribute attribute in attributes)
			{
				// HtmlControl is tried first; a control that is neither HtmlControl nor
				// IAttributeAccessor silently gets no attributes.
				if (htmlControl != null)
				{
					htmlControl.Attributes[attribute.Name] = attribute.Value;
				}
				else if (accessor != null)
				{
					accessor.SetAttribute(attribute.Name, attribute.Value);
				}
			}
		}

		/// <summary>
		/// Stores the HTML attributes of the cached control as <see cref="HtmlAttribute"/> rows of
		/// this control, in the transaction it is created in.
		/// </summary>
		private void SaveControlAttributes(Transaction tran, OdbDataProvider provider)
		{
			System.Web.UI.AttributeCollection attributes = null;
			// Only HtmlControl, WebControl and UserControl are read; any other control stores no
			// attribute rows.
			if (this.control is HtmlControl)
			{
				attributes = ((HtmlControl)this.control).Attributes;
			}
			else if (this.control is WebControl)
			{
				attributes = ((WebControl)this.control).Attributes;
			}
			else if (this.control is UserControl)
			{
				attributes = ((UserControl)this.control).Attributes;
			}
			if (attributes == null || attributes.Count == 0)
			{
				return;
			}

			// Only saved names advance the ordinal: keys "class", "", "style" give class 0 and
			// style 1.
			int ordinal = 0;
			foreach (string name in attributes.Keys)
			{
				if (String.IsNullOrEmpty(name))
				{
					continue;
				}
				HtmlAttribute attribute = new HtmlAttribute();
				// Create has already given ID a value before it calls this method, so every row
				// links to the new control.
				attribute.ControlID = this.ID;
				attribute.Name = name;
				attribute.Value = attributes[name];
				attribute.Ordinal = ordinal++;
				tran.Create(attribute, provider);
			}
		}

		#endregion

		#region IPropertiesContainer Members

		/// <summary>
		/// The explicit interface members forward to the public relations and ID.
		/// </summary>
		IList<CmsControlProperty> IPropertiesContainer.Properties
		{
			get { return this.Properties; }
		}

		IList<CmsControlProperty> IPropertiesContainer.Properties_static
		{
			get { return this.Properties_static; }
		}

		Guid IPropertiesContainer.ID
		{
			get { return this.ID; }
		}

		/// <summary>
		/// A new, not yet created, top-level property of this control.
		/// </summary>
		public CmsControlProperty CreateNewProperty()
		{
			// The new property is only linked by ControlID; it is neither added to Properties nor
			// created here.
			CmsControlProperty prop = new CmsControlProperty();
			prop.ControlID = this.ID;
			return prop;
		}

		#endregion

		#region IOdbEventDelete Members

		/// <summary>
		/// Deleting the control deletes its properties and attributes in the same transaction.
		/// </summary>
		public virtual void DeleteObject()
		{
			// Without a current transaction no properties or attributes are deleted along with the
			// control.
			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				return;
			}

			if (this.Properties.Count > 0)
			{
				// A copy is iterated so that the deletes do not enumerate the live relation.
				List<CmsControlProperty> properties = new List<CmsControlProperty>(this.Properties_static);
				foreach (CmsControlProperty prop in properties)
				{
					// Each child joins the control's transaction, so its delete commits or rolls
					// back together with the control.
					tran.Join(prop);
					prop.Delete();
				}
			}

			if (this.Attributes.Count > 0)
			{
				List<HtmlAttribute> attributes = new List<HtmlAttribute>(this.Attributes_static);
				foreach (HtmlAttribute attribute in attributes)
				{
					tran.Join(attribute);
					attribute.Delete();
				}
			}
		}

		#endregion

		#region Persistent data

		/// <summary>
		/// These four fields are written by OdbClassHelper through ref parameters on create,
		/// attach, load and transaction changes.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		/// <summary>
		/// Each column keeps a current value (_fld__) and the last committed or loaded value
		/// (_org__); both are written on save.
		/// </summary>
		private Guid _fld__ID;
		private Guid _org__ID;
		private string _fld__TypeName;
		private string _org__TypeName;
		private string _fld__ItemType;
		private string _org__ItemType;
		private Relation__Attributes _fld__Attributes;
		private Relation__Properties _fld__Properties;

		public WebControlBase()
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

		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		[GuidValue(AutoGenGUID = true)]
		public virtual Guid ID
		{
			get { return _fld__ID; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
			}
		}

		/// <summary>
		/// The assembly-qualified type name of the control, or the virtual path of a user control.
		/// Stored in the column Type.
		/// </summary>
		[StringValue(Length = 256)]
		public virtual string TypeName
		{
			get { return _fld__TypeName; }
			set
			{
				OdbClassHelper.CheckAssign(this, "TypeName", _fld__TypeName, value);
				_fld__TypeName = value;
				FirePropertyChanged("TypeName");
				// Even an assignment of the same value clears the cache, so ControlType resolves
				// again and LoadControl builds a new instance.
				this.controlType = null;
				this.control = null;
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

		[RelationTo(Transient = true, ChildLinkProperty = "Control")]
		public virtual Relation__Attributes Attributes
		{
			get
			{
				if (_fld__Attributes == null)
				{
					_fld__Attributes = new Relation__Attributes(this, "Control", false);
				}
				// Every access refreshes the relation against the current primary key;
				// Attributes_static returns the same object without that refresh.
				_fld__Attributes.DoAutoRefresh(new HtmlAttribute.FK__Control(((IOdbClass)this).GetPrimaryKey()));
				return _fld__Attributes;
			}
		}

		public virtual Relation__Attributes Attributes_static
		{
			get
			{
				if (_fld__Attributes == null)
				{
					_fld__Attributes = new Relation__Attributes(this, "Control", false);
				}
				return _fld__Attributes;
			}
		}

		/// <summary>
		/// The top-level properties of the control; nested ones hang below them.
		/// </summary>
		[RelationTo(Transient = true, ChildLinkProperty = "Parent")]
		public virtual Relation__Properties Properties
		{
			get
			{
				if (_fld__Properties == null)
				{
					_fld__Properties = new Relation__Properties(this, "Parent", false);
				}
				// Same refresh as Attributes, here over the properties linked through their
				// Parent.
				_fld__Properties.DoAutoRefresh(new CmsControlProperty.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return _fld__Properties;
			}
		}

		public virtual Relation__Properties Properties_static
		{
			get
			{
				if (_fld__Properties == null)
				{
					_fld__Properties = new Relation__Properties(this, "Parent", false);
				}
				return _fld__Properties;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

		ObKey IOdbClass.GetPrimaryKey()
		{
			// An object whose ID is still empty gets a key holding DBNull rather than a Guid.
			if (_fld__ID == Guid.Empty)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			return new PrimaryKey(nn_provider, _fld__ID);
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Both the current and the original value of each column are read; TypeName is stored
			// in the column Type.
			_fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			_org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			_fld__TypeName = (string)serInfo.GetValue("Type", false);
			_org__TypeName = (string)serInfo.GetValue("Type", true);
			_fld__ItemType = (string)serInfo.GetValue("ItemType", false);
			_org__ItemType = (string)serInfo.GetValue("ItemType", true);
			// Fresh, unloaded relations replace any earlier ones; nn_LoadedDSData fills them
			// afterwards through the group loader.
			_fld__Attributes = new Relation__Attributes(this, "Control", false);
			_fld__Properties = new Relation__Properties(this, "Parent", false);
			// The stored type may differ from what was built before.
			this.controlType = null;
			this.control = null;
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// Both relations are filled by the same loader, keyed by this object's primary key.
			Attributes_static.LoadRelation2(loader, new HtmlAttribute.FK__Control(((IOdbClass)this).GetPrimaryKey()), null);
			Properties_static.LoadRelation2(loader, new CmsControlProperty.FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Each column is written with its current and its original value, mirroring
			// nn_LoadDSData.
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(Guid));
			serInfo.SetValue("Type", this, _fld__TypeName, _org__TypeName, typeof(string));
			serInfo.SetValue("ItemType", this, _fld__ItemType, _org__ItemType, typeof(string));
		}

		/// <summary>
		/// Creates the control in the transaction. A control instance already built or given is
		/// stored with it: its HTML attributes become <see cref="HtmlAttribute"/> rows.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// A missing ID gets a new Guid, and a missing ItemType defaults to the runtime class
			// name, so a CmsWebControl gets "CmsWebControl"; nn_committed then records these as
			// the original values.
			if (_fld__ID == Guid.Empty)
			{
				_fld__ID = Guid.NewGuid();
			}
			if (_fld__ItemType == null)
			{
				_fld__ItemType = GetType().Name;
			}
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);

			// Attribute rows are created after the row itself, in the same transaction, and only
			// while an instance is cached; setting TypeName clears that instance, and then no rows
			// are written.
			if (this.control != null)
			{
				this.SaveControlAttributes(tran, provider);
			}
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
			// The relations are checked before the object itself is marked deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
			Attributes.CheckDelete(new HtmlAttribute.FK__Control(((IOdbClass)this).GetPrimaryKey()), "Control");
			Properties.CheckDelete(new CmsControlProperty.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			// The limits match the StringValue lengths: a 300-character type name throws
			// LengthException when the commit begins.
			if (TypeName != null && TypeName.Length > 256)
			{
				throw new LengthException("TypeName", 256);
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
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			// An undo restores the original values; otherwise the current values become the new
			// originals.
			if (undo)
			{
				nn_undo();
				return;
			}
			nn_committed();
		}

		protected virtual void nn_undo()
		{
			_fld__ID = _org__ID;
			// The cache is cleared only when the undo really changes the type name; string ==
			// compares by value.
			if (_fld__TypeName != _org__TypeName)
			{
				this.controlType = null;
				this.control = null;
			}
			_fld__TypeName = _org__TypeName;
			_fld__ItemType = _org__ItemType;
		}

		protected virtual void nn_committed()
		{
			_org__ID = _fld__ID;
			_org__TypeName = _fld__TypeName;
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
		/// This class has no foreign keys of its own.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Returns null for every index and every key type.
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			return null;
		}

		#endregion

		#region Keys and relations

		/// <summary>
		/// The key holds one Guid; equality and hash code depend on it alone.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private Guid f__ID;

			public PrimaryKey(OdbDataProvider _provider, Guid p__ID)
				: base(_provider)
			{
				f__ID = p__ID;
			}

			public PrimaryKey(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				// The first element of the other key is cast to Guid, which throws
				// InvalidCastException when it holds anything else.
				f__ID = (Guid)keys[0];
			}

			/// <summary>
			/// Used by GetPrimaryKey for an object that has no ID yet.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__ID == ((PrimaryKey)key).f__ID;
			}

			protected override int KeysHash()
			{
				return f__ID.GetHashCode();
			}

			public override object[] Keys()
			{
				object[] keys = new object[1];
				keys[0] = f__ID;
				return keys;
			}
		}

		/// <summary>
		/// Typed relations used by Attributes and Properties; the second constructor argument names
		/// the child property that links back to the control.
		/// </summary>
		public class Relation__Attributes : Relation<HtmlAttribute>
		{
			public Relation__Attributes(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{
			}
		}

		public class Relation__Properties : Relation<CmsControlProperty>
		{
			public Relation__Properties(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{
			}
		}

		#endregion
	}
}

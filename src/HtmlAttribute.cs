/*
 * Persists one named attribute value of a web control as a row in sf_HtmlAttribute, keyed by the
 * owning control's ID plus the attribute name. The class implements the mapper interfaces itself.
 * OdbClassHelper fills the provider, cache, transaction and state fields by reference during load,
 * create, attach, join and leave. The nn_ virtual methods do the per-column work. Each column
 * keeps a current and an original value: commit copies current into original, undo copies it back,
 * and save passes both. The Control link is resolved lazily from ControlID.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Data
{
	/// <summary>
	/// Html Custom Attribute
	/// </summary>
	[NObject(TableName = "sf_HtmlAttribute")]
	[DataSource()]
	public class HtmlAttribute : IHtmlAttribute, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets copy of current HtmlAttribute object
		/// </summary>
		public HtmlAttribute Copy()
		{
			// The copy is new and not attached to any provider. ControlID is not copied, so the
			// copy has no owning control until one is assigned.
			HtmlAttribute copy = new HtmlAttribute();
			HtmlAttribute.Copy(this, copy);
			return copy;
		}

		/// <summary>
		/// Copies HtmlAttribute object values into other one
		/// </summary>
		/// <param name="source">Source, to copy values</param>
		/// <param name="target">Target, to copy values</param>
		public static void Copy(HtmlAttribute source, HtmlAttribute target)
		{
			// The lock is a single static object shared by every instance, so all Copy calls
			// across all attributes run one at a time.
			lock (syncRoot)
			{
				target.Name = source.Name;
				target.Value = source.Value;
				target.Ordinal = source.Ordinal;
			}
		}

		#region . IHtmlAttribute Members .

		IWebControlBase IHtmlAttribute.Control
		{
			get { return this.Control; }
		}
		#endregion

		#region . Persistence .

		/// <summary>
		/// Shared by all instances. Within this class it is used only by Copy.
		/// </summary>
		private static object syncRoot = new object();

		/// <summary>
		/// These four fields are written by OdbClassHelper through ref parameters and are exposed
		/// read-only through the explicit interface members below.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		private Guid _fld__ControlID;
		private Guid _org__ControlID;
		private string _fld__Name;
		private string _org__Name;
		private LinkToValue<WebControlBase> _fld__Control;
		private string _fld__Value;
		private string _org__Value;
		private int _fld__Ordinal;
		private int _org__Ordinal;

		/// <summary>
		/// Initializes a new instance of the HtmlAttribute class.
		/// </summary>
		public HtmlAttribute()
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
		[GuidValue]
		public virtual Guid ControlID
		{
			get { return _fld__ControlID; }
			set
			{
				// Key columns go through CheckCPAssign, whereas the plain columns use CheckAssign.
				// Changing ControlID alters both the primary key and the foreign key, so the link
				// is unresolved and the foreign key refreshed.
				OdbClassHelper.CheckCPAssign(this, "ControlID", _fld__ControlID, value);
				_fld__ControlID = value;
				FirePropertyChanged("ControlID");
				_fld__Control.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(HtmlAttribute.FK__Control));
			}
		}

		/// <summary>
		/// Name is the second part of the primary key, after ControlID, as Ordinal = 1 places it.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
		[StringValue(Length = 50)]
		public virtual string Name
		{
			get { return _fld__Name; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value);
				_fld__Name = value;
				FirePropertyChanged("Name");
			}
		}

		[LinkTo(LinkFields = "ControlID", Indexed = true, Constraint = ConstraintModes.Default)]
		public virtual WebControlBase Control
		{
			get
			{
				// An empty Guid means the attribute has no owning control, and the link resolves
				// to null.
				if (_fld__ControlID == Guid.Empty)
				{
					_fld__Control.ResolveNull();
				}
				else
				{
					_fld__Control.Resolve(new WebControlBase.PrimaryKey(((IOdbView)this).Provider, _fld__ControlID), this);
				}
				return _fld__Control.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Control", _fld__Control, value);
				if (value == null)
				{
					// Clearing the owner goes through the ControlID setter, so the change event
					// and foreign-key update still run.
					ControlID = Guid.Empty;
					return;
				}
				// The control's primary key is expected to carry its Guid at index 0.
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				ControlID = (Guid)keys[0];
			}
		}

		/// <summary>
		/// This column has no length limit, so nn_verifyData does not check it.
		/// </summary>
		[StringValue]
		public virtual string Value
		{
			get { return _fld__Value; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
				_fld__Value = value;
				FirePropertyChanged("Value");
			}
		}

		[IntegerValue]
		public virtual int Ordinal
		{
			get { return _fld__Ordinal; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Ordinal", _fld__Ordinal, value);
				_fld__Ordinal = value;
				FirePropertyChanged("Ordinal");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

		ObKey IOdbClass.GetPrimaryKey()
		{
			// Until both ControlID and Name are set, as on a freshly constructed attribute, the
			// primary key is the null key.
			if (_fld__ControlID == Guid.Empty || _fld__Name == null)
			{
				return new HtmlAttribute.PrimaryKey(nn_provider, DBNull.Value);
			}
			return new HtmlAttribute.PrimaryKey(nn_provider, _fld__ControlID, _fld__Name);
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// The load is bracketed by Begin and End calls. EndLoadClass sets state, transaction,
			// provider and cache by reference and returns the view to the caller.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", false));
			_org__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", true));
			_fld__Name = (string)serInfo.GetValue("Name", false);
			_org__Name = (string)serInfo.GetValue("Name", true);
			_fld__Control.Unresolve();
			_fld__Value = (string)serInfo.GetValue("Value", false);
			_org__Value = (string)serInfo.GetValue("Value", true);
			_fld__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", false));
			_org__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", true));
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				// Reading Control runs its getter, so the owning control is resolved and preloaded
				// when this attribute is loaded as part of a group.
				LinkToAttribute.PreloadLink(Control);
			}
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			// The helper's save runs first, then the per-column values are written with both their
			// current and original forms.
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("ControlID", this, GuidValueAttribute.ValueToDS(_fld__ControlID), GuidValueAttribute.ValueToDS(_org__ControlID), typeof(Guid));
			serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string));
			serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(string));
			serInfo.SetValue("Ordinal", this, IntegerValueAttribute.ValueToDS(_fld__Ordinal), IntegerValueAttribute.ValueToDS(_org__Ordinal), typeof(int));
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// The originals are set to the current values before the object is registered, so a
			// later undo restores what was created rather than stale values.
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
			// The nn_DeleteObject hook runs before the helper marks the object deleted. It is
			// empty here, and subclasses can override it.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			// The mapper's own verification runs first, then the length check on Name.
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			if (Name != null && Name.Length > 50)
			{
				throw new LengthException("Name", 50);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// After leaving the transaction, a rollback restores every column from its original,
			// and a commit makes the current values the new originals.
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
			_fld__ControlID = _org__ControlID;
			_fld__Name = _org__Name;
			// Reverting ControlID may change which control is linked, so the cached control is
			// dropped.
			_fld__Control.Unresolve();
			_fld__Value = _org__Value;
			_fld__Ordinal = _org__Ordinal;
		}

		protected virtual void nn_committed()
		{
			_org__ControlID = _fld__ControlID;
			_org__Name = _fld__Name;
			_org__Value = _fld__Value;
			_org__Ordinal = _fld__Ordinal;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		protected virtual ObKey nn_GetForeignKey(int index)
		{
			if (index == 0)
			{
				if (_fld__ControlID == Guid.Empty)
				{
					return new HtmlAttribute.FK__Control(((IOdbView)this).Provider, DBNull.Value);
				}
				return new HtmlAttribute.FK__Control(((IOdbView)this).Provider, _fld__ControlID);
			}
			// The only foreign key is at index 0. Any other index returns null because there is no
			// base class to defer to.
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(HtmlAttribute.FK__Control))
			{
				if (_fld__ControlID == Guid.Empty)
				{
					return new HtmlAttribute.FK__Control(((IOdbView)this).Provider, DBNull.Value);
				}
				return new HtmlAttribute.FK__Control(((IOdbView)this).Provider, _fld__ControlID);
			}
			// Any key type other than FK__Control returns null.
			return null;
		}

		/// <summary>
		/// Primary key of the attribute: owning control and attribute name.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private Guid f__ControlID;
			private string f__Name;

			/// <summary>
			/// The parts are held in the same order as the NControlProperty ordinals: ControlID
			/// first, then Name.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, Guid p__ControlID, string p__Name) : base(_provider)
			{
				f__ControlID = p__ControlID;
				f__Name = p__Name;
			}

			public PrimaryKey(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				// Expects the source key's array to hold the Guid at 0 and the name at 1, the same
				// order that Keys returns.
				f__ControlID = (Guid)keys[0];
				f__Name = (string)keys[1];
			}

			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// Equal only when both the control Guid and the attribute name match, compared as
				// ordinal strings.
				return f__ControlID == ((HtmlAttribute.PrimaryKey)key).f__ControlID && f__Name == ((HtmlAttribute.PrimaryKey)key).f__Name;
			}

			protected override int KeysHash()
			{
				// Both parts are combined into the hash, so the same name under different controls
				// usually hashes differently.
				return ObKey.AddHash(f__ControlID.GetHashCode(), f__Name.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] keys = new object[2];
				keys[0] = f__ControlID;
				keys[1] = f__Name;
				return keys;
			}
		}

		/// <summary>
		/// Foreign key to the owning control.
		/// </summary>
		public class FK__Control : ObKey
		{
			private Guid f__ControlID;

			/// <summary>
			/// The foreign key has a single part, the owning control's Guid, which matches its
			/// primary key.
			/// </summary>
			public FK__Control(OdbDataProvider _provider, Guid p__ControlID) : base(_provider)
			{
				f__ControlID = p__ControlID;
			}

			public FK__Control(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__ControlID = (Guid)keys[0];
			}

			public FK__Control(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__ControlID == ((HtmlAttribute.FK__Control)key).f__ControlID;
			}

			protected override int KeysHash()
			{
				// With one part, the hash is simply the Guid's own hash.
				return f__ControlID.GetHashCode();
			}

			public override object[] Keys()
			{
				object[] keys = new object[1];
				keys[0] = f__ControlID;
				return keys;
			}
		}
		#endregion
	}
}

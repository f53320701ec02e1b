namespace Telerik.Cms.Data
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	using System.Collections.Generic;
using Telerik.Cms;
	
	
    [DataSource()]
    [NObject(TableName = "sf_CmsControlProperty")]
	public class CmsControlProperty : Nolics.ORMapper.Base.IOdbEventDelete, IPropertiesContainer, Telerik.Cms.ICmsControlProperty, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		private  OdbDataProvider nn_provider;
		private  ObDataCache nn_cache;
		private  Transaction nn_transaction;
		private  OdbObjectStates nn_state;

		private  Guid _fld__ControlID;
		private  Guid _org__ControlID;
		private  String _fld__Name;
		private  String _org__Name;
		private  Guid _fld__ParentID;
		private  Guid _org__ParentID;
		private  String _fld__ParentName;
		private  String _org__ParentName;
		private  LinkToValue<CmsControlProperty> _fld__ParentProperty;
		private  LinkToValue<WebControlBase> _fld__Parent;
		private  CmsControlProperty.Relation__Properties _fld__Properties;
		private  String _fld__Value;
		private  String _org__Value;

		/// <summary>
		/// Copies this record and all its nested children under the container given. The copy's
		/// ControlID becomes parent.ID, while Name and Value come from this record. Every record is
		/// registered with the transaction passed in.
		/// </summary>
		public CmsControlProperty Copy(IPropertiesContainer parent, Transaction tran)
		{
			var target = new CmsControlProperty();
			// This must be set before the recursive copy runs, because children created under the
			// copy take their ParentID from this ControlID.
			target.ControlID = parent.ID;

			Copy(this, target, tran);

			return target;
		}

		/// <summary>
		/// Copies Name and Value from source into target, creates target in the transaction, then
		/// repeats the same for every child at every depth. The target's ControlID must already be
		/// set.
		/// </summary>
		public static void Copy(CmsControlProperty source, CmsControlProperty target, Transaction tran)
		{
			// One static lock serializes every copy in the process. Monitor locks are reentrant,
			// so the recursive calls on the same thread do not block themselves.
			lock (syncRoot)
			{
				// Name must be assigned before CreateNewProperty runs below, because a child's
				// ParentName is read from target.Name. Together with ControlID, Name forms the
				// primary key the children point at.
				target.Name = source.Name;
				target.Value = source.Value;

				// The target is created through the provider the source is attached to, so the
				// copy lives in the same store.
				tran.Create(target, ((IOdbView)source).Provider);

				// Reading the count through Properties refreshes the relation from the store. The
				// elements are then read through Properties_static so that each step does not
				// reload the list.
				for (int propInd = 0; propInd < source.Properties.Count; propInd++)
				{
					var sourceChild = ((IPropertiesContainer)source).Properties_static[propInd];
					// Each child copy gets a fresh ControlID and links to the target through
					// (ParentID, ParentName) = (target.ControlID, target.Name).
					var targetChild = target.CreateNewProperty();
					Copy(sourceChild, targetChild, tran);
				}
			}
		}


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
			get { return this.ControlID; }
		}

		/// <summary>
		/// Builds an unsaved child whose parent link (ParentID, ParentName) equals this record's
		/// primary key (ControlID, Name). The child receives a new random ControlID, and its Name
		/// is left null until the caller sets it.
		/// </summary>
		public CmsControlProperty CreateNewProperty()
		{
			var prop = new CmsControlProperty();
			prop.ControlID = Guid.NewGuid();
			prop.ParentID = this.ControlID;
			prop.ParentName = this.Name;
			return prop;
		}

		/// <summary>
		/// Deletes the direct child records inside this record's current transaction. This does
		/// nothing when there are no children.
		/// </summary>
		public void DeleteObject()
		{
			var tran = ((IOdbClass)this).CurrentTransaction;

			if (this.Properties.Count > 0)
			{
				// The children are snapshotted into a separate list because deleting a child can
				// change the relation while it is being enumerated.
				var properties = new List<CmsControlProperty>(this.Properties_static);
				foreach (var prop in properties)
				{
					// Each child is joined to this record's transaction so that its deletion
					// commits or rolls back together with the parent.
					tran.Join(prop);
					prop.Delete();
				}
			}
		}

		IWebControlBase ICmsControlProperty.Parent
		{
			get { return this.Parent; }
		}
				
		/// <summary>Constructor for the CmsControlProperty object.</summary>
		public  CmsControlProperty()
		{
			OdbClassHelper.ContructClass(this);
		}
		/// <summary>Provides access to the data provider attached to the object. Do not use it.</summary>
		OdbDataProvider IOdbView.Provider
		{
			get { return nn_provider; }
		}
		/// <summary>Provides access to the cache attached to the object. Do not use it.</summary>
		ObDataCache IOdbView.Cache
		{
			get { return nn_cache; }
		}
		/// <summary>Provides access to the state attached to the object. Do not use it.</summary>
		OdbObjectStates IOdbClass.CurrentState
		{
			get { return nn_state; }
		}
		/// <summary>Provides access to the transaction handling this object. Do not use it.</summary>
		Transaction IOdbClass.CurrentTransaction
		{
			get { return nn_transaction; }
		}
		/// <summary>Gets or sets the 'ControlID' column value.</summary>
		[NControlProperty(NControlPropertyTypes.Externally|NControlPropertyTypes.PropertyWindow)]
		[GuidValue()]
		public virtual Guid ControlID
		{
			get { return _fld__ControlID;}
			set 
			{  
				// Assigning the ID resets the cached Parent link and recomputes the FK__Parent
				// key, so the next Parent read resolves against the new value.
				OdbClassHelper.CheckCPAssign(this, "ControlID", _fld__ControlID, value);
				this._fld__ControlID = value; 
				FirePropertyChanged("ControlID");
				_fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(CmsControlProperty.FK__Parent));
			}
		}
		/// <summary>Gets or sets the 'Name' column value.</summary>
		[NControlProperty(NControlPropertyTypes.Externally|NControlPropertyTypes.PropertyWindow, Ordinal=1)]
		[StringValue(Length=50)]
		public virtual String Name
		{
			get { return _fld__Name;}
			set 
			{  
				OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value);
				this._fld__Name = value; 
				FirePropertyChanged("Name");
			}
		}
		/// <summary>Gets or sets the 'ParentID' column value.</summary>
		[GuidValue()]
		public virtual Guid ParentID
		{
			get { return _fld__ParentID;}
			set 
			{  
				OdbClassHelper.CheckAssign(this, "ParentID", _fld__ParentID, value);
				this._fld__ParentID = value; 
				FirePropertyChanged("ParentID");
				// Changing either half of the (ParentID, ParentName) pair drops the cached
				// ParentProperty and refreshes FK__ParentProperty.
				_fld__ParentProperty.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(CmsControlProperty.FK__ParentProperty));
			}
		}
		/// <summary>Gets or sets the 'ParentName' column value.</summary>
		[StringValue(Length=50)]
		public virtual String ParentName
		{
			get { return _fld__ParentName;}
			set 
			{  
				OdbClassHelper.CheckAssign(this, "ParentName", _fld__ParentName, value);
				this._fld__ParentName = value; 
				FirePropertyChanged("ParentName");
				_fld__ParentProperty.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(CmsControlProperty.FK__ParentProperty));
			}
		}
		/// <summary>Gets or sets the 'ParentProperty' link value.</summary>
		[LinkTo(LinkFields="ParentID,ParentName", Indexed=true)]
		public virtual CmsControlProperty ParentProperty
		{
			get
			{
				// The link resolves to null when either half of the pair is unset. For example, a
				// ParentID with a null ParentName yields no parent.
				if (_fld__ParentID == Guid.Empty || _fld__ParentName == null)
                    _fld__ParentProperty.ResolveNull();
                else
                    _fld__ParentProperty.Resolve(new CmsControlProperty.PrimaryKey(((IOdbView)this).Provider, this._fld__ParentID, this._fld__ParentName), this);
				return _fld__ParentProperty.Value;
			}
			set 
			{
				OdbClassHelper.CheckLinkAssign(this, "ParentProperty", this._fld__ParentProperty, value);
				if (value == null)
				{
					// Clearing the link empties both key columns, so the record no longer matches
					// any parent's Properties relation.
					this.ParentID = Guid.Empty;
				this.ParentName = null;
				}
				else
				{
					// The key values come out in PrimaryKey.Keys order: [0] is ControlID and [1]
					// is Name. These map onto ParentID and ParentName.
					object[] keys = ((IOdbClass) value).GetPrimaryKey().Keys();
					this.ParentID = (Guid)keys[0];
				this.ParentName = (String)keys[1];
				}
			}
		}
		/// <summary>Gets or sets the 'Parent' link value.</summary>
		[LinkTo(LinkFields="ControlID", Indexed=true)]
		public virtual WebControlBase Parent
		{
			get
			{
				// Guid.Empty means no owning control, and the link resolves to null.
				if (_fld__ControlID == Guid.Empty)
                    _fld__Parent.ResolveNull();
                else
                    _fld__Parent.Resolve(new WebControlBase.PrimaryKey(((IOdbView)this).Provider, this._fld__ControlID), this);
				return _fld__Parent.Value;
			}
			set 
			{
				OdbClassHelper.CheckLinkAssign(this, "Parent", this._fld__Parent, value);
				if (value == null)
				{
					this.ControlID = Guid.Empty;
				}
				else
				{
					// WebControlBase's first key value is taken as the owning control's ID.
					object[] keys = ((IOdbClass) value).GetPrimaryKey().Keys();
					this.ControlID = (Guid)keys[0];
				}
			}
		}
		/// <summary>Gets or sets the 'Properties' relation.</summary>
		[RelationTo(Transient=true, ChildLinkProperty="ParentProperty")]
		public virtual CmsControlProperty.Relation__Properties Properties
		{
			get 
			{
				if (_fld__Properties == null)
					_fld__Properties = new CmsControlProperty.Relation__Properties(this, "ParentProperty", false);
				// Every read refreshes the relation against the children whose FK__ParentProperty
				// equals this record's primary key.
				_fld__Properties.DoAutoRefresh(new CmsControlProperty.FK__ParentProperty(((IOdbClass)this).GetPrimaryKey()));
				return _fld__Properties;
			}
		}
		/// <summary>Provides access to the 'Properties' relation without loading it. Do not use it.</summary>
		public virtual CmsControlProperty.Relation__Properties Properties_static
		{
			get 
			{
				if (_fld__Properties == null)
					_fld__Properties = new CmsControlProperty.Relation__Properties(this, "ParentProperty", false);
				return _fld__Properties;
			}
		}
		/// <summary>Gets or sets the 'Value' column value.</summary>
		[StringValue()]
		public virtual String Value
		{
			get { return _fld__Value;}
			set 
			{  
				OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
				this._fld__Value = value; 
				FirePropertyChanged("Value");
			}
		}
		
		/// <summary>This event occurs whenever one property has changed.</summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>Occurs whenever one value has changed.</summary>
		/// <param name="propertyName">The name of the property whiche has changed.</param>
		public virtual void FirePropertyChanged(String propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

		/// <summary>Provides access to the primary key of the object.</summary>
		ObKey IOdbClass.GetPrimaryKey()
		{
			// A record without both ControlID and Name has a null key. For example, a fresh
			// CreateNewProperty result has a null key until its Name is set, so it cannot yet act
			// as a parent in lookups.
			if (_fld__ControlID == Guid.Empty || _fld__Name == null)
				return new CmsControlProperty.PrimaryKey(nn_provider, System.DBNull.Value);
			return new CmsControlProperty.PrimaryKey(nn_provider, _fld__ControlID, _fld__Name);
		}
		

		/// <summary>Provides primary key access to the object.</summary>
		public  class PrimaryKey :  Nolics.ORMapper.Base.ObKey
		{
			private  Guid f__ControlID;
			private  String f__Name;
			/// <summary>Constructor for the PrimaryKey object.</summary>
			/// <param name="_provider">Database provider to use.</param>
			/// <param name="p__ControlID">Value for the ControlID column,</param>
			/// <param name="p__Name">Value for the Name column.</param>
			public PrimaryKey(OdbDataProvider _provider, Guid p__ControlID, String p__Name)
				: base(_provider)
			{
				f__ControlID = p__ControlID;
				f__Name = p__Name;
			}
			/// <summary>Constructor for the PrimaryKey object.</summary>
			/// <param name="key">Key reference to get the key values from.</param>
			public PrimaryKey(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__ControlID = (Guid)keys[0];
				f__Name = (String)keys[1];
			}
			/// <summary>Constructor for the PrimaryKey object.</summary>
			/// <param name="_provider">Database provider to use.</param>
			/// <param name="_null">System.DBNull.Value to encode a null instance.</param>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}
			/// <summary>Compares this primary key with the parameter key.</summary>
			/// <param name="key">Key to compare to.</param>
			protected override bool KeysEqual(ObKey key)
			{
				// Two keys are equal only when both ControlID and Name match. Name is compared
				// with ordinal, case-sensitive string equality.
				return ((f__ControlID == ((CmsControlProperty.PrimaryKey)key).f__ControlID)&& (f__Name == ((CmsControlProperty.PrimaryKey)key).f__Name));
			}
			/// <summary>Gets the hash code of the key values.</summary>
			protected override int KeysHash()
			{
				return ObKey.AddHash(f__ControlID.GetHashCode(),f__Name.GetHashCode());
			}
			/// <summary>Provides access to the key values.</summary>
			public override object[] Keys()
			{
				return new object[]{f__ControlID, f__Name};
			}
		}
		/// <summary>Provides FK__ParentProperty key access to the object.</summary>
		public  class FK__ParentProperty :  Nolics.ORMapper.Base.ObKey
		{
			private  Guid f__ParentID;
			private  String f__ParentName;
			/// <summary>Constructor for the FK__ParentProperty object.</summary>
			/// <param name="_provider">Database provider to use.</param>
			/// <param name="p__ParentID">Value for the ParentID column,</param>
			/// <param name="p__ParentName">Value for the ParentName column.</param>
			public FK__ParentProperty(OdbDataProvider _provider, Guid p__ParentID, String p__ParentName)
				: base(_provider)
			{
				f__ParentID = p__ParentID;
				f__ParentName = p__ParentName;
			}
			/// <summary>Constructor for the FK__ParentProperty object.</summary>
			/// <param name="key">Key reference to get the key values from.</param>
			public FK__ParentProperty(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__ParentID = (Guid)keys[0];
				f__ParentName = (String)keys[1];
			}
			/// <summary>Constructor for the FK__ParentProperty object.</summary>
			/// <param name="_provider">Database provider to use.</param>
			/// <param name="_null">System.DBNull.Value to encode a null instance.</param>
			public FK__ParentProperty(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}
			/// <summary>Compares this foreign key with the parameter key.</summary>
			/// <param name="key">Key to compare to.</param>
			protected override bool KeysEqual(ObKey key)
			{
				// Two keys are equal only when both ParentID and ParentName match. This pair must
				// line up with a parent's (ControlID, Name) for the relation to find it.
				return ((f__ParentID == ((CmsControlProperty.FK__ParentProperty)key).f__ParentID)&& (f__ParentName == ((CmsControlProperty.FK__ParentProperty)key).f__ParentName));
			}
			/// <summary>Gets the hash code of the key values.</summary>
			protected override int KeysHash()
			{
				return ObKey.AddHash(f__ParentID.GetHashCode(),f__ParentName.GetHashCode());
			}
			/// <summary>Provides access to the key values.</summary>
			public override object[] Keys()
			{
				return new object[]{f__ParentID, f__ParentName};
			}
		}
		/// <summary>Provides FK__Parent key access to the object.</summary>
		public  class FK__Parent :  Nolics.ORMapper.Base.ObKey
		{
			private  Guid f__ControlID;
			/// <summary>Constructor for the FK__Parent object.</summary>
			/// <param name="_provider">Database provider to use.</param>
			/// <param name="p__ControlID">Value for the ControlID column.</param>
			public FK__Parent(OdbDataProvider _provider, Guid p__ControlID)
				: base(_provider)
			{
				f__ControlID = p__ControlID;
			}
			/// <summary>Constructor for the FK__Parent object.</summary>
			/// <param name="key">Key reference to get the key values from.</param>
			public FK__Parent(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__ControlID = (Guid)keys[0];
			}
			/// <summary>Constructor for the FK__Parent object.</summary>
			/// <param name="_provider">Database provider to use.</param>
			/// <param name="_null">System.DBNull.Value to encode a null instance.</param>
			public FK__Parent(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}
			/// <summary>Compares this foreign key with the parameter key.</summary>
			/// <param name="key">Key to compare to.</param>
			protected override bool KeysEqual(ObKey key)
			{
				return ((f__ControlID == ((CmsControlProperty.FK__Parent)key).f__ControlID));
			}
			/// <summary>Gets the hash code of the key values.</summary>
			protected override int KeysHash()
			{
				return f__ControlID.GetHashCode();
			}
			/// <summary>Provides access to the key values.</summary>
			public override object[] Keys()
			{
				return new object[]{f__ControlID};
			}
		}
		/// <summary>Implements Properties relation to the object.</summary>
		public class Relation__Properties : Relation<CmsControlProperty>
		{
			public Relation__Properties(IOdbClass parent, String linkProperty, bool fLoaded) : base(parent, linkProperty, fLoaded) {}
		}
		
		private static Object syncRoot = new Object();

		/// <summary>
		/// Loads both the current value and the original value of each column, so that undo and
		/// change detection start from what the store reported.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			this._fld__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", false));
			this._org__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", true));
			this._fld__Name = (String)serInfo.GetValue("Name", false);
			this._org__Name = (String)serInfo.GetValue("Name", true);
			this._fld__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", false));
			this._org__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", true));
			this._fld__ParentName = (String)serInfo.GetValue("ParentName", false);
			this._org__ParentName = (String)serInfo.GetValue("ParentName", true);
			this._fld__ParentProperty.Unresolve();
			this._fld__Parent.Unresolve();
			// A new, unloaded relation replaces any children list cached before the reload.
			this._fld__Properties = new CmsControlProperty.Relation__Properties(this, "ParentProperty", false);
			this._fld__Value = (String)serInfo.GetValue("Value", false);
			this._org__Value = (String)serInfo.GetValue("Value", true);
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		/// <param name="loader">The current loader.</param>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// Links and children are preloaded from the group load, which avoids one query per
			// record.
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(ParentProperty);
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(Parent);
			
			Properties_static.LoadRelation2(loader, new CmsControlProperty.FK__ParentProperty(((IOdbClass)this).GetPrimaryKey()), null);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Each column is written as a current value paired with its original value, which lets
			// the mapper detect which columns changed.
			serInfo.SetValue("ControlID", this, GuidValueAttribute.ValueToDS(_fld__ControlID), GuidValueAttribute.ValueToDS(_org__ControlID), typeof(Guid));
			serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string));
			serInfo.SetValue("ParentID", this, GuidValueAttribute.ValueToDS(_fld__ParentID), GuidValueAttribute.ValueToDS(_org__ParentID), typeof(Guid));
			serInfo.SetValue("ParentName", this, _fld__ParentName, _org__ParentName, typeof(string));
			serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(string));
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}
		
		/// <param name="tran">The transaction.</param>
		/// <param name="provider">The database provider.</param>
		/// <param name="cache">The cache data.</param>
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

		/// <summary>Deletes the object from the underlying database.</summary>
		public virtual void Delete()
		{
			// The child check runs before this record is marked deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}
		protected virtual void nn_DeleteObject()
		{
			this.Properties.CheckDelete(new FK__ParentProperty(((IOdbClass)this).GetPrimaryKey()), "ParentProperty");
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}
		/// <summary>
		/// The 50-character limits mirror the StringValue lengths on Name and ParentName. A longer
		/// value fails the commit before anything is written.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			if (Name != null)
				if (Name.Length > 50)
					throw new LengthException("Name", 50);
			if (ParentName != null)
				if (ParentName.Length > 50)
					throw new LengthException("ParentName", 50);
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		/// <summary>Processes the object for leaving the lifetime of a transaction.</summary>
		/// <param name="tran">The transaction.</param>
		/// <param name="undo">Whether the leave is because the transaction was aborted.</param>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// The transaction state is released first. Only then are the fields either restored or
			// accepted as the new baseline.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
				nn_undo();
			else
				nn_committed();
		}
		/// <summary>Invoked when the transaction is undone.</summary>
		protected virtual void nn_undo()
		{
			// Rollback restores every column from its snapshot and drops the cached links so they
			// re-resolve from the restored keys.
			_fld__ControlID = _org__ControlID;
			_fld__Name = _org__Name;
			_fld__ParentID = _org__ParentID;
			_fld__ParentName = _org__ParentName;
			_fld__ParentProperty.Unresolve();
			_fld__Parent.Unresolve();
			_fld__Value = _org__Value;
		}
		/// <summary>Invoked when the transaction is committed.</summary>
		protected virtual void nn_committed()
		{
			// After a commit, the current values become the baseline for the next rollback.
			_org__ControlID = _fld__ControlID;
			_org__Name = _fld__Name;
			_org__ParentID = _fld__ParentID;
			_org__ParentName = _fld__ParentName;
			_org__Value = _fld__Value;
		}

		/// <summary>Provides access to foreign keys.</summary>
		/// <returns>The external key if any.</returns>
		ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}
		/// <summary>Retrieves by the key type the instance of the foregin key.</summary>
		/// <param name="keyType">Type of searched foreign key.</param>
		/// <returns>The foreign key.</returns>
		ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}
		/// <summary>Provides access to foreign keys.</summary>
		/// <param name="index">The index of the key to get.</param>
		/// <returns>The external key if any.</returns>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Index 0 is the parent-record link, index 1 is the owning-control link, and any other
			// index returns null.
			switch (index)
			{
				case 0: 
					// An unset half of the pair gives a null key rather than a partial one.
					if (_fld__ParentID == Guid.Empty || _fld__ParentName == null)
                        return new FK__ParentProperty(((IOdbView)this).Provider, System.DBNull.Value);
					else
                        return new FK__ParentProperty(((IOdbView)this).Provider, this._fld__ParentID, this._fld__ParentName);
				case 1: 
					if (_fld__ControlID == Guid.Empty)
                        return new FK__Parent(((IOdbView)this).Provider, System.DBNull.Value);
					else
                        return new FK__Parent(((IOdbView)this).Provider, this._fld__ControlID);
				default: return null;
			}
		}
		/// <param name="keyType">Type of searched foreign key.</param>
		/// <returns>The foreign key.</returns>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(CmsControlProperty.FK__ParentProperty))
			{
				if (_fld__ParentID == Guid.Empty || _fld__ParentName == null)
                    return new FK__ParentProperty(((IOdbView)this).Provider, System.DBNull.Value);
				else
                    return new FK__ParentProperty(((IOdbView)this).Provider, this._fld__ParentID, this._fld__ParentName);
			} else if (keyType == typeof(CmsControlProperty.FK__Parent))
			{
				if (_fld__ControlID == Guid.Empty)
                    return new FK__Parent(((IOdbView)this).Provider, System.DBNull.Value);
				else
                    return new FK__Parent(((IOdbView)this).Provider, this._fld__ControlID);
			} else return null;
		}
	}

}

/*
 * Stores one URL record for a page in an application, persisted through the Nolics ORM into table
 * sf_CmsUrl. Every column keeps a current `_fld__` value and an `_org__` value from the last load
 * or commit. Setters validate through OdbClassHelper and raise PropertyChanged. The ORM fills both
 * values in LoadDSData, writes both in SaveDSData, and on leaving a transaction either restores
 * the originals (undo) or copies the current values over them (commit). The Page link is resolved
 * lazily from Application plus PageID and is dropped whenever either part changes; the nested
 * PrimaryKey and FK__Page classes carry these two-part keys.
 */
using System;
using System.Data;
using System.ComponentModel;

using Nolics.Schema;
using Nolics.ORMapper.Base;

using System.Web;

using Telerik.Framework.Resources;

namespace Telerik.Cms.Data
{
	/// <summary><p>Object class for new CmsUrl object/table.</p>
	/// <p>Database object/table name: "CmsUrl".</p></summary>
	[NObject(TableName="sf_CmsUrl")]
	[DataSource]
	public class CmsUrl : ICmsUrl, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Chains to the parameterless constructor so OdbClassHelper.ContructClass runs first; only
		/// then does the Application setter run, with its assignment check, change notification,
		/// Page unresolve and foreign key update.
		/// </summary>
		public CmsUrl(string application)
			: this()
		{
		    this.Application = application;
		}

        /// <summary>
        /// Gives the interface the same lazily resolved Page, typed as ICmsPage.
        /// </summary>
        ICmsPage ICmsUrl.Page { get { return this.Page; } }
		
		//////////////////////////////////////
		//// Con-/Destructors section 
		//////////////////////////////////////
		
		/// <summary>CmsUrl constructor.</summary>
		public CmsUrl()
		{
			OdbClassHelper.ContructClass(this);
		}
		
		//////////////////////////////////////////////
		//// IOdbView interface implementation section
		//////////////////////////////////////////////
		
		OdbDataProvider IOdbView.Provider { get { return nn_provider; } }
		/// <summary>
		/// These explicit members expose the private ORM state below to OdbClassHelper and other
		/// ORM code without adding it to the public surface.
		/// </summary>
		ObDataCache IOdbView.Cache { get { return nn_cache; } }
		OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }
		Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }

		/// <summary>
		/// Stay null, with state Transient, until Create, Attach or EndLoadClass fills them through
		/// ref parameters.
		/// </summary>
		private OdbDataProvider nn_provider = null;
		private ObDataCache nn_cache = null;
		private Transaction nn_transaction = null;
		private OdbObjectStates nn_state = OdbObjectStates.Transient;
		
		/////////////////////////////////////////
		//// Class data members using properties
		//////////////////////////////////////////

		/// <summary>Primary key field of CmsUrl table. 
		/// variable.</summary>
		private string _fld__Application;
		/// <summary>
		/// Value as of the last load or commit; SaveDSData sends it as the original value and
		/// nn_undo restores it.
		/// </summary>
		private string _org__Application;

		/// <summary>
		/// Application and Url (Order=1) together form the unique index IX_CmsUrl_Url, so one
		/// application cannot hold two rows with the same Url.
		/// </summary>
		[IndexAttribute("IX_CmsUrl_Url",Unique=true)]
		[StringValue(Length=50)]
		[NControlProperty]
		public virtual string Application
		{
			get { return _fld__Application; }
			set
			{
                // Application and ID are the two primary key parts and use CheckCPAssign; the
                // other columns use CheckAssign.
                OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				// Application is also the first part of the page foreign key, so the cached Page
				// is dropped and the foreign key refreshed.
				_fld__Page.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Page));
			}
		}

		/// <summary>Primary key field of CmsUrl table. 
		/// variable.</summary>
		private System.Guid _fld__ID;
		private System.Guid _org__ID;

		/// <summary>
		/// An empty ID is also replaced with a new Guid in Create.
		/// </summary>
		[NControlProperty(Ordinal=1)]
		[GuidValueAttribute(AutoGenGUID=true)]
		public virtual System.Guid ID
		{
			get { return _fld__ID; }
			set
			{
                OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
			}
		}

		/// <summary>Foreign key field of CmsPage table.</summary>
		private System.Guid _fld__PageID;
		private System.Guid _org__PageID;

		[GuidValue()]
		public virtual System.Guid PageID
		{
			get { return _fld__PageID; }
			set
			{
				OdbClassHelper.CheckAssign(this, "PageID", _fld__PageID, value);
				_fld__PageID = value;
				FirePropertyChanged("PageID");
				// Changing PageID changes which page the link points to, so the cached Page must
				// be re-resolved.
				_fld__Page.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Page));
			}
		}

		/// <summary>Link to CmsPage object.</summary>
		private LinkToValue<CmsPage> _fld__Page = new LinkToValue<CmsPage>();

		/// <summary>
		/// The link is keyed on this row's Application and PageID, in that order.
		/// </summary>
		[LinkTo(LinkFields="Application,PageID", Indexed=true)]
		public virtual CmsPage Page
		{
			get
			{
				// If either key part is missing, the link resolves to null without a lookup;
				// otherwise it resolves through a CmsPage.PrimaryKey built from this object's
				// provider.
				if(_fld__Application == null || _fld__PageID == Guid.Empty) _fld__Page.ResolveNull();
				else
					_fld__Page.Resolve(new CmsPage.PrimaryKey(((IOdbView)this).Provider,
						_fld__Application,_fld__PageID),this);
				return _fld__Page.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Page", _fld__Page, value);
			
				// Assigning null clears both key parts through their setters, so each one
				// unresolves the link and updates the foreign key.
				if(value == null)
				{
					Application = null;
					PageID = Guid.Empty;
					return;
				}
				// The page's primary key parts are read positionally as application string then id
				// Guid; the casts fail if the key has another shape.
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				Application = (string)keys[0];
				PageID = (System.Guid)keys[1];
			}
		}

		private string _fld__Url;
		private string _org__Url;

		[IndexAttribute("IX_CmsUrl_Url",Unique=true,Order=1)]
		[StringValue(Length=250)]
		public virtual string Url
		{
			get { return _fld__Url; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Url", _fld__Url, value);
				_fld__Url = value;
				FirePropertyChanged("Url");
			}
		}

		private string _fld__QueryString;
		private string _org__QueryString;

		/// <summary>
		/// QueryString has no declared length, and nn_verifyData checks only Application and Url.
		/// </summary>
		[StringValue()]
		public virtual string QueryString
		{
			get { return _fld__QueryString; }
			set
			{
				OdbClassHelper.CheckAssign(this, "QueryString", _fld__QueryString, value);
				_fld__QueryString = value;
				FirePropertyChanged("QueryString");
			}
		}

		private bool _fld__Active;
		private bool _org__Active;

		[BooleanValue()]
		public virtual bool Active
		{
			get { return _fld__Active; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Active", _fld__Active, value);
				_fld__Active = value;
				FirePropertyChanged("Active");
			}
		}

		private short _fld__Ordinal;
		private short _org__Ordinal;

		[ShortValue()]
		public virtual short Ordinal
		{
			get { return _fld__Ordinal; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Ordinal", _fld__Ordinal, value);
				_fld__Ordinal = value;
				FirePropertyChanged("Ordinal");
			}
		}

		private bool _fld__Redirect;
		private bool _org__Redirect;

		[BooleanValue()]
		public virtual bool Redirect
		{
			get { return _fld__Redirect; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Redirect", _fld__Redirect, value);
				_fld__Redirect = value;
				FirePropertyChanged("Redirect");
			}
		}		
		
		////////////////////////////////////////////////
		//// Property changed notification handling
		////////////////////////////////////////////////
		private PropertyChangedEventHandler propertyChanged;
		
		public event PropertyChangedEventHandler PropertyChanged
		{
			// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
			// calls are serialized.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {  propertyChanged += value;  }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {  propertyChanged -= value;  }
		}

		/// <summary>
		/// Virtual, so a subclass can intercept notifications. The delegate may be null when
		/// nothing is subscribed.
		/// </summary>
		public virtual void FirePropertyChanged(string propertyName) 
		{ OdbClassHelper.PropertyChanged(propertyChanged,this,propertyName); }
			
			
		/////////////////////////////////
		//// G E T   P R I M A R Y   K E Y 
		/////////////////////////////////
        ObKey IOdbClass.GetPrimaryKey()
		{
			// A key with either part missing becomes a null key. For example, an object whose ID
			// is still Guid.Empty gets a DBNull key.
			if(Application == null || ID == Guid.Empty) return new PrimaryKey(nn_provider,DBNull.Value);
			return new PrimaryKey(nn_provider,Application,ID);
		}
		
		////////////////////////////////////
		//// Load ds object data section 
		////////////////////////////////////
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// Loading is bracketed. BeginLoadClass comes first, the fields are filled next, and
			// EndLoadClass then sets state, transaction, provider and cache through ref.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			
			nn_LoadDSData(serInfo);
			
			return OdbClassHelper.EndLoadClass(this,serInfo,ref nn_state,ref nn_transaction,ref nn_provider,ref nn_cache);
		}
		
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			//// Load fields data 
			this._fld__Application = (string) serInfo.GetValue("Application", false);
			// The false and true flags read the current and the original value of the same column.
			this._org__Application = (string) serInfo.GetValue("Application", true);
			this._fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			this._org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			//// Set-up foreign keys
			this._fld__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", false));
			this._org__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", true));
			// Fresh key values may point to another page, so any earlier resolved Page is
			// discarded.
			this._fld__Page.Unresolve();
			
			//// Load fields data 
			this._fld__Url = (string) serInfo.GetValue("Url", false);
			this._org__Url = (string) serInfo.GetValue("Url", true);
			this._fld__QueryString = (string) serInfo.GetValue("QueryString", false);
			this._org__QueryString = (string) serInfo.GetValue("QueryString", true);
			this._fld__Active = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Active", false));
			this._org__Active = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Active", true));
			this._fld__Ordinal = ShortValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", false));
			this._org__Ordinal = ShortValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", true));
			this._fld__Redirect = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Redirect", false));
			this._org__Redirect = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Redirect", true));
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}
			
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// When this object was loaded as part of a group, the linked Page is read so it can be
			// preloaded along with it.
			if(LinkToAttribute.LoadedInGroup(loader, null)) LinkToAttribute.PreloadLink(Page);
		}
		
		/////////////////////////////////////
		//// Save ds object data section 
		/////////////////////////////////////
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			// The helper runs before the columns are written.
			OdbClassHelper.SaveClass(this, serInfo);
			
			nn_SaveDSData(serInfo);
		}
		
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Each column passes both current and original values, with Guid, bool and short
			// converted through their attribute helpers.
			serInfo.SetValue("Application", this, this._fld__Application,  this._org__Application, typeof(System.String));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(this._fld__ID), GuidValueAttribute.ValueToDS(this._org__ID), typeof(System.Guid));
			serInfo.SetValue("PageID", this, GuidValueAttribute.ValueToDS(this._fld__PageID), GuidValueAttribute.ValueToDS(this._org__PageID), typeof(System.Guid));
			serInfo.SetValue("Url", this, this._fld__Url,  this._org__Url, typeof(System.String));
			serInfo.SetValue("QueryString", this, this._fld__QueryString,  this._org__QueryString, typeof(System.String));
			serInfo.SetValue("Active", this, BooleanValueAttribute.SaveAsBool(this._fld__Active), BooleanValueAttribute.SaveAsBool(this._org__Active), typeof(System.Boolean));
			serInfo.SetValue("Ordinal", this, ShortValueAttribute.ValueToDS(this._fld__Ordinal), ShortValueAttribute.ValueToDS(this._org__Ordinal), typeof(System.Int16));
			serInfo.SetValue("Redirect", this, BooleanValueAttribute.SaveAsBool(this._fld__Redirect), BooleanValueAttribute.SaveAsBool(this._org__Redirect), typeof(System.Boolean));
		}
		
		////////////////////////////////////////
		//// TransientPersistent section 
		////////////////////////////////////////
		
		/// <summary>TransientPersistent method for new CmsUrl objects.</summary>
		/// <param name="tran">Transaction to enlist the new object into. 
		/// Optional.</param>
		/// <param name="provider">OdbDataProvider to create the new object 
		/// with. Optional.</param>
		/// <param name="cache">ObDataCache to register new object with. Optional.</param>
		public virtual void Create(Transaction tran,
			OdbDataProvider provider,
			ObDataCache cache)
		{
			// ID is generated first, and then nn_committed copies every current value into the
			// originals. After that, an undo returns to the created values rather than to
			// defaults. Registration with the transaction, provider and cache comes last.
			if(_fld__ID == Guid.Empty) _fld__ID = Guid.NewGuid();
			nn_committed();
			OdbClassHelper.CreateClass(this,tran,provider,cache,ref nn_state,ref nn_provider,ref nn_cache);
		}
		
		/// <summary>UndeleteMethod.</summary>
		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this,ref nn_state);
		}
		
		/// <summary>Attach method for Intemp objects.</summary>
		void IOdbView.Attach(OdbDataProvider provider,	ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this,provider,cache,ref nn_state,ref nn_provider,ref nn_cache);
		}
		
		/// <summary>Delete method for CmsUrl objects.</summary>
		public virtual void Delete()
		{
			// The overridable hook runs before DeleteClass changes the state.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this,ref nn_state);
		}
		
		/// <summary>Custom delete method.</summary>
		protected virtual void nn_DeleteObject()
		{
		}
		
		/// <summary>BeforeCommitMethod.</summary>
		void IOdbClass.BeginCommit()
		{
			// Helper verification runs first, then the class-level length checks.
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}
		
		/// <summary>Custom method for verifying saved data.</summary>
		protected virtual void nn_verifyData()
		{
			// The limits match the StringValue lengths. A 251-character Url throws LengthException
			// before the commit proceeds.
			if(Application != null && Application.Length > 50 )
				throw new LengthException("Application", 50);
			if(Url != null && Url.Length > 250 )
				throw new LengthException("Url", 250);
		}
		
		/// <summary>EnlistTransaction method.</summary>
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this,tran,undo,ref nn_transaction, ref nn_state);
			// After detaching from the transaction, the values are rolled back on undo; otherwise
			// the current values become the new originals.
			if(undo) nn_undo(); else nn_committed();
		}
		
		/// <summary>UndoingTransaction</summary>
		protected virtual void nn_undo()
		{
			// Every column is restored, and the Page link is unresolved because Application or
			// PageID may have changed back.
			this._fld__Application = this._org__Application;
			this._fld__ID = this._org__ID;
			this._fld__PageID = _org__PageID;
			this._fld__Page.Unresolve();
			this._fld__Url = this._org__Url;
			this._fld__QueryString = this._org__QueryString;
			this._fld__Active = this._org__Active;
			this._fld__Ordinal = this._org__Ordinal;
			this._fld__Redirect = this._org__Redirect;
		}
		
		/// <summary>CommittedTransaction</summary>
		protected virtual void nn_committed()
		{
			// Page is left as it is because the current key values do not change here.
			this._org__Application = this._fld__Application;
			this._org__ID = this._fld__ID;
			this._org__PageID = this._fld__PageID;
			this._org__Url = this._fld__Url;
			this._org__QueryString = this._fld__QueryString;
			this._org__Active = this._fld__Active;
			this._org__Ordinal = this._fld__Ordinal;
			this._org__Redirect = this._fld__Redirect;
		}
		
		/////////////////////////////
		//// Declaration of sub-classes
		/////////////////////////////
		
		/// <summary>PrimaryKey implementation for CmsUrl objects.</summary>
		public class PrimaryKey : ObKey
		{
			/// <summary>
			/// Holds the two primary key parts, Application and ID.
			/// </summary>
			private string f__Application;
			private System.Guid f__ID;
			
			
			public PrimaryKey(OdbDataProvider _provider, 
					string p__Application, 
			        Guid p__ID 
				):base(_provider)
			{
					f__Application = p__Application; 
					f__ID = p__ID; 
			}
			
			/// <summary>
			/// Rebuilds from any key whose Keys() returns an application string then a Guid.
			/// </summary>
			public PrimaryKey(ObKey key):base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
			}

			/// <summary>
			/// Builds the null key used when a key part is missing.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null):base(_provider,_null){}


			/// <summary>
			/// Casts the other key to PrimaryKey, so it is meant only for keys of this class.
			/// </summary>
			protected override bool KeysEqual(ObKey key)
			{
				// Application is compared by string value.
				return
					this.f__Application == ((PrimaryKey)key).f__Application &&
					this.f__ID.Equals(((PrimaryKey)key).f__ID);
			}
			/// <summary>
			/// Combines the hashes of both parts through AddHash.
			/// </summary>
			protected override int KeysHash()
			{
				return
					AddHash(f__Application.GetHashCode(),
					f__ID.GetHashCode());
			}
			/// <summary>
			/// The order application then ID matches the ObKey constructor above.
			/// </summary>
			public override object[] Keys()
			{
				object[] values = new object[2];
				values[0] = f__Application;
				values[1] = f__ID;
				return values;
			}
		}

		/// <summary>ForeignKey  to the CmsPage object.</summary>
		public class FK__Page : ObKey
		{
			/// <summary>
			/// Mirrors the CmsPage key using this row's Application and PageID.
			/// </summary>
			private string f__Application;
			private Guid f__PageID;
			
			public FK__Page(OdbDataProvider _provider,string p__Application,Guid p__PageID):base(_provider)
			{
				f__Application = p__Application;
				f__PageID = p__PageID;
			}
			
			public FK__Page(ObKey key):base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string) keys[0];
				f__PageID = (Guid) keys[1];
			}

			public FK__Page(OdbDataProvider _provider, DBNull _null):base(_provider,_null){}

			/// <summary>
			/// Both the application and the page id must match.
			/// </summary>
			protected override bool KeysEqual(ObKey key)
			{
				return
					this.f__Application == ((FK__Page)key).f__Application &&
					this.f__PageID.Equals(((FK__Page)key).f__PageID);
			}
			protected override int KeysHash()
			{
				return
					AddHash(f__Application.GetHashCode(),
					f__PageID.GetHashCode());
			}
			/// <summary>
			/// Returns the parts in constructor order, application then page id.
			/// </summary>
			public override object[] Keys()
			{
				object[] values = new object[2];
				values[0] = f__Application;
				values[1] = f__PageID;
				return values;
			}
		}
	
		/// <summary>
		/// Both lookups forward to overridable methods so subclasses can add more foreign keys.
		/// </summary>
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
			switch(index)
			{
				// Index 0 is the only foreign key, to CmsPage; any other index returns null.
				case 0:
					{
						if(_fld__Application == null || _fld__PageID == Guid.Empty) return new FK__Page(((IOdbView)this).Provider, DBNull.Value);
						return new FK__Page(((IOdbView)this).Provider, _fld__Application, _fld__PageID);
					}
				default: break;
			}
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(System.Type keyType)
		{
			// Setters pass typeof(FK__Page) to UpdateFK, which arrives here. As in the index
			// overload, a missing part gives a DBNull key, and an unknown type returns null.
			if(keyType == typeof(FK__Page))
			{
				if(_fld__Application == null ||
				_fld__PageID == Guid.Empty)
					return new FK__Page(((IOdbView)this).Provider, DBNull.Value);
				return new FK__Page(((IOdbView)this).Provider, _fld__Application, _fld__PageID);
			}
			return null;
		}
	
	}

}

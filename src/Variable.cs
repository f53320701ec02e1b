/*
 * Maps a named string variable to the sf_CmsVariables table, keyed by the pair Application and
 * Name. Each column keeps a current value (_fld) and a baseline (_org). Loading fills both,
 * setters change only the current one, committing copies current into baseline, and undoing copies
 * baseline back into current. OdbClassHelper drives the state, provider, cache and transaction
 * changes, while the nn_ methods are the class's own hooks for data copying, validation and
 * rollback.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Data
{
[DataSource()]
[NObject(ClassName="Telerik.Cms.Data.Variable",TableName="sf_CmsVariables")]
public class Variable : IOdbClass, IOdbView, INotifyPropertyChanged
{
	#region Class Variables

	private OdbDataProvider nn_provider;
	private ObDataCache nn_cache;
	private Transaction nn_transaction;
	private OdbObjectStates nn_state; 

	#endregion

	#region Column Variables

	/// <summary>
	/// Each _fld field is the live value and its _org pair is the last loaded or committed value
	/// that nn_undo restores.
	/// </summary>
	private System.String _fld__Application;
	private System.String _org__Application;
	private System.String _fld__Name;
	private System.String _org__Name;
	private System.String _fld__Value;
	private System.String _org__Value;

	#endregion

	#region Constructor/Destructor

	public Variable()
	{
		OdbClassHelper.ContructClass(this);
 	}

	#endregion 

	#region IOdbView Members.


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
		
	#endregion

	#region Properties

	/// <summary>
	/// The first key column, limited to 50 characters; nn_verifyData enforces that limit at commit.
	/// </summary>
	[StringValue(Length=50)]
	[NControlProperty(Nolics.ORMapper.Base.NControlPropertyTypes.Optional)]
	public virtual System.String Application
	{
		set 
		{ 
			// Key columns go through CheckCPAssign, while Value uses CheckAssign, so the mapper
			// can treat key changes differently.
			OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
			_fld__Application = value;
			FirePropertyChanged("Application");
		}
	
		get { return _fld__Application; }
	}
	
	/// <summary>
	/// Second key column (Ordinal=1), limited to 250 characters.
	/// </summary>
	[StringValue(Length=250)]
	[NControlProperty(Nolics.ORMapper.Base.NControlPropertyTypes.Optional, Ordinal=1)]
	public virtual System.String Name
	{
		set 
		{ 
			OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value);
			_fld__Name = value;
			FirePropertyChanged("Name");
		}
	
		get { return _fld__Name; }
	}
	
	[StringValue(Length=250)]
	public virtual System.String Value
	{
		set 
		{ 
			OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
			_fld__Value = value;
			FirePropertyChanged("Value");
		}
	
		get { return _fld__Value; }
	}
	
	#endregion

	#region INotifyPropertyChanged Members (and FirePropertyChanged)

	private PropertyChangedEventHandler propertyChangedHandlers;

	public event PropertyChangedEventHandler PropertyChanged  
	{
		// Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe calls
		// do not lose handlers.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add { propertyChangedHandlers +=value; }
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove { propertyChangedHandlers -= value; }
	}

	public virtual void FirePropertyChanged(string propertyName)
	{
		OdbClassHelper.PropertyChanged(propertyChangedHandlers, this, propertyName);
	}

	#endregion

	#region Primary Key

	/// <summary>
	/// Composite key whose Keys() order is Application and then Name; the ObKey constructor reads
	/// that same order back by index.
	/// </summary>
	public class PrimaryKey : ObKey
	{
		#region Primary Key Variables

		private System.String f__Application;
		private System.String f__Name;

		#endregion

		#region Constructors

		public PrimaryKey(OdbDataProvider _provider, System.String p__Application,System.String p__Name) 
			: base(_provider)
		{
			this.f__Application = p__Application;
			this.f__Name = p__Name;
		}

		public PrimaryKey(ObKey key) : base(key)
		{
			object[] keys = key.Keys();
			this.f__Application = (System.String)keys[0];
			this.f__Name = (System.String)keys[1];
	
		}

		/// <summary>
		/// Builds the empty key used when either key part is null.
		/// </summary>
		public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) : base(_provider, _null) {}
	
		protected override bool KeysEqual(ObKey key)
		{
			return f__Application == ((PrimaryKey)key).f__Application && f__Name == ((PrimaryKey)key).f__Name;
		}

		protected override int KeysHash()
		{
			return AddHash(f__Application.GetHashCode(), f__Name.GetHashCode());
		}

		public override object[] Keys()
		{
			object[] keys = new object[2];
			keys[0] = this.f__Application;
			keys[1] = this.f__Name;
			return keys;
		}

		#endregion
	}

	ObKey IOdbClass.GetPrimaryKey()
	{
		// A key with any null part becomes a DBNull key instead of a partial key.
		if (_fld__Application == null || _fld__Name == null) return new PrimaryKey(nn_provider,DBNull.Value);
        return new PrimaryKey(nn_provider, _fld__Application , _fld__Name);
	}	


	#endregion Primary Key

	#region Initialize Data (IOdbView).

	/// <summary>
	/// Load sequence: helper setup, then copying the columns, then the helper finishing the load
	/// and writing the state, transaction, provider and cache fields by ref.
	/// </summary>
	IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
	{
		OdbClassHelper.BeginLoadClass(this, serInfo);
		nn_LoadDSData(serInfo);
		return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
	}	

	protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
	{
		// The false flag reads the current column value and true reads the original, which fills
		// the _fld/_org pairs.
		_fld__Application = (System.String)serInfo.GetValue("Application", false);
		_org__Application = (System.String)serInfo.GetValue("Application", true);
		_fld__Name = (System.String)serInfo.GetValue("Name", false);
		_org__Name = (System.String)serInfo.GetValue("Name", true);
		_fld__Value = (System.String)serInfo.GetValue("Value", false);
		_org__Value = (System.String)serInfo.GetValue("Value", true);
	}	

	void IOdbView.LoadedDSData(GroupLoader loader)
	{
		nn_LoadedDSData(loader);
	}

	protected virtual void nn_LoadedDSData(GroupLoader loader)
	{
	}	

	void IOdbView.SaveDSData(OdbSerializationSave serInfo)
	{
		OdbClassHelper.SaveClass(this, serInfo);
		nn_SaveDSData(serInfo);
	}

	protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
	{
		// Passes the current and the baseline value so the mapper can compare them.
		serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(System.String));
		serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(System.String));
		serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(System.String));
	}	

	#endregion Initialize Data (IOdbView).

	#region Changing State

	public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
	{
	    // The current values become the baseline first, so a later undo returns to the values held
	    // at creation rather than to nulls.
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
		// The hook runs before the helper changes the state.
		nn_DeleteObject();
		OdbClassHelper.DeleteClass(this, ref nn_state);
	}

	protected virtual void nn_DeleteObject()
	{
	}
	#endregion Changing State

	#region Commit/Undo Methods

	void IOdbClass.BeginCommit()
	{
		OdbClassHelper.VerifyClass(this);
		nn_verifyData();
	}

	/// <summary>
	/// Length limits mirror the StringValue attributes (50, 250, 250); a null value passes, and a
	/// value of 251 characters in Name throws LengthException.
	/// </summary>
	protected virtual void nn_verifyData()
	{
		if (Application != null && Application.Length > 50) throw new LengthException("Application", 50);
		if (Name != null && Name.Length > 250) throw new LengthException("Name", 250);
		if (Value != null && Value.Length > 250) throw new LengthException("Value", 250);
	}	

	void IOdbClass.Join (Transaction tran)
	{
		OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
	}

	void IOdbClass.Leave(Transaction tran, bool undo)
	{
		// The helper updates the transaction and state first, and then the values are either
		// rolled back or adopted as the new baseline.
		OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);

		if(undo)
			nn_undo();
		else
			nn_committed();
	}
	
	protected virtual void nn_undo()
	{
		_fld__Application = _org__Application;
		_fld__Name = _org__Name;
		_fld__Value = _org__Value;
	}	

	protected virtual void nn_committed()
	{
		_org__Application = _fld__Application;
		_org__Name = _fld__Name;
		_org__Value = _fld__Value;
	}
	#endregion Commit/Undo Methods
	
	#region Foreign Keys

	/// <summary>
	/// Both lookups return null because this class declares no foreign keys; subclasses can
	/// override the nn_ hooks.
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
		return null;
	}

	protected virtual ObKey nn_GetForeignKey(Type keyType)
	{
		return null;
	}	
	#endregion
}
}

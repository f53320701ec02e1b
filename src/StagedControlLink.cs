/*
 * Maps one row of table sf_StagedCtrlLinks to an object keyed by language, page and control, with
 * lazy links to its StagedPage and its CmsWebControl. Each column is held twice, as a current
 * value and as an original value. Setters route through OdbClassHelper checks, raise
 * PropertyChanged and, for key columns, drop the cached linked object and refresh the matching
 * foreign key. Load and save move both value sets through the serialization objects. Leaving a
 * transaction either restores the originals (undo) or makes the current values the new originals
 * (commit). Nested key classes build the primary key and the two foreign keys, and each becomes a
 * DBNull key when any of its parts is zero or an empty Guid.
 */
namespace Telerik.Cms.Data {
  using System;
  using System.Data;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;
  using Nolics.ORMapper.Base;

  // *********************************************************************
  // Table sf_StagedCtrlLinks
  // *********************************************************************
  [DataSourceAttribute()]
  [NObjectAttribute(TableName = "sf_StagedCtrlLinks")]
  public class StagedControlLink : IOdbClass, IOdbView, INotifyPropertyChanged {
  #region Constructor
    public StagedControlLink() {
      OdbClassHelper.ContructClass(this);
    }
  #endregion
  #region Private Members
    /// <summary>
    /// These four fields are changed only through ref arguments to OdbClassHelper methods
    /// (EndLoadClass, CreateClass, AttachProvider, DeleteClass, UndeleteClass,
    /// Join/LeaveTransaction), and the explicit interface properties below expose them.
    /// </summary>
    private OdbDataProvider nn_provider = null;
    private ObDataCache nn_cache = null;
    private Transaction nn_transaction = null;
    private OdbObjectStates nn_state;
    /// <summary>
    /// Each column has a _fld__ (current) and _org__ (original) pair: nn_undo copies original into
    /// current, nn_committed copies current into original, and nn_SaveDSData passes both to
    /// SetValue.
    /// </summary>
    private int _fld__LangID;
    private int _org__LangID; 
    private Guid _fld__PageID;
    private Guid _org__PageID; 
    private Guid _fld__ControlID;
    private Guid _org__ControlID; 
    private int _fld__Version;
    private int _org__Version; 
    /// <summary>
    /// Cached linked objects. They are unresolved whenever a key column they depend on changes and
    /// are resolved again lazily by the Page and Control getters.
    /// </summary>
    private LinkToValue<StagedPage> _fld__Page;
    private LinkToValue<CmsWebControl> _fld__Control;
    private string _fld__ContainerID;
    private string _org__ContainerID; 
    private int _fld__Ordinal;
    private int _org__Ordinal; 

  #endregion
  #region Provider And Cache implementation

    OdbDataProvider IOdbView.Provider {
      get {return nn_provider;}
    }

    ObDataCache IOdbView.Cache {
      get {return nn_cache;}
    }

    OdbObjectStates IOdbClass.CurrentState {
      get {return nn_state;}
    }

    Transaction IOdbClass.CurrentTransaction {
      get {return nn_transaction;}
    }

  #endregion
  #region Properties

    /// <summary>
    /// LangID, PageID and ControlID use CheckCPAssign, while the other columns use CheckAssign;
    /// these three are the parts of the primary key built in GetPrimaryKey.
    /// </summary>
    [NControlPropertyAttribute(NControlPropertyTypes.DPE)]
    [IntegerValueAttribute()]
    public virtual int LangID {
      get {
        return _fld__LangID;
      }
      // The order is: check, store, notify, then unresolve Page so the next read loads by the new
      // key, then refresh FK__Page; LangID is part of both the primary key and the Page link.
      set {
        OdbClassHelper.CheckCPAssign(this, "LangID", _fld__LangID, value); 
        _fld__LangID = value;
        FirePropertyChanged("LangID");
        _fld__Page.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Page));
      }
    }

    [NControlPropertyAttribute(NControlPropertyTypes.DPE, Ordinal = 1)]
    [GuidValueAttribute()]
    public virtual Guid PageID {
      get {
        return _fld__PageID;
      }
      // Same sequence as LangID; PageID is the second part of both the primary key and the Page
      // foreign key.
      set {
        OdbClassHelper.CheckCPAssign(this, "PageID", _fld__PageID, value); 
        _fld__PageID = value;
        FirePropertyChanged("PageID");
        _fld__Page.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Page));
      }
    }

    [NControlPropertyAttribute(NControlPropertyTypes.DPE, Ordinal = 2)]
    [GuidValueAttribute()]
    public virtual Guid ControlID {
      get {
        return _fld__ControlID;
      }
      // ControlID belongs to the primary key and to the Control link only, so only Control is
      // unresolved here.
      set {
        OdbClassHelper.CheckCPAssign(this, "ControlID", _fld__ControlID, value); 
        _fld__ControlID = value;
        FirePropertyChanged("ControlID");
        _fld__Control.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Control));
      }
    }

    [IntegerValueAttribute()]
    public virtual int Version {
      get {
        return _fld__Version;
      }
      // Version is not in the primary key but is the third part of the Page foreign key; changing
      // it from 3 to 4 makes the next Page read resolve StagedPage (LangID, PageID, 4).
      set {
        OdbClassHelper.CheckAssign(this, "Version", _fld__Version, value); 
        _fld__Version = value;
        FirePropertyChanged("Version");
        _fld__Page.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Page));
      }
    }


    /// <summary>
    /// The LinkFields order LangID, PageID, Version matches the argument order of
    /// StagedPage.PrimaryKey and the key positions read in the setter.
    /// </summary>
    [LinkToAttribute(LinkFields = "LangID,PageID,Version", Indexed = true, Constraint = ConstraintModes.Default)]
    public virtual StagedPage Page {
      get {
        // Any zero or empty part counts as no page: for example LangID 1 with a set PageID but
        // Version 0 is resolved as null rather than looked up.
        if((_fld__LangID == 0) ||  (_fld__PageID == default(Guid)) ||  (_fld__Version == 0)) {
          _fld__Page.ResolveNull();
        } else {
          _fld__Page.Resolve(new StagedPage.PrimaryKey(((IOdbView)this).Provider, _fld__LangID, _fld__PageID, _fld__Version), this);
        }
        return _fld__Page.Value;
      }
      set {
        // Assigning null zeroes all three key columns, and assigning a page copies its key parts;
        // each assignment goes through the property setters, so every part raises its own
        // PropertyChanged and Unresolve/UpdateFK.
        OdbClassHelper.CheckLinkAssign(this, "Page", _fld__Page, value); 
        if(value == null) {
          LangID = 0;
          PageID = default(Guid);
          Version = 0;

        } else {
          // Key parts are taken by position (0 LangID, 1 PageID, 2 Version), so a target key of
          // another shape fails the casts.
          object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
          LangID = (int) keys[0];
          PageID = (Guid) keys[1];
          Version = (int) keys[2];
        }
      }
    }


    [LinkToAttribute(LinkFields = "ControlID", Indexed = true, Constraint = ConstraintModes.Default)]
    public virtual CmsWebControl Control {
      get {
        // An empty Guid means no control and resolves as null; otherwise the lookup uses a
        // WebControlBase.PrimaryKey built from ControlID.
        if(_fld__ControlID == default(Guid)) {
          _fld__Control.ResolveNull();
        } else {
          _fld__Control.Resolve(new WebControlBase.PrimaryKey(((IOdbView)this).Provider, _fld__ControlID), this);
        }
        return _fld__Control.Value;
      }
      set {
        OdbClassHelper.CheckLinkAssign(this, "Control", _fld__Control, value); 
        if(value == null) {
          ControlID = default(Guid);

        } else {
          // Only the first element of the control's key is used, as ControlID.
          object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
          ControlID = (Guid) keys[0];
        }
      }
    }

    /// <summary>
    /// The 50-character limit is not checked on assignment; nn_verifyData enforces it when a commit
    /// begins.
    /// </summary>
    [StringValueAttribute(Length = 50)]
    public virtual string ContainerID {
      get {
        return _fld__ContainerID;
      }
      set {
        OdbClassHelper.CheckAssign(this, "ContainerID", _fld__ContainerID, value); 
        _fld__ContainerID = value;
        FirePropertyChanged("ContainerID");
      }
    }

    /// <summary>
    /// Plain column with no link or key role, so the setter does not unresolve anything.
    /// </summary>
    [IntegerValueAttribute()]
    public virtual int Ordinal {
      get {
        return _fld__Ordinal;
      }
      set {
        OdbClassHelper.CheckAssign(this, "Ordinal", _fld__Ordinal, value); 
        _fld__Ordinal = value;
        FirePropertyChanged("Ordinal");
      }
    }


  #endregion
  #region Property Changed

    public event PropertyChangedEventHandler PropertyChanged;
    
    /// <summary>
    /// Each setter calls this after storing the new value, so handlers read the updated property.
    /// </summary>
    public virtual void FirePropertyChanged(string propertyName) {
        OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
    }

  #endregion
  #region Get Primary Key (IOdbClass)

    /// <summary>
    /// Version is not part of this key. If LangID is 0, or PageID or ControlID is empty, a DBNull
    /// key is returned instead of a partial one.
    /// </summary>
    ObKey IOdbClass.GetPrimaryKey() {
      if((_fld__LangID == 0) ||  (_fld__PageID == default(Guid)) ||  (_fld__ControlID == default(Guid))) {
        return new StagedControlLink.PrimaryKey(nn_provider, DBNull.Value);
      }
      return new StagedControlLink.PrimaryKey(nn_provider, _fld__LangID, _fld__PageID, _fld__ControlID);
    }

  #endregion
  #region LoadDSData (IOdbView)

    /// <summary>
    /// BeginLoadClass runs before the columns are read, and EndLoadClass then fills the provider,
    /// cache, transaction and state fields and supplies the returned view.
    /// </summary>
    IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo) {
      OdbClassHelper.BeginLoadClass(this, serInfo);
      nn_LoadDSData(serInfo);
      return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
    }

    /// <summary>
    /// Each column is read twice: the false flag feeds the current field and true feeds the
    /// original. Links are unresolved because their key fields have just been replaced.
    /// </summary>
    protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo) {
      _fld__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", false));
      _org__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", true));
      _fld__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", false));
      _org__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", true));
      _fld__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", false));
      _org__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", true));
      _fld__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", false));
      _org__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", true));
      _fld__Page.Unresolve();
      _fld__Control.Unresolve();
      // ContainerID is cast directly, with no ValueFromDS conversion as the other columns have.
      _fld__ContainerID = (string) serInfo.GetValue("ContainerID", false);
      _org__ContainerID = (string) serInfo.GetValue("ContainerID", true);
      _fld__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", false));
      _org__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", true));

    }

  #endregion
  #region LoadedDSData (IOdbView)

    void IOdbView.LoadedDSData(GroupLoader loader) {
      nn_LoadedDSData(loader);
    }

    /// <summary>
    /// When LoadedInGroup reports true, reading Page or Control resolves the link through the
    /// getters, and the result is handed to PreloadLink.
    /// </summary>
    protected virtual void nn_LoadedDSData(GroupLoader loader) {
      if(LinkToAttribute.LoadedInGroup(loader, null)) {
        LinkToAttribute.PreloadLink(Page);
      }
      if(LinkToAttribute.LoadedInGroup(loader, null)) {
        LinkToAttribute.PreloadLink(Control);
      }
    }

  #endregion
  #region SaveDSData (IOdbView)

    /// <summary>
    /// SaveClass runs first, and then each column is written with its current and original values.
    /// </summary>
    void IOdbView.SaveDSData(OdbSerializationSave serInfo) {
      OdbClassHelper.SaveClass(this, serInfo);
      nn_SaveDSData(serInfo);
    }

    protected virtual void nn_SaveDSData(OdbSerializationSave serInfo) {
      serInfo.SetValue("LangID", this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_org__LangID), typeof(int));
      serInfo.SetValue("PageID", this, GuidValueAttribute.ValueToDS(_fld__PageID), GuidValueAttribute.ValueToDS(_org__PageID), typeof(Guid));
      serInfo.SetValue("ControlID", this, GuidValueAttribute.ValueToDS(_fld__ControlID), GuidValueAttribute.ValueToDS(_org__ControlID), typeof(Guid));
      serInfo.SetValue("Version", this, IntegerValueAttribute.ValueToDS(_fld__Version), IntegerValueAttribute.ValueToDS(_org__Version), typeof(int));
      serInfo.SetValue("ContainerID", this, _fld__ContainerID, _org__ContainerID, typeof(string));
      serInfo.SetValue("Ordinal", this, IntegerValueAttribute.ValueToDS(_fld__Ordinal), IntegerValueAttribute.ValueToDS(_org__Ordinal), typeof(int));
    }

  #endregion
  #region Create (IOdbView)

    /// <summary>
    /// nn_committed runs first, so the values at creation become the originals that a later undo
    /// restores.
    /// </summary>
    public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) {
      nn_committed();
      OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
    }

  #endregion
  #region Undelete (IOdbClass)

    void IOdbClass.Undelete() {
      OdbClassHelper.UndeleteClass(this, ref nn_state);
    }

  #endregion
  #region Attach (IOdbView)

    void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache) {
      OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
    }

  #endregion
  #region Delete

    /// <summary>
    /// The nn_DeleteObject hook is empty here and runs before DeleteClass changes the state.
    /// </summary>
    public virtual void Delete() {
      nn_DeleteObject();
      OdbClassHelper.DeleteClass(this, ref nn_state);
    }
    
    protected virtual void nn_DeleteObject() {
    }
      
  #endregion
  #region BeginCommit (IOdbClass)

    /// <summary>
    /// The helper verification runs first, then nn_verifyData. ContainerID null passes, and more
    /// than 50 characters throws LengthException.
    /// </summary>
    void IOdbClass.BeginCommit() {
      OdbClassHelper.VerifyClass(this);
      nn_verifyData();
    }

    protected virtual void nn_verifyData() {
      if(((ContainerID != null) && (ContainerID.Length > 50))) {
        throw new LengthException("ContainerID", 50);
      }
    }


  #endregion
  #region Join and Leave Transaction

    void IOdbClass.Join(Transaction tran) {
      OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
    }

    /// <summary>
    /// After the helper updates the transaction and state, undo restores the original values;
    /// otherwise the current values become the originals for the next round.
    /// </summary>
    void IOdbClass.Leave(Transaction tran, bool undo) {
      OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
      if(undo) {
        nn_undo();
      } else {
        nn_committed();
      }
    }

    /// <summary>
    /// Page and Control are unresolved because their key fields may have changed back; no
    /// PropertyChanged events are raised and UpdateFK is not called here.
    /// </summary>
    protected virtual void nn_undo() {
      _fld__LangID = _org__LangID;
      _fld__PageID = _org__PageID;
      _fld__ControlID = _org__ControlID;
      _fld__Version = _org__Version;
      _fld__Page.Unresolve();
      _fld__Control.Unresolve();
      _fld__ContainerID = _org__ContainerID;
      _fld__Ordinal = _org__Ordinal;
    }

    /// <summary>
    /// Links are left alone because the current key values do not change.
    /// </summary>
    protected virtual void nn_committed() {
      _org__LangID = _fld__LangID;
      _org__PageID = _fld__PageID;
      _org__ControlID = _fld__ControlID;
      _org__Version = _fld__Version;
      _org__ContainerID = _fld__ContainerID;
      _org__Ordinal = _fld__Ordinal;
    }

  #endregion
  #region Key

    /// <summary>
    /// Three-part key whose equality and hash cover LangID, PageID and ControlID. Keys returns them
    /// in constructor order, which the copy constructor and the link setters rely on.
    /// </summary>
    public class PrimaryKey : ObKey {
      private int f__LangID;
      private Guid f__PageID;
      private Guid f__ControlID;
  
      public PrimaryKey(OdbDataProvider _provider, int p__LangID, Guid p__PageID, Guid p__ControlID) : base(_provider) {
        f__LangID = p__LangID;
        f__PageID = p__PageID;
        f__ControlID = p__ControlID;
      }
      /// <summary>
      /// Copies another key by position and needs the types int, Guid, Guid at positions 0 to 2.
      /// </summary>
      public PrimaryKey(ObKey key) : base(key) {
        object[] keys = key.Keys();
        f__LangID = (int)keys[0];
        f__PageID = (Guid)keys[1];
        f__ControlID = (Guid)keys[2];
      }
      /// <summary>
      /// Builds the null key that GetPrimaryKey returns when a key part is zero or empty.
      /// </summary>
      public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) {
      }
  
      protected override bool KeysEqual(ObKey key) {
        // The argument is cast straight to this key type, so comparing against a key of another
        // type throws instead of returning false.
        return ((f__LangID == ((StagedControlLink.PrimaryKey)key).f__LangID) && ( f__PageID == ((StagedControlLink.PrimaryKey)key).f__PageID) && ( f__ControlID == ((StagedControlLink.PrimaryKey)key).f__ControlID));
      }
  
      protected override int KeysHash() {
        // AddHash folds the three part hashes in order, so equal keys always give equal hashes.
        return (AddHash(AddHash(f__LangID.GetHashCode(),  f__PageID.GetHashCode()),   f__ControlID.GetHashCode()));
      }
  
      public override object[] Keys() {
        object[] keys = new object[3];
        keys[0] = f__LangID;
        keys[1] = f__PageID;
        keys[2] = f__ControlID;
        return keys;
      }
    }
    
  #endregion
   #region FK__Page
    /// <summary>
    /// Same shape as PrimaryKey but with Version in place of ControlID, matching the parts the Page
    /// link and the FK__Page updates use.
    /// </summary>
    public class FK__Page : ObKey {
      private int f__LangID;
      private Guid f__PageID;
      private int f__Version;
  
      public FK__Page(OdbDataProvider _provider, int p__LangID, Guid p__PageID, int p__Version) : base(_provider) {
        f__LangID = p__LangID;
        f__PageID = p__PageID;
        f__Version = p__Version;
      }
      public FK__Page(ObKey key) : base(key) {
        object[] keys = key.Keys();
        f__LangID = (int)keys[0];
        f__PageID = (Guid)keys[1];
        f__Version = (int)keys[2];
      }
      public FK__Page(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) {
      }
  
      protected override bool KeysEqual(ObKey key) {
        return ((f__LangID == ((StagedControlLink.FK__Page)key).f__LangID) && ( f__PageID == ((StagedControlLink.FK__Page)key).f__PageID) && ( f__Version == ((StagedControlLink.FK__Page)key).f__Version));
      }
  
      protected override int KeysHash() {
        return (AddHash(AddHash(f__LangID.GetHashCode(),  f__PageID.GetHashCode()),   f__Version.GetHashCode()));
      }
  
      public override object[] Keys() {
        object[] keys = new object[3];
        keys[0] = f__LangID;
        keys[1] = f__PageID;
        keys[2] = f__Version;
        return keys;
      }
    }
      #endregion
   #region FK__Control
    /// <summary>
    /// Single-Guid foreign key for the Control link; it is a DBNull key when ControlID is empty.
    /// </summary>
    public class FK__Control : ObKey {
      private Guid f__ControlID;
  
      public FK__Control(OdbDataProvider _provider, Guid p__ControlID) : base(_provider) {
        f__ControlID = p__ControlID;
      }
      public FK__Control(ObKey key) : base(key) {
        object[] keys = key.Keys();
        f__ControlID = (Guid)keys[0];
      }
      public FK__Control(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) {
      }
  
      protected override bool KeysEqual(ObKey key) {
        return (f__ControlID == ((StagedControlLink.FK__Control)key).f__ControlID);
      }
  
      protected override int KeysHash() {
        return (f__ControlID.GetHashCode());
      }
  
      public override object[] Keys() {
        object[] keys = new object[1];
        keys[0] = f__ControlID;
        return keys;
      }
    }
  #endregion
  #region GetForeignKey (IOdbClass)

    ObKey IOdbClass.GetForeignKey(int index) {
      return nn_GetForeignKey(index);
    }

    ObKey IOdbClass.GetForeignKey(Type keyType) {
      return nn_GetForeignKey(keyType);
    }

    /// <summary>
    /// Index 0 gives the Page key and 1 the Control key; any other index returns null. The zero and
    /// empty checks match the getters, so an unset link yields a DBNull key.
    /// </summary>
    protected virtual ObKey nn_GetForeignKey(int index) {
      if(index == 0) {
        if((_fld__LangID == 0) ||  (_fld__PageID == default(Guid)) ||  (_fld__Version == 0)) {
          return new StagedControlLink.FK__Page(((IOdbView)this).Provider, DBNull.Value);
        }
        return new StagedControlLink.FK__Page(((IOdbView)this).Provider, _fld__LangID, _fld__PageID, _fld__Version);

      }
      else if(index == 1) {
        if(_fld__ControlID == default(Guid)) {
          return new StagedControlLink.FK__Control(((IOdbView)this).Provider, DBNull.Value);
        }
        return new StagedControlLink.FK__Control(((IOdbView)this).Provider, _fld__ControlID);

      }
      return null;
    }

    /// <summary>
    /// Mirrors the index overload, matching on the nested key type, which is what the setters pass
    /// to UpdateFK; an unknown type returns null.
    /// </summary>
    protected virtual ObKey nn_GetForeignKey(Type keyType) {
      if(keyType == typeof(StagedControlLink.FK__Page)) {
        if((_fld__LangID == 0) ||  (_fld__PageID == default(Guid)) ||  (_fld__Version == 0)) {
          return new StagedControlLink.FK__Page(((IOdbView)this).Provider, DBNull.Value);
        }
        return new StagedControlLink.FK__Page(((IOdbView)this).Provider, _fld__LangID, _fld__PageID, _fld__Version);

      }
      else if(keyType == typeof(StagedControlLink.FK__Control)) {
        if(_fld__ControlID == default(Guid)) {
          return new StagedControlLink.FK__Control(((IOdbView)this).Provider, DBNull.Value);
        }
        return new StagedControlLink.FK__Control(((IOdbView)this).Provider, _fld__ControlID);

      }
      return null;
    }


  #endregion
  }
}

/*
 * Stores one row of sf_CmsCtrlLinks, which puts a control into a named container at an ordinal
 * position within one language version of a page or template. Every column keeps a current value
 * and an original one. Loading fills both, saving hands both to the serializer, and leaving a
 * transaction either copies the originals back (undo) or makes the current values the new
 * originals (commit). The Page and Control links resolve lazily and stay cached until a field of
 * their key changes, is reloaded or is undone. The primary key is LangID, PageID and ControlID,
 * and PageApp belongs to the page link alone.
 */
namespace Telerik.Cms.Data {
  using System;
  using System.Data;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;
  using Nolics.ORMapper.Base;

  // *********************************************************************
  // Table sf_CmsCtrlLinks
  // *********************************************************************
  /// <summary>
  /// Places a control in a container of a published language version of a page or template. It is
  /// the published counterpart of <see cref="StagedControlLink"/>.
  /// </summary>
  [DataSourceAttribute()]
  [NObjectAttribute(TableName = "sf_CmsCtrlLinks")]
  public class CmsWebControlLink : IOdbClass, IOdbView, INotifyPropertyChanged {
  #region Constructor
    public CmsWebControlLink() {
      OdbClassHelper.ContructClass(this);
    }
  #endregion
  #region Private Members
    /// <summary>
    /// Set only through the ref arguments of the OdbClassHelper calls in load, create, attach, join
    /// and leave; the explicit IOdbView and IOdbClass properties below just read them.
    /// </summary>
    private OdbDataProvider nn_provider = null;
    private ObDataCache nn_cache = null;
    private Transaction nn_transaction = null;
    private OdbObjectStates nn_state;
    /// <summary>
    /// Each _fld__ field holds the value in use, and its _org__ partner holds the value last loaded
    /// or committed, which nn_undo restores and nn_committed replaces.
    /// </summary>
    private string _fld__PageApp;
    private string _org__PageApp; 
    private int _fld__LangID;
    private int _org__LangID; 
    private Guid _fld__PageID;
    private Guid _org__PageID; 
    private Guid _fld__ControlID;
    private Guid _org__ControlID; 
    /// <summary>
    /// Cached link targets have no original value. They are dropped with Unresolve and looked up
    /// again on the next read of Page or Control.
    /// </summary>
    private LinkToValue<PageContentBase> _fld__Page;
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
    /// The application of the linked page. It belongs to the page link only and is not part of
    /// this record's primary key.
    /// </summary>
    [StringValueAttribute(Length = 50)]
    public virtual string PageApp {
      get {
        return _fld__PageApp;
      }
      set {
        // PageApp is not a key column, so it goes through CheckAssign, whereas LangID, PageID and
        // ControlID use CheckCPAssign.
        OdbClassHelper.CheckAssign(this, "PageApp", _fld__PageApp, value); 
        _fld__PageApp = value;
        FirePropertyChanged("PageApp");
        // PageApp is one of the three page link fields, so every change drops the cached page and
        // recomputes the page foreign key.
        _fld__Page.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Page));
      }
    }

    [NControlPropertyAttribute(NControlPropertyTypes.DPE)]
    [IntegerValueAttribute()]
    public virtual int LangID {
      get {
        return _fld__LangID;
      }
      set {
        OdbClassHelper.CheckCPAssign(this, "LangID", _fld__LangID, value); 
        _fld__LangID = value;
        FirePropertyChanged("LangID");
        // LangID belongs to both the primary key and the page link, so a change must drop the
        // cached page as well.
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
      set {
        OdbClassHelper.CheckCPAssign(this, "ControlID", _fld__ControlID, value); 
        _fld__ControlID = value;
        FirePropertyChanged("ControlID");
        // Only the control link depends on ControlID, so the page link stays cached.
        _fld__Control.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Control));
      }
    }


    [LinkToAttribute(LinkFields = "PageApp,LangID,PageID", Indexed = true, Constraint = ConstraintModes.Default)]
    public virtual PageContentBase Page {
      get {
        // The link counts as empty when any part is unset: a null PageApp, LangID 0 or an empty
        // Guid. For example, LangID 2 with an empty PageID resolves to no page even though PageApp
        // is set.
        if((_fld__PageApp == null) ||  (_fld__LangID == 0) ||  (_fld__PageID == default(Guid))) {
          _fld__Page.ResolveNull();
        } else {
          // The key is built in the PageContentBase order Application, LangID, ID from this
          // record's PageApp, LangID and PageID.
          _fld__Page.Resolve(new PageContentBase.PrimaryKey(((IOdbView)this).Provider, _fld__PageApp, _fld__LangID, _fld__PageID), this);
        }
        return _fld__Page.Value;
      }
      set {
        OdbClassHelper.CheckLinkAssign(this, "Page", _fld__Page, value); 
        // Clearing goes through the three setters, so each one raises its own change event and
        // recomputes the page foreign key.
        if(value == null) {
          PageApp = null;
          LangID = 0;
          PageID = default(Guid);

        } else {
          // The PageContentBase key lists its parts as Application, LangID, ID.
          object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
          PageApp = (string) keys[0];
          LangID = (int) keys[1];
          PageID = (Guid) keys[2];
        }
      }
    }


    [LinkToAttribute(LinkFields = "ControlID", Indexed = true, Constraint = ConstraintModes.Default)]
    public virtual CmsWebControl Control {
      get {
        if(_fld__ControlID == default(Guid)) {
          _fld__Control.ResolveNull();
        } else {
          // A control is keyed by its ID alone, which is handed to WebControlBase.PrimaryKey.
          _fld__Control.Resolve(new WebControlBase.PrimaryKey(((IOdbView)this).Provider, _fld__ControlID), this);
        }
        return _fld__Control.Value;
      }
      set {
        OdbClassHelper.CheckLinkAssign(this, "Control", _fld__Control, value); 
        if(value == null) {
          ControlID = default(Guid);

        } else {
          object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
          // keys[0] is the control's ID, the single part of its primary key.
          ControlID = (Guid) keys[0];
        }
      }
    }

    [StringValueAttribute(Length = 50)]
    public virtual string ContainerID {
      get {
        return _fld__ContainerID;
      }
      set {
        // ContainerID and Ordinal are plain columns: setting them drops no link and touches no
        // key.
        OdbClassHelper.CheckAssign(this, "ContainerID", _fld__ContainerID, value); 
        _fld__ContainerID = value;
        FirePropertyChanged("ContainerID");
      }
    }

    /// <summary>
    /// PageContentBase.Controls sorts the links ascending by this value and copies it onto each
    /// control it returns.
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
    /// Every setter calls this after the field is written, so handlers see the new value.
    /// </summary>
    public virtual void FirePropertyChanged(string propertyName) {
        OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
    }

  #endregion
  #region Get Primary Key (IOdbClass)

    ObKey IOdbClass.GetPrimaryKey() {
      // Any unset part gives the null key built from DBNull.Value. For example, a new link with
      // ControlID set but PageID still empty has no usable key yet. PageApp is not checked because
      // it is not part of the key.
      if((_fld__LangID == 0) ||  (_fld__PageID == default(Guid)) ||  (_fld__ControlID == default(Guid))) {
        return new CmsWebControlLink.PrimaryKey(nn_provider, DBNull.Value);
      }
      return new CmsWebControlLink.PrimaryKey(nn_provider, _fld__LangID, _fld__PageID, _fld__ControlID);
    }

  #endregion
  #region LoadDSData (IOdbView)

    IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo) {
      // The fields are read between BeginLoadClass and EndLoadClass. EndLoadClass fills the state,
      // transaction, provider and cache fields through ref and supplies the returned view.
      OdbClassHelper.BeginLoadClass(this, serInfo);
      nn_LoadDSData(serInfo);
      return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
    }

    protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo) {
      // Each column is read twice: GetValue with false fills the current field and with true the
      // original one. Integers and Guids go through the ValueFromDS of their value attribute.
      _fld__PageApp = (string) serInfo.GetValue("PageApp", false);
      _org__PageApp = (string) serInfo.GetValue("PageApp", true);
      _fld__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", false));
      _org__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", true));
      _fld__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", false));
      _org__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", true));
      _fld__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", false));
      _org__ControlID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ControlID", true));
      // The loaded key fields may differ from the ones the cached targets were found with, so both
      // links are dropped.
      _fld__Page.Unresolve();
      _fld__Control.Unresolve();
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

    protected virtual void nn_LoadedDSData(GroupLoader loader) {
      // Each link is preloaded when LoadedInGroup allows it for this loader; reading Page or
      // Control resolves the link first.
      if(LinkToAttribute.LoadedInGroup(loader, null)) {
        LinkToAttribute.PreloadLink(Page);
      }
      if(LinkToAttribute.LoadedInGroup(loader, null)) {
        LinkToAttribute.PreloadLink(Control);
      }
    }

  #endregion
  #region SaveDSData (IOdbView)

    void IOdbView.SaveDSData(OdbSerializationSave serInfo) {
      OdbClassHelper.SaveClass(this, serInfo);
      nn_SaveDSData(serInfo);
    }

    protected virtual void nn_SaveDSData(OdbSerializationSave serInfo) {
      // Current and original values are handed over together; integers and Guids are converted by
      // the ValueToDS of their attribute.
      serInfo.SetValue("PageApp", this, _fld__PageApp, _org__PageApp, typeof(string));
      serInfo.SetValue("LangID", this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_org__LangID), typeof(int));
      serInfo.SetValue("PageID", this, GuidValueAttribute.ValueToDS(_fld__PageID), GuidValueAttribute.ValueToDS(_org__PageID), typeof(Guid));
      serInfo.SetValue("ControlID", this, GuidValueAttribute.ValueToDS(_fld__ControlID), GuidValueAttribute.ValueToDS(_org__ControlID), typeof(Guid));
      serInfo.SetValue("ContainerID", this, _fld__ContainerID, _org__ContainerID, typeof(string));
      serInfo.SetValue("Ordinal", this, IntegerValueAttribute.ValueToDS(_fld__Ordinal), IntegerValueAttribute.ValueToDS(_org__Ordinal), typeof(int));
    }

  #endregion
  #region Create (IOdbView)

    public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) {
      // The values given before Create become the originals, so an undo of the creating
      // transaction leaves them in place rather than resetting fields to their defaults.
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

    public virtual void Delete() {
      // The hook runs before DeleteClass changes the state; it is empty here and can be
      // overridden.
      nn_DeleteObject();
      OdbClassHelper.DeleteClass(this, ref nn_state);
    }
    
    protected virtual void nn_DeleteObject() {
    }
      
  #endregion
  #region BeginCommit (IOdbClass)

    void IOdbClass.BeginCommit() {
      // The helper's checks run first, then the column lengths below are enforced.
      OdbClassHelper.VerifyClass(this);
      nn_verifyData();
    }

    protected virtual void nn_verifyData() {
      // A null string passes. A value longer than the declared 50, say 51 characters, throws
      // LengthException during BeginCommit.
      if(((PageApp != null) && (PageApp.Length > 50))) {
        throw new LengthException("PageApp", 50);
      }
      if(((ContainerID != null) && (ContainerID.Length > 50))) {
        throw new LengthException("ContainerID", 50);
      }
    }


  #endregion
  #region Join and Leave Transaction

    void IOdbClass.Join(Transaction tran) {
      OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
    }

    void IOdbClass.Leave(Transaction tran, bool undo) {
      OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
      // The helper settles transaction and state first, and then the fields follow the outcome.
      if(undo) {
        nn_undo();
      } else {
        nn_committed();
      }
    }

    protected virtual void nn_undo() {
      _fld__PageApp = _org__PageApp;
      _fld__LangID = _org__LangID;
      _fld__PageID = _org__PageID;
      _fld__ControlID = _org__ControlID;
      // The restored key fields may name other targets, so both cached links are dropped.
      _fld__Page.Unresolve();
      _fld__Control.Unresolve();
      _fld__ContainerID = _org__ContainerID;
      _fld__Ordinal = _org__Ordinal;
    }

    /// <summary>
    /// The link fields carry no column, so they have nothing to record here.
    /// </summary>
    protected virtual void nn_committed() {
      _org__PageApp = _fld__PageApp;
      _org__LangID = _fld__LangID;
      _org__PageID = _fld__PageID;
      _org__ControlID = _fld__ControlID;
      _org__ContainerID = _fld__ContainerID;
      _org__Ordinal = _fld__Ordinal;
    }

  #endregion
  #region Key

    /// <summary>
    /// Identifies a row of sf_CmsCtrlLinks: a published language version holds a given control at
    /// most once.
    /// </summary>
    public class PrimaryKey : ObKey {
      /// <summary>
      /// The parts are held in the order LangID, PageID, ControlID. Keys returns them in that order
      /// and the ObKey constructor below reads them back by position, so both must stay in step.
      /// </summary>
      private int f__LangID;
      private Guid f__PageID;
      private Guid f__ControlID;
  
      public PrimaryKey(OdbDataProvider _provider, int p__LangID, Guid p__PageID, Guid p__ControlID) : base(_provider) {
        f__LangID = p__LangID;
        f__PageID = p__PageID;
        f__ControlID = p__ControlID;
      }
      /// <summary>
      /// The given key must list an int and two Guids in this order, or the casts throw.
      /// </summary>
      public PrimaryKey(ObKey key) : base(key) {
        object[] keys = key.Keys();
        f__LangID = (int)keys[0];
        f__PageID = (Guid)keys[1];
        f__ControlID = (Guid)keys[2];
      }
      /// <summary>
      /// Built for an incomplete record; it holds no parts.
      /// </summary>
      public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) {
      }
  
      protected override bool KeysEqual(ObKey key) {
        // The argument is cast to this key type, so only keys of the same class can be compared.
        return ((f__LangID == ((CmsWebControlLink.PrimaryKey)key).f__LangID) && ( f__PageID == ((CmsWebControlLink.PrimaryKey)key).f__PageID) && ( f__ControlID == ((CmsWebControlLink.PrimaryKey)key).f__ControlID));
      }
  
      protected override int KeysHash() {
        // The three part hashes are folded pairwise with AddHash, starting with LangID.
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
    /// Locates the linked language version by application, language and page, in the order of the
    /// <see cref="PageContentBase"/> key.
    /// </summary>
    public class FK__Page : ObKey {
      /// <summary>
      /// The parts follow the order of PageContentBase.PrimaryKey (Application, LangID, ID). This
      /// lets PageContentBase build this key straight from its own primary key when it refreshes or
      /// loads its CmsControls relation.
      /// </summary>
      private string f__PageApp;
      private int f__LangID;
      private Guid f__PageID;
  
      public FK__Page(OdbDataProvider _provider, string p__PageApp, int p__LangID, Guid p__PageID) : base(_provider) {
        f__PageApp = p__PageApp;
        f__LangID = p__LangID;
        f__PageID = p__PageID;
      }
      public FK__Page(ObKey key) : base(key) {
        object[] keys = key.Keys();
        f__PageApp = (string)keys[0];
        f__LangID = (int)keys[1];
        f__PageID = (Guid)keys[2];
      }
      public FK__Page(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) {
      }
  
      protected override bool KeysEqual(ObKey key) {
        return ((f__PageApp == ((CmsWebControlLink.FK__Page)key).f__PageApp) && ( f__LangID == ((CmsWebControlLink.FK__Page)key).f__LangID) && ( f__PageID == ((CmsWebControlLink.FK__Page)key).f__PageID));
      }
  
      protected override int KeysHash() {
        return (AddHash(AddHash(f__PageApp.GetHashCode(),  f__LangID.GetHashCode()),   f__PageID.GetHashCode()));
      }
  
      public override object[] Keys() {
        object[] keys = new object[3];
        keys[0] = f__PageApp;
        keys[1] = f__LangID;
        keys[2] = f__PageID;
        return keys;
      }
    }
      #endregion
   #region FK__Control
    /// <summary>
    /// The control link key has a single part, the control's ID.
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
        return (f__ControlID == ((CmsWebControlLink.FK__Control)key).f__ControlID);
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
    /// Index 0 is the page link and index 1 is the control link.
    /// </summary>
    protected virtual ObKey nn_GetForeignKey(int index) {
      // Both index cases defer to the type-based lookup, so the two overloads cannot disagree; any
      // other index gives null.
      if(index == 0) {
        return nn_GetForeignKey(typeof(CmsWebControlLink.FK__Page));
      }
      else if(index == 1) {
        return nn_GetForeignKey(typeof(CmsWebControlLink.FK__Control));
      }
      return null;
    }

    protected virtual ObKey nn_GetForeignKey(Type keyType) {
      if(keyType == typeof(CmsWebControlLink.FK__Page)) {
        // This follows the same emptiness rule as the Page getter: any unset part gives the null
        // key from DBNull.Value.
        if((_fld__PageApp == null) ||  (_fld__LangID == 0) ||  (_fld__PageID == default(Guid))) {
          return new CmsWebControlLink.FK__Page(((IOdbView)this).Provider, DBNull.Value);
        }
        return new CmsWebControlLink.FK__Page(((IOdbView)this).Provider, _fld__PageApp, _fld__LangID, _fld__PageID);

      }
      else if(keyType == typeof(CmsWebControlLink.FK__Control)) {
        // An empty ControlID gives the null control key.
        if(_fld__ControlID == default(Guid)) {
          return new CmsWebControlLink.FK__Control(((IOdbView)this).Provider, DBNull.Value);
        }
        return new CmsWebControlLink.FK__Control(((IOdbView)this).Provider, _fld__ControlID);

      }
      // A key type this class does not declare yields null.
      return null;
    }


  #endregion
  }
}

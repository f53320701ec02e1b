/*
 * Maps CMS objects to stored tables and procedures through the ORM base library. OutputCache is
 * one row of the output cache table. It keeps each column twice, as a current and an original
 * copy, and load, save, undo and commit move values between the two. OdbClassHelper keeps its
 * state, transaction, provider and cache up to date through ref parameters. PageTemplate extends
 * PageBase with a relation to the pages that use it, and before commit it checks its name against
 * the other templates of the same application and language. Each query procedure class sets its
 * condition properties and calls LoadAll in a static GetResults, and a companion designer class
 * reports its type.
 */
namespace Telerik.Cms.Data {
    using Nolics.ORMapper.Base;
    using Nolics.ORMapper.Base.Mapping;
    using Nolics.ORMapper.Base.Query;
    using System;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Telerik.Security;
    using Telerik.Localization;
    using System.Globalization;
    using Telerik.Cms.Data.Resources;
    
    
    /// <summary>
    /// Row type for the output cache table, with a long identity Key and a string Output; every
    /// column has a current field and an original field.
    /// </summary>
    [DataSourceAttribute()]
    [NObjectAttribute(TableName="sf_PagesOutputCache")]
    public class OutputCache : Nolics.ORMapper.Base.IOdbClass, Nolics.ORMapper.Base.IOdbView, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// The helper calls in LoadDSData, Create, Attach and Join fill these four fields through
        /// ref parameters; the explicit interface properties below only read them.
        /// </summary>
        private Nolics.ORMapper.Base.OdbDataProvider nn_provider;
        
        private Nolics.ORMapper.Base.ObDataCache nn_cache;
        
        private Nolics.ORMapper.Base.Transaction nn_transaction;
        
        private Nolics.ORMapper.Base.OdbObjectStates nn_state;
        
        private long _fld__Key;
        
        /// <summary>
        /// Original copies: nn_committed sets them from the current fields, nn_undo copies them
        /// back, and both copies are written out on save.
        /// </summary>
        private long _org__Key;
        
        private string _fld__Output;
        
        private string _org__Output;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        
        public OutputCache() {
            Nolics.ORMapper.Base.OdbClassHelper.ContructClass(this);
        }
        
        Nolics.ORMapper.Base.OdbDataProvider Nolics.ORMapper.Base.IOdbView.Provider {
            get {
                return this.nn_provider;
            }
        }

        Nolics.ORMapper.Base.ObDataCache Nolics.ORMapper.Base.IOdbView.Cache {
            get {
                return this.nn_cache;
            }
        }

        Nolics.ORMapper.Base.OdbObjectStates Nolics.ORMapper.Base.IOdbClass.CurrentState {
            get {
                return this.nn_state;
            }
        }

        Nolics.ORMapper.Base.Transaction Nolics.ORMapper.Base.IOdbClass.CurrentTransaction {
            get {
                return this.nn_transaction;
            }
        }

        [LongValueAttribute()]
        [NControlProperty(NControlPropertyTypes.Identity)]
        public virtual long Key {
            get {
                return this._fld__Key;
            }
            set {
                // Key goes through CheckCPAssign while Output goes through CheckAssign; either
                // check runs before the field changes, so if it throws, the value stays and no
                // event fires.
                Nolics.ORMapper.Base.OdbClassHelper.CheckCPAssign(this, "Key", this._fld__Key, value);
                this._fld__Key = value;
                this.FirePropertyChanged("Key");
            }
        }
        
        [StringValueAttribute()]
        public virtual string Output {
            get {
                return this._fld__Output;
            }
            set {
                Nolics.ORMapper.Base.OdbClassHelper.CheckAssign(this, "Output", this._fld__Output, value);
                this._fld__Output = value;
                this.FirePropertyChanged("Output");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            // Synchronized add and remove lock on the instance, so concurrent subscribers cannot
            // lose each other's handler when Delegate.Combine or Remove rebuilds the list.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.propertyChanged = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(this.propertyChanged, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.propertyChanged = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(this.propertyChanged, value)));
            }
        }
        
        /// <summary>
        /// Passes the handler list as it stands at call time to the helper, together with this
        /// instance as sender.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName) {
            Nolics.ORMapper.Base.OdbClassHelper.PropertyChanged(this.propertyChanged, this, propertyName);
        }
        
        /// <summary>
        /// A Key of 0 counts as unassigned and yields a null key; for example, Key 0 gives
        /// PrimaryKey(provider, DBNull.Value), while Key 42 gives a key whose Keys() returns { 42L
        /// }.
        /// </summary>
        Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetPrimaryKey() {
            if ((this._fld__Key == 0)) {
                return new OutputCache.PrimaryKey(this.nn_provider, System.DBNull.Value);
            }
            else {
                return new OutputCache.PrimaryKey(this.nn_provider, this._fld__Key);
            }
        }

        /// <summary>
        /// Order matters: BeginLoadClass prepares the load, nn_LoadDSData fills the fields, and
        /// EndLoadClass updates state, transaction, provider and cache and returns the view the
        /// caller should use.
        /// </summary>
        Nolics.ORMapper.Base.IOdbView Nolics.ORMapper.Base.IOdbView.LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo) {
            Nolics.ORMapper.Base.OdbClassHelper.BeginLoadClass(this, serInfo);
            this.nn_LoadDSData(serInfo);
            return Nolics.ORMapper.Base.OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
        }
        
        protected virtual void nn_LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo) {
            // Each column is read twice; the boolean argument picks which stored value is read,
            // and the two reads fill the current field and the original field.
            this._fld__Key = Nolics.ORMapper.Base.LongValueAttribute.ValueFromDS(serInfo.GetValue("Key", false));
            this._org__Key = Nolics.ORMapper.Base.LongValueAttribute.ValueFromDS(serInfo.GetValue("Key", true));
            this._fld__Output = ((string)(serInfo.GetValue("Output", false)));
            this._org__Output = ((string)(serInfo.GetValue("Output", true)));
        }

        void Nolics.ORMapper.Base.IOdbView.LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader) {
            this.nn_LoadedDSData(loader);
        }
        
        protected virtual void nn_LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader) {
        }

        /// <summary>
        /// SaveClass runs first for the shared bookkeeping, then the subclass hook writes the
        /// columns.
        /// </summary>
        void Nolics.ORMapper.Base.IOdbView.SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo) {
            Nolics.ORMapper.Base.OdbClassHelper.SaveClass(this, serInfo);
            this.nn_SaveDSData(serInfo);
        }
        
        protected virtual void nn_SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo) {
            // Each column is written with its current and original value side by side, together
            // with its CLR type.
            serInfo.SetValue("Key", this, Nolics.ORMapper.Base.LongValueAttribute.ValueToDS(this._fld__Key), Nolics.ORMapper.Base.LongValueAttribute.ValueToDS(this._org__Key), typeof(long));
            serInfo.SetValue("Output", this, this._fld__Output, this._org__Output, typeof(string));
        }
        
        /// <summary>
        /// Snapshotting the current values as originals before CreateClass means a later undo
        /// returns to the values the object was created with.
        /// </summary>
        public virtual void Create(Nolics.ORMapper.Base.Transaction tran, Nolics.ORMapper.Base.OdbDataProvider provider, Nolics.ORMapper.Base.ObDataCache cache) {
            this.nn_committed();
            Nolics.ORMapper.Base.OdbClassHelper.CreateClass(this, tran, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }
        
        void Nolics.ORMapper.Base.IOdbClass.Undelete() {
            Nolics.ORMapper.Base.OdbClassHelper.UndeleteClass(this, ref this.nn_state);
        }

        void Nolics.ORMapper.Base.IOdbView.Attach(Nolics.ORMapper.Base.OdbDataProvider provider, Nolics.ORMapper.Base.ObDataCache cache) {
            Nolics.ORMapper.Base.OdbClassHelper.AttachProvider(this, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }

        /// <summary>
        /// The subclass hook runs before DeleteClass changes the state, so overrides such as
        /// PageTemplate's dependent-page check still see the object in its previous state.
        /// </summary>
        public virtual void Delete() {
            this.nn_DeleteObject();
            Nolics.ORMapper.Base.OdbClassHelper.DeleteClass(this, ref this.nn_state);
        }
        
        protected virtual void nn_DeleteObject() {
        }

        /// <summary>
        /// The helper verifies the class first, then nn_verifyData runs, which subclasses extend.
        /// </summary>
        void Nolics.ORMapper.Base.IOdbClass.BeginCommit() {
            Nolics.ORMapper.Base.OdbClassHelper.VerifyClass(this);
            this.nn_verifyData();
        }
        
        protected virtual void nn_verifyData() {
            // The value is read through the virtual Output getter, so an override of that getter
            // runs during verification.
            string dummy;
            dummy = this.Output;
        }

        void Nolics.ORMapper.Base.IOdbClass.Join(Nolics.ORMapper.Base.Transaction tran) {
            Nolics.ORMapper.Base.OdbClassHelper.JoinTransaction(this, tran, ref this.nn_transaction, ref this.nn_state);
        }

        /// <summary>
        /// The helper leaves the transaction first. Undo then restores the current fields from the
        /// originals; commit instead makes the current values the new originals.
        /// </summary>
        void Nolics.ORMapper.Base.IOdbClass.Leave(Nolics.ORMapper.Base.Transaction tran, bool undo) {
            Nolics.ORMapper.Base.OdbClassHelper.LeaveTransaction(this, tran, undo, ref this.nn_transaction, ref this.nn_state);
            if (undo) {
                this.nn_undo();
            }
            else {
                this.nn_committed();
            }
        }
        
        protected virtual void nn_undo() {
            this._fld__Key = this._org__Key;
            this._fld__Output = this._org__Output;
        }
        
        protected virtual void nn_committed() {
            this._org__Key = this._fld__Key;
            this._org__Output = this._fld__Output;
        }

        Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(int index) {
            return this.nn_GetForeignKey(index);
        }

        Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(System.Type keyType) {
            return this.nn_GetForeignKey(keyType);
        }
        
        /// <summary>
        /// This table has no foreign keys, so both lookups return null unless a subclass overrides
        /// them.
        /// </summary>
        protected virtual Nolics.ORMapper.Base.ObKey nn_GetForeignKey(int index) {
            return null;
        }
        
        protected virtual Nolics.ORMapper.Base.ObKey nn_GetForeignKey(System.Type keyType) {
            return null;
        }
        
        /// <summary>
        /// Key type for one row: a single long value, compared by value and hashed with
        /// long.GetHashCode.
        /// </summary>
        public class PrimaryKey : Nolics.ORMapper.Base.ObKey {
            
            private long f__Key;
            
            public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider _provider, long p__Key) : 
                    base(_provider) {
                this.f__Key = p__Key;
            }
            
            /// <summary>
            /// Copies the value from another key's first element; unboxing throws if that element
            /// is null or is not a boxed long.
            /// </summary>
            public PrimaryKey(Nolics.ORMapper.Base.ObKey key) : 
                    base(key) {
                object[] nn_Keys = key.Keys();
                this.f__Key = ((long)(nn_Keys[0]));
            }
            
            /// <summary>
            /// Builds the null key that GetPrimaryKey uses for an unassigned Key; f__Key keeps its
            /// default of 0.
            /// </summary>
            public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider _provider, System.DBNull _null) : 
                    base(_provider, _null) {
            }
            
            /// <summary>
            /// The cast assumes the other key is also an OutputCache.PrimaryKey; any other key type
            /// makes it throw InvalidCastException.
            /// </summary>
            protected override bool KeysEqual(Nolics.ORMapper.Base.ObKey key) {
                return (this.f__Key == ((Telerik.Cms.Data.OutputCache.PrimaryKey)(key)).f__Key);
            }
            
            protected override int KeysHash() {
                return this.f__Key.GetHashCode();
            }
            
            /// <summary>
            /// Returns a new one-element array on each call, so callers can change it without
            /// affecting this key.
            /// </summary>
            public override object[] Keys() {
                object[] nn_Keys = new object[1];
                nn_Keys[0] = this.f__Key;
                return nn_Keys;
            }
        }
    }
    
    /// <summary>
    /// Runs the stored procedure named in the attribute with no conditions; GetResults builds the
    /// query and loads every row at once.
    /// </summary>
    [QueryProcedureAttribute("GetAllOutputCache", ProcedureName="sf_GetAllOutputCache")]
    [ToolboxItem(false)]
    public class GetAllOutputCache : Nolics.ORMapper.Base.QueryProcedure<OutputCache> {
        
        public GetAllOutputCache() {
        }
        
        protected override void nn_SaveQueryData(Nolics.ORMapper.Base.OdbQuerySerialization serInfo) {
            base.nn_SaveQueryData(serInfo);
        }
        
        public static Telerik.Cms.Data.GetAllOutputCache GetResults() {
            Telerik.Cms.Data.GetAllOutputCache nn_result = new Telerik.Cms.Data.GetAllOutputCache();
            nn_result.LoadAll();
            return nn_result;
        }
    }
    
    /// <summary>
    /// Designer toolbox entry for the query; the query class itself is hidden from the toolbox and
    /// reached through ActualType.
    /// </summary>
    [ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
    public class GetAllOutputCache_TB : Nolics.ORMapper.Base.Designer.Query {
        
        public override Type ActualType() {
            return typeof(Telerik.Cms.Data.GetAllOutputCache);
        }
        
        public GetAllOutputCache_TB() {
        }
    }
    
    /// <summary>
    /// Empty query over CmsPage; the Query base class supplies all its behaviour.
    /// </summary>
    public class PageBaseQuery : Query<CmsPage> {
        
        public PageBaseQuery() {
        }
    }
    
    /// <summary>
    /// A page template: PageBase plus a relation to the page contents whose Template link points at
    /// it, and a name check that runs when the object is verified.
    /// </summary>
    [NObjectAttribute(TableName="sf_CmsPageTemplate")]
    public class PageTemplate : PageBase, IPageTemplate, IPage, IPageContent, IPageBase, IPagesContainer, Nolics.ORMapper.Base.IOdbEventVerify, Nolics.ORMapper.Base.IOdbEventCreate {
        
        private PageTemplate.Relation__DependentPages _fld__DependentPages;
        
        /// <summary>
        /// Loads every template of the same application and language through the same provider and
        /// compares names with ToLower, so "Home" and "home" clash. The entry equal to
        /// CurrentLanguageVersion is skipped, so the template does not clash with itself. The
        /// empty-name check sits inside the loop, so it throws only when the query returns at least
        /// one template.
        /// </summary>
        private void CheckNames() {
            GetPageTemplates query = new GetPageTemplates();
            query.Application = this.Application;
            query.Provider = ((Nolics.ORMapper.Base.IOdbView)(this)).Provider;
            query.LangID = this.LangID;
            query.LoadAll();
            foreach (CmsTemplateContent item in query) {
                if (((!(string.IsNullOrEmpty(this.Name)) 
                            && (this.Name.ToLower() == item.Name.ToLower()))
                            && (item != this.CurrentLanguageVersion))) {
                    throw new ArgumentException(string.Format(Messages.TemplateWithSameName, this.Name));
                }
                else {
                    if (string.IsNullOrEmpty(this.Name)) {
                        throw new ArgumentException(Messages.EmptyTemplateName);
                    }
                }
            }
        }
        
        /// <summary>
        /// Template content is stored as CmsTemplateContent rather than the base page content type.
        /// </summary>
        protected override PageContentBase CreatePageContentInstance() {
            return new CmsTemplateContent();
        }
        
        public override void CreateObject(Nolics.ORMapper.Base.OdbDataProvider provider) {
            base.CreateObject(provider);
        }
        
        /// <summary>
        /// Deleted templates skip the name check, so a template can still be removed while a
        /// duplicate name exists.
        /// </summary>
        public override void VerifyObject() {
            base.VerifyObject();
            if ((((Nolics.ORMapper.Base.IOdbClass)(this)).CurrentState != Nolics.ORMapper.Base.OdbObjectStates.Deleted)) {
                this.CheckNames();
            }
        }
        
        /// <summary>
        /// In database persistence mode with at least one dependent page, returns only the pages
        /// whose LangID is the invariant culture's LCID; otherwise it returns the whole relation.
        /// Reading DependentPages.Count refreshes the relation first, so the loop over
        /// DependentPages_static sees the refreshed list.
        /// </summary>
        public IList Pages {
            get {
                if (((this.DependentPages.Count > 0) 
                            && (Telerik.Localization.LocalizationManager.PersistenceMode == Telerik.Localization.Configuration.PersistenceMode.Database))) {
                    IList list = new List<PageContentBase>();
                    foreach (PageContentBase page in this.DependentPages_static) {
                        if ((page.LangID == CultureInfo.InvariantCulture.LCID)) {
                            list.Add(page);
                        }
                    }
                    if ((list != null)) {
                        return list;
                    }
                    else {
                        return this.DependentPages_static;
                    }
                }
                else {
                    return this.DependentPages_static;
                }
            }
        }
        
        public PageTemplate() {
            Nolics.ORMapper.Base.OdbClassHelper.ContructClass(this);
        }
        
        /// <summary>
        /// Creates the relation on first use, and on every access asks it to auto-refresh by the
        /// foreign key built from this template's primary key, so an unsaved template with Key 0
        /// refreshes against a null key.
        /// </summary>
        [RelationToAttribute(ChildLinkProperty="Template", Transient=true)]
        public virtual PageTemplate.Relation__DependentPages DependentPages {
            get {
                if ((this._fld__DependentPages == null)) {
                    this._fld__DependentPages = new PageTemplate.Relation__DependentPages(this, "Template", false);
                }
                this._fld__DependentPages.DoAutoRefresh(new PageContentBase.FK__Template(((Nolics.ORMapper.Base.IOdbClass)(this)).GetPrimaryKey()));
                return this._fld__DependentPages;
            }
        }
        
        /// <summary>
        /// Same relation, but with no refresh, for callers that already loaded it or must not
        /// trigger a reload.
        /// </summary>
        public virtual PageTemplate.Relation__DependentPages DependentPages_static {
            get {
                if ((this._fld__DependentPages == null)) {
                    this._fld__DependentPages = new PageTemplate.Relation__DependentPages(this, "Template", false);
                }
                return this._fld__DependentPages;
            }
        }
        
        protected override void nn_LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo) {
            base.nn_LoadDSData(serInfo);
            // Each load replaces the relation with a new, not-yet-loaded one, so pages held from a
            // previous load are dropped.
            this._fld__DependentPages = new PageTemplate.Relation__DependentPages(this, "Template", false);
        }
        
        protected override void nn_LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader) {
            base.nn_LoadedDSData(loader);
            // Runs after the base data is in; the group loader fills the relation by matching the
            // Template foreign key against this template's primary key.
            this.DependentPages_static.LoadRelation2(loader, new PageContentBase.FK__Template(((Nolics.ORMapper.Base.IOdbClass)(this)).GetPrimaryKey()), null);
        }
        
        protected override void nn_SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo) {
            base.nn_SaveDSData(serInfo);
        }
        
        protected override void nn_DeleteObject() {
            base.nn_DeleteObject();
            // After the base hook, the relation is checked through its Template link before the
            // delete goes ahead; DependentPages refreshes first, so the check uses the current set
            // of pages.
            this.DependentPages.CheckDelete(new PageContentBase.FK__Template(((Nolics.ORMapper.Base.IOdbClass)(this)).GetPrimaryKey()), "Template");
        }
        
        /// <summary>
        /// These overrides only call the base implementation; the template adds no columns of its
        /// own.
        /// </summary>
        protected override void nn_verifyData() {
            base.nn_verifyData();
        }
        
        protected override void nn_undo() {
            base.nn_undo();
        }
        
        protected override void nn_committed() {
            base.nn_committed();
        }
        
        protected override Nolics.ORMapper.Base.ObKey nn_GetForeignKey(int index) {
            return base.nn_GetForeignKey(index);
        }
        
        protected override Nolics.ORMapper.Base.ObKey nn_GetForeignKey(System.Type keyType) {
            return base.nn_GetForeignKey(keyType);
        }
        
        /// <summary>
        /// Child collection of PageContentBase rows; the constructor's linkProperty names the child
        /// property that points back to the parent.
        /// </summary>
        public class Relation__DependentPages : Nolics.ORMapper.Base.Relation<PageContentBase> {

            public Relation__DependentPages(Nolics.ORMapper.Base.IOdbClass parent, string linkProperty, bool fLoaded) : 
                    base(parent, linkProperty, fLoaded) {
            }
        }
    }
    
    /// <summary>
    /// Runs the URL stored procedure filtered by Active and, optionally, by Application.
    /// </summary>
    [QueryProcedureAttribute("CmsUrls", ProcedureName="sf_GetUrls")]
    [ToolboxItem(false)]
    public class CmsUrls : Nolics.ORMapper.Base.QueryProcedure<CmsUrl> {
        
        private string _fld__Application;

        private int _fld__Active;

        public CmsUrls() {
        }
        
        /// <summary>
        /// Marked Optional in its condition attribute, so the query can run with Application left
        /// unset; Active has no such flag.
        /// </summary>
        [StringValueAttribute(Length=50)]
        [QueryConditionAttribute(QueryCondition.Equal, ConditionField="Application", Optional=true)]
        public virtual string Application {
            get {
                return this._fld__Application;
            }
            set {
                this._fld__Application = value;
            }
        }
        
        [IntegerValueAttribute()]
        [QueryConditionAttribute(QueryCondition.Equal, ConditionField="Active")]
        public virtual int Active {
            get {
                return this._fld__Active;
            }
            set {
                this._fld__Active = value;
            }
        }
        
        /// <summary>
        /// Query parameters carry no original value, so each field is passed as both the current
        /// and the original value.
        /// </summary>
        protected override void nn_SaveQueryData(Nolics.ORMapper.Base.OdbQuerySerialization serInfo) {
            base.nn_SaveQueryData(serInfo);
            serInfo.SetValue("Application", this, this._fld__Application, this._fld__Application, typeof(string));
            serInfo.SetValue("Active", this, Nolics.ORMapper.Base.IntegerValueAttribute.ValueToDS(this._fld__Active), Nolics.ORMapper.Base.IntegerValueAttribute.ValueToDS(this._fld__Active), typeof(int));
        }
        
        /// <summary>
        /// Sets both conditions before LoadAll, so the rows are fetched in one call and the query
        /// object is returned holding them.
        /// </summary>
        public static Telerik.Cms.Data.CmsUrls GetResults(string p__Application, int p__Active) {
            Telerik.Cms.Data.CmsUrls nn_result = new Telerik.Cms.Data.CmsUrls();
            nn_result.Application = p__Application;
            nn_result.Active = p__Active;
            nn_result.LoadAll();
            return nn_result;
        }
    }
    
    [ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
    public class CmsUrls_TB : Nolics.ORMapper.Base.Designer.Query {
        
        public override Type ActualType() {
            return typeof(Telerik.Cms.Data.CmsUrls);
        }
        
        public CmsUrls_TB() {
        }
    }
    
    /// <summary>
    /// Finds controls through the stored procedure, matching TypeName against the Type column with
    /// a Like condition.
    /// </summary>
    [QueryProcedureAttribute("ControlsByType", ProcedureName="sf_ControlsByType")]
    [ToolboxItem(false)]
    public class ControlsByType : Nolics.ORMapper.Base.QueryProcedure<CmsWebControl> {
        
        private string _fld__TypeName;
        
        public ControlsByType() {
        }
        
        /// <summary>
        /// Limited to 256 characters by its value attribute; the value is passed to the Like
        /// condition exactly as the caller gives it.
        /// </summary>
        [StringValueAttribute(Length=256)]
        [QueryConditionAttribute(QueryCondition.Like, ConditionField="Type")]
        public virtual string TypeName {
            get {
                return this._fld__TypeName;
            }
            set {
                this._fld__TypeName = value;
            }
        }
        
        protected override void nn_SaveQueryData(Nolics.ORMapper.Base.OdbQuerySerialization serInfo) {
            base.nn_SaveQueryData(serInfo);
            serInfo.SetValue("TypeName", this, this._fld__TypeName, this._fld__TypeName, typeof(string));
        }
        
        /// <summary>
        /// Sets the type filter and loads all matches at once; a null TypeName is passed through to
        /// the query unchanged.
        /// </summary>
        public static Telerik.Cms.Data.ControlsByType GetResults(string p__TypeName) {
            Telerik.Cms.Data.ControlsByType nn_result = new Telerik.Cms.Data.ControlsByType();
            nn_result.TypeName = p__TypeName;
            nn_result.LoadAll();
            return nn_result;
        }
    }
    
    /// <summary>
    /// Toolbox entry that points the designer at ControlsByType through ActualType.
    /// </summary>
    [ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
    public class ControlsByType_TB : Nolics.ORMapper.Base.Designer.Query {
        
        public override Type ActualType() {
            return typeof(Telerik.Cms.Data.ControlsByType);
        }
        
        public ControlsByType_TB() {
        }
    }
}

using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Special;
using System.ComponentModel;

namespace Telerik.Cms.Data
{
    ///////////////////////////////////////////////////////////////////////         
    
    /// <summary>
    /// GetRootPages Class defines a query against database table
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    [QueryProcedure("GetRootPages",ProcedureName="sf_GetRootPages", OrderBy="Ordinal")]
    public class GetRootPages : QueryProcedure<Telerik.Cms.Data.CmsPage>
    {
    
        #region Query Properties and Methods List

        #region Properties

        /// <summary>
        /// This field is never read or assigned here, so the ParentID condition always compares
        /// against null and selects only top-level pages.
        /// </summary>
        private System.DBNull _fld____DBNull;

        /// <summary>
        /// Gets or sets the __DBNull property
        /// </summary>
        [QueryCondition(QueryCondition.Equal,ConditionField="ParentID")]
        [NullValue()]
        public virtual System.DBNull __DBNull
        {
          get
          {
            return _fld____DBNull;
          }
          set
          {
            _fld____DBNull = value;
          }
        }

        private string _fld__Application;

        /// <summary>
        /// Gets or sets the _Application property
        /// </summary>
        [QueryCondition(QueryCondition.Equal,ConditionField="Application", Optional=true)]
        [StringValue(Length=50)]
        public virtual string Application
        {
          get
          {
            return _fld__Application;
          }
          set
          {
            _fld__Application = value;
          }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Save Query Information to serialization info
        /// </summary>
        /// <param name="serInfo">Holder of serialzed information</param>
        protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {

            base.nn_SaveQueryData(serInfo);
            // Only Application is saved, as the ParentID condition is fixed and needs no stored
            // value.
            serInfo.SetValue("Application", this, _fld__Application, _fld__Application,typeof(string));




        }
        
        /// <summary>
        /// Get the GetRootPages for the specific instantiation parameters
        /// </summary>
        public static GetRootPages GetResults(string p__Application)
        {
            // Results come from sf_GetRootPages ordered by Ordinal, matching the sibling order
            // GetPages uses for children.
            GetRootPages query = new GetRootPages();
            // A null application leaves the optional filter off, so root pages of every
            // application could be returned.
            query.Application=p__Application;
            // The load runs here, so the returned query already holds its rows.
            query.LoadAll();
            return query;
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes query loader with given instantiation parameters
        /// </summary>
        public GetRootPages()
        {
        }
    
        #endregion

    }

    /// <summary>
    /// GetRootPages_TB query for toolbox
    /// </summary>

    [ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
    public class GetRootPages_TB : Nolics.ORMapper.Base.Designer.Query
    {
        /// <summary>
        /// Returns real instance Type of this query.
        /// </summary>
        public override Type ActualType()
        {
            return typeof(GetRootPages);
        }
    }
}

using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Special;
using System.ComponentModel;

namespace Telerik.Cms.Data
{
    ///////////////////////////////////////////////////////////////////////         
    
    /// <summary>
    /// GetCmsPages Class defines a query against database table
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    [QueryProcedure("GetCmsPages",ProcedureName="sf_GetCmsPages")]
    public class GetCmsPages : QueryProcedure<Telerik.Cms.Data.CmsPage>
    {
    
        #region Query Properties and Methods List

        #region Properties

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
            // Application is the only condition saved; with no other property, the stored query
            // carries nothing else.
            serInfo.SetValue("Application", this, _fld__Application, _fld__Application,typeof(string));




        }
        
        /// <summary>
        /// Get the GetCmsPages for the specific instantiation parameters
        /// </summary>
        public static GetCmsPages GetResults(string p__Application)
        {
            // A fresh query is built each call, so every call runs a new load against
            // sf_GetCmsPages.
            GetCmsPages query = new GetCmsPages();
            // Application is optional in the condition, so a null value presumably drops the
            // filter rather than matching null rows.
            query.Application=p__Application;
            // LoadAll runs before return, so the caller gets a query whose results are already
            // loaded.
            query.LoadAll();
            return query;
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes query loader with given instantiation parameters
        /// </summary>
        public GetCmsPages(){}
    
        #endregion

    }

    /// <summary>
    /// GetCmsPages_TB query for toolbox
    /// </summary>

    [ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
    public class GetCmsPages_TB : Nolics.ORMapper.Base.Designer.Query
    {
        /// <summary>
        /// Returns real instance Type of this query.
        /// </summary>
        public override Type ActualType()
        {
            return typeof(GetCmsPages);
        }
    }
}

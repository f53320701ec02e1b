using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Special;
using System.ComponentModel;

namespace Telerik.Cms.Data
{
    ///////////////////////////////////////////////////////////////////////         
    
    /// <summary>
    /// GetPages Class defines a query against database table
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    [QueryProcedure("GetPages",ProcedureName="sf_GetPages", OrderBy="Ordinal")]
    public class GetPages : QueryProcedure<Telerik.Cms.Data.CmsPage>
    {
    
        #region Query Properties and Methods List

        #region Properties

        /// <summary>
        /// Unlike Application, ParentID is not marked optional, so it is always part of the
        /// condition.
        /// </summary>
        private Guid _fld__ParentID;

        /// <summary>
        /// Gets or sets the _ParentID property
        /// </summary>
        [QueryCondition(QueryCondition.Equal,ConditionField="ParentID")]
        [GuidValue()]
        public virtual Guid ParentID
        {
          get
          {
            return _fld__ParentID;
          }
          set
          {
            // A default Guid.Empty is still sent as a value; it does not stand for "no parent" the
            // way a database null would.
            _fld__ParentID = value;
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
            // Both condition values must be saved for the query to be restored with the same
            // filter.
            serInfo.SetValue("Application", this, _fld__Application, _fld__Application,typeof(string));

            // The Guid passes through GuidValueAttribute.ValueToDS so the saved value is in the
            // form the data source uses.
            serInfo.SetValue("ParentID", this,
                        GuidValueAttribute.ValueToDS(_fld__ParentID), 
                        GuidValueAttribute.ValueToDS(_fld__ParentID),typeof(Guid));




        }
        
        /// <summary>
        /// Get the GetPages for the specific instantiation parameters
        /// </summary>
        public static GetPages GetResults(string p__Application, Guid p__ParentID)
        {
            // Results come from sf_GetPages ordered by Ordinal, so children keep their sibling
            // order.
            GetPages query = new GetPages();
            query.Application=p__Application;
            // Both parameters are set before LoadAll; a value changed after this call does not
            // affect the loaded results.
            query.ParentID=p__ParentID;
            query.LoadAll();
            return query;
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes query loader with given instantiation parameters
        /// </summary>
        public GetPages(){}
    
        #endregion

    }

    /// <summary>
    /// GetPages_TB query for toolbox
    /// </summary>

    [ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
    public class GetPages_TB : Nolics.ORMapper.Base.Designer.Query
    {
        /// <summary>
        /// Returns real instance Type of this query.
        /// </summary>
        public override Type ActualType()
        {
            return typeof(GetPages);
        }
    }
}

/*
 * Defines a query that loads StagedPage records through the sf_GetPageHistory procedure, filtered
 * by a language ID and a page ID and sorted with the highest Version first. Callers normally use
 * GetResults, which sets both conditions and then calls LoadAll. The class is hidden from the
 * designer toolbox, where GetPageHistory_TB represents it.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Data
{
[ToolboxItem(false)]
[QueryProcedure("GetPageHistory", ProcedureName="sf_GetPageHistory", OrderBy="Version DESC")]
public class GetPageHistory : QueryProcedure<StagedPage>
{
    private System.Int32 _fld__LangID;
    private System.Guid _fld__PageID;

    public GetPageHistory()
    {
    }

    /// <summary>
    /// Equality condition on the LangID column; the default of 0 is still sent if it is never set.
    /// </summary>
    [IntegerValue][QueryCondition(Nolics.ORMapper.Base.QueryCondition.equal,ConditionField="LangID")]
    public virtual System.Int32 LangID
    {
        get { return _fld__LangID; }
        set { _fld__LangID = value; }
    }

    /// <summary>
    /// The condition column is ID, not PageID, so the page ID is matched against each staged
    /// record's ID column.
    /// </summary>
    [GuidValue][QueryCondition(Nolics.ORMapper.Base.QueryCondition.equal,ConditionField="ID")]
    public virtual System.Guid PageID
    {
        get { return _fld__PageID; }
        set { _fld__PageID = value; }
    }

    /// <summary>
    /// Passes each condition to the mapper after converting it to its data-store form, giving the
    /// same converted value as both the current and the original value.
    /// </summary>
    protected override void nn_SaveQueryData(Nolics.ORMapper.Base.OdbQuerySerialization serInfo)
    {
        base.nn_SaveQueryData(serInfo);
        serInfo.SetValue("LangID", this,Nolics.ORMapper.Base.IntegerValueAttribute.ValueToDS(_fld__LangID),Nolics.ORMapper.Base.IntegerValueAttribute.ValueToDS(_fld__LangID), typeof(System.Int32));
        serInfo.SetValue("PageID", this,Nolics.ORMapper.Base.GuidValueAttribute.ValueToDS(_fld__PageID),Nolics.ORMapper.Base.GuidValueAttribute.ValueToDS(_fld__PageID), typeof(System.Guid));
    }

    /// <summary>
    /// Both conditions are assigned before LoadAll because the load reads them; the returned query
    /// already holds its results.
    /// </summary>
    public static GetPageHistory GetResults(System.Int32 p__LangID, System.Guid p__PageID)
    {
        GetPageHistory query = new GetPageHistory();
        query.LangID= p__LangID;
        query.PageID= p__PageID;
        query.LoadAll();
        return query;

    }   
}
}

/*
 * Designer toolbox entry whose ActualType points the designer at GetPageHistory.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
namespace Telerik.Cms.Data
{
/// <summary>
/// GetPageHistory itself is marked ToolboxItem(false), so this class is what appears in the
/// toolbox.
/// </summary>
[ToolboxItem(typeof(QueryToolBoxItem))]
public class GetPageHistory_TB : Query
{

    public override System.Type ActualType()
    {
        return typeof(GetPageHistory);		 
    }
}
}

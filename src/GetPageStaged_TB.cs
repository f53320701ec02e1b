/*
 * Designer toolbox entry that resolves to GetPageStaged through ActualType.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
namespace Telerik.Cms.Data
{
[ToolboxItem(typeof(QueryToolBoxItem))]
public class GetPageStaged_TB : Query
{

    public override System.Type ActualType()
    {
        return typeof(GetPageStaged);		 
    }
}
}

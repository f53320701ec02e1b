/*
 * Designer toolbox entry that stands in for RootPageQuery by returning its type from ActualType.
 */
namespace Telerik.Cms.Data
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	using Nolics.ORMapper.Base.Designer;
	
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class RootPageQuery_TB : Query
	{
		public override Type ActualType()
		{
			return typeof(RootPageQuery);
		}
	}
}

/*
 * Loads RootPage rows through the sf_GetRootPage stored procedure, filtered by an optional
 * Application condition. GetResults sets that value and loads every row, and nn_SaveQueryData
 * passes the field to the query serializer.
 */
namespace Telerik.Cms.Data
{
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	
	[ToolboxItem(false)]
	[QueryProcedureAttribute("RootPageQuery", ProcedureName="sf_GetRootPage")]
	public class RootPageQuery : QueryProcedure<RootPage>
	{
		// Fields
		private string _fld__Application;
		//End Fields

		public RootPageQuery()
		{
		}

		/// <summary>
		/// Limited to 50 characters and marked optional.
		/// </summary>
		[StringValue(Length = 50)]
		[QueryCondition(QueryCondition.OR, ConditionField="Application", Optional=true)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set { _fld__Application = value; }
		}

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);
			// Parameter Application
			serInfo.SetValue(@"Application", this, _fld__Application, _fld__Application, typeof(string));
		}

		public static RootPageQuery GetResults(string p__Application)
		{
			RootPageQuery query = new RootPageQuery();
			query.Application = p__Application;
			query.LoadAll();
			return query;
		}
	}
}

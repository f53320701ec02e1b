namespace Telerik.Cms.Data

{
	using System;

	using System.Data;

	using System.Data.SqlClient;




	using Nolics.ORMapper.Base;



	/// <summary>

	/// Represents an instance of CmsTemplateContent object.

	/// </summary>

	/// <preliminary />

	[NObject(TableName = "sf_CmsTemplContent")]
	public class CmsTemplateContent : PageContentBase, IPageTemplate
	{
		#region Public Methods

		/// <summary>
		/// The cast throws InvalidCastException when Page is not a PageTemplate.
		/// </summary>
		public PageTemplate PageTemplate
		{
			get
			{
				return (PageTemplate)Page;
			}
		}

		#endregion

		#region IPagesContainer Members

		public System.Collections.IList Pages
		{
			get
			{
				return this.PageTemplate.Pages;
			}
		}

		#endregion



		#region Construction & Destruction

		/// <summary>

		/// Initializes a new instance of the CmsTemplateContent class.

		/// </summary>

		public CmsTemplateContent()

		{

			OdbClassHelper.ContructClass(this);

		}

		#endregion

		#region Persistent Fields



		/// <summary>
		/// The Broken flag is persisted as an integer column (AsInteger), so the query classes
		/// filter it with 0 or 1 instead of a bool.
		/// </summary>
		private bool _fld__Broken;

		private bool _org__Broken;



		/// <summary>

		/// [private] Gets or sets the Broken value.

		/// </summary>

		[BooleanValue(AsInteger=true)]

		public virtual bool Broken
		{

			get

			{

				return _fld__Broken;

			}

			set

			{

				OdbClassHelper.CheckAssign(this, "Broken", _fld__Broken, value);

				_fld__Broken = value;

				FirePropertyChanged("Broken");

			}

		}



		#endregion

		#region Persistence Implementation



		/// <summary>

		/// Loads the state of the object from an OdbSerializationLoad.

		/// </summary>

		protected override void nn_LoadDSData(OdbSerializationLoad serInfo)

		{

			base.nn_LoadDSData(serInfo);

			_fld__Broken = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Broken", false));

			_org__Broken = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Broken", true));

		}



		protected override void nn_LoadedDSData(GroupLoader loader)

		{

			base.nn_LoadedDSData(loader);

		}



		/// <summary>

		/// Stores the state of the object in an OdbSerializationSave.

		/// </summary>

		protected override void nn_SaveDSData(OdbSerializationSave serInfo)

		{

			base.nn_SaveDSData(serInfo);

			// SaveAsInt32 writes the flag as an Int32, matching the integer column type declared
			// here.
			serInfo.SetValue("Broken", this, BooleanValueAttribute.SaveAsInt32(_fld__Broken), BooleanValueAttribute.SaveAsInt32(_org__Broken), typeof(Int32));

		}



		/// <summary>

		/// Called when the object is about to be deleted.

		/// </summary>

		protected override void nn_DeleteObject()

		{

			base.nn_DeleteObject();

		}



		/// <summary>

		/// Performs integrity checks on the object's data.

		/// </summary>

		protected override void nn_verifyData()

		{

			base.nn_verifyData();

		}



		/// <summary>

		/// Called when the current transaction is being rolled-back and all object

		/// modifications must be discarded.

		/// </summary>

		protected override void nn_undo()

		{

			base.nn_undo();

			// Rollback restores the last committed value of Broken.
			_fld__Broken = _org__Broken;

		}



		/// <summary>

		/// Called after the current transaction is committed and the changes to the

		/// object must be stored as the 'current' committed values.

		/// </summary>

		protected override void nn_committed()

		{

			base.nn_committed();

			_org__Broken = _fld__Broken;

		}



		/// <summary>

		/// Prepares a foreign object key of the requested index.

		/// </summary>

		protected override ObKey nn_GetForeignKey(int index)

		{

			return base.nn_GetForeignKey(index);

		}



		/// <summary>

		/// Prepares a foreign object key of the requested type.

		/// </summary>

		protected override ObKey nn_GetForeignKey(System.Type keyType)

		{

			return base.nn_GetForeignKey(keyType);

		}



		#endregion

	}







	[QueryProcedure("GetActiveTemplates", ProcedureName = "sf_GetActiveTemplates")]

	[System.ComponentModel.ToolboxItem(false)]
	public class GetActiveTemplates : QueryProcedure<CmsTemplateContent>
	{
		#region Construction & Destruction

		/// <summary>

		/// Initializes a new instance of the GetActiveTemplates query.

		/// </summary>

		public GetActiveTemplates()

		{

		}



		#endregion

		#region Query Conditions

		private string _fld__Application;

		/// <summary>
		/// Broken is a plain int with no Optional flag, so every query filters on it. The default 0
		/// selects rows where the flag is false.
		/// </summary>
		private int _fld__Broken;

		/// <summary>
		/// [Public Property]
		/// </summary>
		[StringValue(Length = 50)]
		[QueryCondition(QueryCondition.Equals, ConditionField = "Application", Optional = true)]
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

		/// <summary>
		/// [Public Property]
		/// </summary>
		[IntegerValue]
		[QueryCondition(QueryCondition.Equals, ConditionField = "Broken")]
		public virtual int Broken
		{
			get
			{
				return _fld__Broken;
			}
			set
			{
				_fld__Broken = value;
			}
		}


		#endregion

		#region Query Serialization

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);
			serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
			// The same value is passed as both current and original, since conditions have no
			// committed state.
			serInfo.SetValue("Broken", this, IntegerValueAttribute.ValueToDS(_fld__Broken), IntegerValueAttribute.ValueToDS(_fld__Broken), typeof(System.Int32));
		}

		#endregion

		#region Static Query Method & Results Materialization

		/// <summary>
		/// [Results]
		/// </summary>
		public static GetActiveTemplates GetResults(string p__Application, int p__Broken)
		{
			GetActiveTemplates query = new GetActiveTemplates();
			query.Application = p__Application;
			query.Broken = p__Broken;
			query.LoadAll();
			return query;
		}

		#endregion
	}

	[System.ComponentModel.ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
	public class GetActiveTemplates_TB : Nolics.ORMapper.Base.Designer.Query
    {
        public override System.Type ActualType()
        {
            return typeof(global::Telerik.Cms.Data.GetActiveTemplates);
        }
    }



	/// <summary>
	/// Results are ordered by Name. Name, matched against Page.LoweredName, is optional, but LangID
	/// is always applied.
	/// </summary>
	[QueryProcedure("GetPageTemplates", ProcedureName = "sf_GetPageTemplates", OrderBy = "Name")]

	[System.ComponentModel.ToolboxItem(false)]
	public class GetPageTemplates : QueryProcedure<CmsTemplateContent>
	{
		#region Construction & Destruction

		/// <summary>

		/// Initializes a new instance of the GetPageTemplates query.

		/// </summary>

		public GetPageTemplates()

		{

		}



		#endregion

		#region Query Conditions

		private string _fld__Application;

		private string _fld__Name;

		private int _fld__LangID;

		/// <summary>
		/// [Public Property]
		/// </summary>
		[StringValue(Length = 50)]
		[QueryCondition(QueryCondition.Equals, ConditionField = "Application", Optional = true)]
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

		/// <summary>
		/// [Public Property]
		/// </summary>
		[StringValue(Length = 50)]
		[QueryCondition(QueryCondition.Equals, ConditionField = "Page.LoweredName", Optional = true)]
		public virtual string Name
		{
			get
			{
				return _fld__Name;
			}
			set
			{
				_fld__Name = value;
			}
		}

		/// <summary>
		/// [Public Property]
		/// </summary>
		[IntegerValue]
		[QueryCondition(QueryCondition.Equals, ConditionField = "LangID")]
		public virtual int LangID
		{
			get
			{
				return _fld__LangID;
			}
			set
			{
				_fld__LangID = value;
			}
		}


		#endregion

		#region Query Serialization

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);
			serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
			serInfo.SetValue("Name", this, _fld__Name, _fld__Name, typeof(string));
			serInfo.SetValue("LangID", this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_fld__LangID), typeof(System.Int32));
		}

		#endregion

		#region Static Query Method & Results Materialization

		/// <summary>
		/// [Results]
		/// </summary>
		public static GetPageTemplates GetResults(string p__Application, string p__Name, int p__LangID)
		{
			GetPageTemplates query = new GetPageTemplates();
			query.Application = p__Application;
			query.Name = p__Name;
			query.LangID = p__LangID;
			query.LoadAll();
			return query;
		}

		#endregion
	}

	[System.ComponentModel.ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
	public class GetPageTemplates_TB : Nolics.ORMapper.Base.Designer.Query
    {
        public override System.Type ActualType()
        {
            return typeof(global::Telerik.Cms.Data.GetPageTemplates);
        }
    }
}

namespace Telerik.Cms.Data
{
	using System.Data.SqlClient;




	using Nolics.ORMapper.Base;

	

	using Telerik.Cms;


	/// <summary>
	/// A query over CmsUrl records with no conditions of its own.
	/// </summary>
	public class CmsUrlQuery : Query<CmsUrl>

	{
		#region Construction & Destruction



		/// <summary>

		/// Initializes a new instance of the CmsUrlQuery query.

		/// </summary>

		public CmsUrlQuery()

		{

		}



		#endregion

	}



}

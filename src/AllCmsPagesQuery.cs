using Telerik.DataAccess.Providers;

namespace Telerik.Cms.Data
{
    /// <summary>
    /// Represents a custom <see cref="PagingQuery&lt;CmsPageContent&gt;"/>.
    /// </summary>
    public class AllCmsPagesQuery : Telerik.DataAccess.Providers.PagingQuery<Telerik.Cms.Data.CmsPageContent>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AllCmsPagesQuery()
        {
        }
    }
    
}

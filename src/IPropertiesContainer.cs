using System;
using System.Collections.Generic;
namespace Telerik.Cms.Data
{
    /// <summary>
    /// Owner of control properties, exposed as two lists, Properties and Properties_static.
    /// </summary>
    public interface IPropertiesContainer
    {
        Guid ID { get;}
        IList<CmsControlProperty> Properties
        { get; }
        IList<CmsControlProperty> Properties_static
        { get; }
        /// <summary>
        /// Creates new control property with IsStatic set to false.
        /// </summary>
        CmsControlProperty CreateNewProperty();
    }
}

using System;

namespace Telerik.Cms.Data
{
    /// <summary>
    /// Represetns an exception containing information about the control which could not be resolved
    /// when creating a control tree from the database.
    /// </summary>
    public class ControlNotResolvedException : Exception
    {
        /// <summary>
        /// Iniitalizes a new instance of <see cref="ControlNotResolvedException"/>.
        /// </summary>
        public ControlNotResolvedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

// In-memory replacement of the Nolics ORM (the real one can't be had): the exceptions thrown when data is verified at commit.
using System;

namespace Nolics.ORMapper.Base
{
    /// <summary>A value is longer than its column allows.</summary>
    public class LengthException : Exception
    {
        public LengthException(string column, int maxLength)
            : base(string.Format("The value of '{0}' is longer than {1} characters.", column, maxLength))
        {
        }
    }

    /// <summary>A mandatory value is missing.</summary>
    public class MandatoryException : Exception
    {
        public MandatoryException(string column)
            : base(string.Format("The value of '{0}' is mandatory.", column))
        {
        }
    }
}

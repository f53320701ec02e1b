// In-memory replacement of the Nolics ORM (the real one can't be had): the design-time toolbox types the query classes name.
using System;

namespace Nolics.ORMapper.Base.Designer
{
    /// <summary>Design-time stand-in for a query; tells which query class it places.</summary>
    public abstract class Query
    {
        public abstract Type ActualType();
    }

    /// <summary>Toolbox item for the design-time queries.</summary>
    public class QueryToolBoxItem : System.Drawing.Design.ToolboxItem
    {
    }
}

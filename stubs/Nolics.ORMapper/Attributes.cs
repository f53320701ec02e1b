// In-memory replacement of the Nolics ORM (the real one can't be had): the mapping attributes and their value conversions.
using System;

namespace Nolics.ORMapper.Base
{
    /// <summary>Marks the root class of a mapped hierarchy.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DataSourceAttribute : Attribute
    {
    }

    /// <summary>Names the table of a mapped class.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NObjectAttribute : Attribute
    {
        public string TableName { get; set; }
        public string ClassName { get; set; }
    }

    /// <summary>Base of the value attributes: Mandatory and DefaultValue.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ValueAttributeBase : Attribute
    {
        public bool Mandatory { get; set; }
        public object DefaultValue { get; set; }
    }

    public class StringValueAttribute : ValueAttributeBase
    {
        public int Length { get; set; }
    }

    public class GuidValueAttribute : ValueAttributeBase
    {
        public bool AutoGenGUID { get; set; }

        /// <summary>A database null reads as Guid.Empty.</summary>
        public static Guid ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
            {
                return Guid.Empty;
            }
            if (value is string)
            {
                return new Guid((string)value);
            }
            return (Guid)value;
        }

        /// <summary>Guid.Empty is stored as a database null.</summary>
        public static object ValueToDS(Guid value)
        {
            if (value == Guid.Empty)
            {
                return DBNull.Value;
            }
            return value;
        }
    }

    public class IntegerValueAttribute : ValueAttributeBase
    {
        public bool Nullable { get; set; }

        public static int ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt32(value);
        }

        public static object ValueToDS(int? value)
        {
            if (value.HasValue)
            {
                return value.Value;
            }
            return null;
        }
    }

    public class ShortValueAttribute : ValueAttributeBase
    {
        public static short ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt16(value);
        }

        public static object ValueToDS(short value)
        {
            return value;
        }
    }

    public class LongValueAttribute : ValueAttributeBase
    {
        public static long ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0L;
            }
            return Convert.ToInt64(value);
        }

        public static object ValueToDS(long value)
        {
            return value;
        }
    }

    public class BooleanValueAttribute : ValueAttributeBase
    {
        /// <summary>Stored as an integer column (0/1) when true.</summary>
        public bool AsInteger { get; set; }
        /// <summary>The column name when it differs from the property name.</summary>
        public string FieldName { get; set; }

        /// <summary>Accepts a bool, a number (non-zero is true) or a database null (false).</summary>
        public static bool ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is string)
            {
                string s = (string)value;
                int n;
                if (int.TryParse(s, out n))
                {
                    return n != 0;
                }
                return bool.Parse(s);
            }
            return Convert.ToInt64(value) != 0;
        }

        public static object SaveAsBool(bool value)
        {
            return value;
        }

        public static object SaveAsInt32(bool value)
        {
            return value ? 1 : 0;
        }
    }

    public class EnumValueAttribute : ValueAttributeBase
    {
        /// <summary>Accepts an int or a boxed enum value and returns its integer value.</summary>
        public static int ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt32(value);
        }
    }

    /// <summary>Marks a query property whose condition value is always a database null (IS NULL).</summary>
    public class NullValueAttribute : ValueAttributeBase
    {
    }

    /// <summary>A DateTime column the store stamps with DateTime.UtcNow on every save.</summary>
    public class UtcModifiedValueAttribute : ValueAttributeBase
    {
        public static DateTime ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
            {
                return DateTime.MinValue;
            }
            return Convert.ToDateTime(value);
        }

        public static object ValueToDS(DateTime value)
        {
            return value;
        }
    }

    /// <summary>Marks the primary-key properties (and the discriminator) of a mapped class.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NControlPropertyAttribute : Attribute
    {
        public NControlPropertyAttribute()
        {
        }

        public NControlPropertyAttribute(NControlPropertyTypes types)
        {
        }

        public int Ordinal { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(string name)
        {
        }

        public bool Unique { get; set; }
        public int Order { get; set; }
    }

    /// <summary>A link property: its target is found by the key made of LinkFields.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LinkToAttribute : Attribute
    {
        public string LinkFields { get; set; }
        public bool Indexed { get; set; }
        public ConstraintModes Constraint { get; set; }

        /// <summary>Links are loaded on demand; no group preloads them.</summary>
        public static bool LoadedInGroup(GroupLoader loader, string group)
        {
            return false;
        }

        /// <summary>Nothing to preload: links resolve on demand.</summary>
        public static void PreloadLink(IOdbView target)
        {
        }
    }

    /// <summary>A relation property: the children whose ChildLinkProperty points at the parent.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RelationToAttribute : Attribute
    {
        public string ChildLinkProperty { get; set; }
        public bool Transient { get; set; }
        public string Groups { get; set; }
    }

    /// <summary>A condition of a query procedure: its property value compared with ConditionField.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class QueryConditionAttribute : Attribute
    {
        public QueryConditionAttribute(QueryCondition condition)
        {
            this.Condition = condition;
        }

        public QueryCondition Condition { get; private set; }
        public string ConditionField { get; set; }
        public bool Optional { get; set; }
    }

    /// <summary>Names a query procedure and gives its ordering and row limit.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class QueryProcedureAttribute : Attribute
    {
        public QueryProcedureAttribute(string name)
        {
        }

        public string ProcedureName { get; set; }
        public string OrderBy { get; set; }
        public int MaxRows { get; set; }
    }
}

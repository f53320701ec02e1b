// In-memory replacement of the Nolics ORM (the real one can't be had): evaluation of query conditions and orderings
// over the stored rows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Nolics.ORMapper.Base
{
    /// <summary>One condition: Path (a column, or a link path such as "Page.LoweredName"), operator and value.</summary>
    internal sealed class QueryTerm
    {
        internal bool Or;
        internal string Path;
        internal QueryCondition Condition;
        internal object Value;
        /// <summary>Tests for a database null whatever the value.</summary>
        internal bool IsNullTest;
    }

    internal static class QueryEngine
    {
        /// <summary>
        /// The stored objects of <paramref name="type"/> (and its subclasses) matching the terms, ordered
        /// by <paramref name="orderBy"/> ("Field [DESC], ..."; insertion order otherwise), rows
        /// [<paramref name="from"/>, <paramref name="to"/>) of them materialised through the thread's
        /// identity map. <paramref name="total"/> is the number of all matching rows.
        /// </summary>
        internal static List<IOdbClass> Run(OdbDataProvider provider, Type type, IList<QueryTerm> terms, string orderBy, int from, int to, out int total)
        {
            MemoryDataProvider memory = MemoryDataProvider.From(provider);
            List<RowView> rows = memory.Rows(type).Select(r => new RowView(r, memory)).ToList();

            // AND binds tighter than OR: the terms split into OR-groups at each OR term.
            List<List<QueryTerm>> groups = new List<List<QueryTerm>>();
            foreach (QueryTerm term in terms)
            {
                if (groups.Count == 0 || term.Or)
                {
                    groups.Add(new List<QueryTerm>());
                }
                groups[groups.Count - 1].Add(term);
            }
            if (groups.Count > 0)
            {
                rows = rows.Where(r => groups.Any(g => g.All(t => Matches(r, t)))).ToList();
            }

            rows = Order(rows, orderBy);
            total = rows.Count;

            if (from < 0)
            {
                from = 0;
            }
            if (to < 0 || to > rows.Count)
            {
                to = rows.Count;
            }
            List<IOdbClass> result = new List<IOdbClass>();
            List<IOdbClass> fresh = new List<IOdbClass>();
            ObDataCache cache = ObDataCache.Current;
            for (int i = from; i < to; i++)
            {
                result.Add(Materializer.Load(rows[i].Row, memory, cache, fresh));
            }
            Materializer.Loaded(fresh);
            return result;
        }

        private static bool Matches(RowView row, QueryTerm term)
        {
            object value = row.Read(term.Path);
            if (term.IsNullTest || term.Condition == QueryCondition.IsNull)
            {
                return ValueOrder.Normalize(value) == null;
            }
            if (term.Condition == QueryCondition.Like)
            {
                if (value == null || value is DBNull || term.Value == null || term.Value is DBNull)
                {
                    return false;
                }
                return LikeRegex(Convert.ToString(term.Value)).IsMatch(Convert.ToString(value));
            }
            // Equal, Equals, equal, OR: a null, DBNull or Guid.Empty value matches a database null.
            object wanted = ValueOrder.Normalize(term.Value);
            object actual = ValueOrder.Normalize(value);
            if (wanted == null)
            {
                return actual == null;
            }
            return actual != null && ValueOrder.Compare(actual, wanted) == 0;
        }

        private static Regex LikeRegex(string pattern)
        {
            StringBuilder sb = new StringBuilder("^");
            foreach (char c in pattern)
            {
                if (c == '%')
                {
                    sb.Append(".*");
                }
                else if (c == '_')
                {
                    sb.Append('.');
                }
                else
                {
                    sb.Append(Regex.Escape(c.ToString()));
                }
            }
            sb.Append('$');
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static List<RowView> Order(List<RowView> rows, string orderBy)
        {
            if (string.IsNullOrEmpty(orderBy))
            {
                return rows;
            }
            IOrderedEnumerable<RowView> ordered = null;
            foreach (string part in orderBy.Split(','))
            {
                string[] words = part.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                string field = words[0];
                bool desc = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                Func<RowView, object> key = r => r.Read(field);
                if (ordered == null)
                {
                    ordered = desc ? rows.OrderByDescending(key, ValueOrder.Comparer) : rows.OrderBy(key, ValueOrder.Comparer);
                }
                else
                {
                    ordered = desc ? ordered.ThenByDescending(key, ValueOrder.Comparer) : ordered.ThenBy(key, ValueOrder.Comparer);
                }
            }
            return ordered == null ? rows : ordered.ToList();
        }

        /// <summary>A stored row with the means to read columns and link paths from it.</summary>
        private sealed class RowView
        {
            private readonly MemoryDataProvider memory;
            private IOdbClass detached;
            private readonly Dictionary<string, object> read = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            internal RowView(StoredRow row, MemoryDataProvider memory)
            {
                this.Row = row;
                this.memory = memory;
            }

            internal StoredRow Row { get; private set; }

            /// <summary>
            /// A column of the row; a dotted path follows the link properties of a detached copy
            /// of the row and reads the last name from the target's row. A name that is no column
            /// is read as a property of the object.
            /// </summary>
            internal object Read(string path)
            {
                object value;
                if (this.read.TryGetValue(path, out value))
                {
                    return value;
                }
                value = this.ReadUncached(path);
                this.read[path] = value;
                return value;
            }

            private object ReadUncached(string path)
            {
                string[] segments = path.Split('.');
                if (segments.Length == 1)
                {
                    object v;
                    if (this.Row.Values.TryGetValue(path, out v))
                    {
                        return v;
                    }
                    return ClassMap.Read(this.Detached(), path);
                }
                object target = this.Detached();
                for (int i = 0; i < segments.Length - 1 && target != null; i++)
                {
                    target = ClassMap.Read(target, segments[i]);
                }
                if (target == null)
                {
                    return null;
                }
                string last = segments[segments.Length - 1];
                IOdbClass odb = target as IOdbClass;
                if (odb != null)
                {
                    RowKey key = RowKey.From(odb.GetPrimaryKey());
                    StoredRow targetRow = key == null ? null : this.memory.Find(ClassMap.Root(odb.GetType()), key);
                    object v;
                    if (targetRow != null && targetRow.Values.TryGetValue(last, out v))
                    {
                        return v;
                    }
                }
                return ClassMap.Read(target, last);
            }

            private IOdbClass Detached()
            {
                if (this.detached == null)
                {
                    this.detached = Materializer.Detached(this.Row, this.memory);
                }
                return this.detached;
            }
        }
    }

    /// <summary>Value comparison as the store does it: nulls, Guid.Empty and DBNull alike; numbers and bools by value.</summary>
    internal static class ValueOrder
    {
        internal static readonly IComparer<object> Comparer = new ValueComparer();

        /// <summary>null for a database null or Guid.Empty; a long for bools, enums and integers; the value otherwise.</summary>
        internal static object Normalize(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            if (value is Guid)
            {
                return (Guid)value == Guid.Empty ? null : value;
            }
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            if (value is Enum || value is int || value is short || value is long || value is byte || value is sbyte || value is ushort || value is uint)
            {
                return Convert.ToInt64(value);
            }
            if (value is float || value is double || value is decimal || value is ulong)
            {
                return Convert.ToDecimal(value);
            }
            return value;
        }

        /// <summary>Orders normalised values: nulls first, numbers by value, strings ordinally.</summary>
        internal static int Compare(object a, object b)
        {
            a = Normalize(a);
            b = Normalize(b);
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            if (a is long && b is decimal)
            {
                a = (decimal)(long)a;
            }
            else if (a is decimal && b is long)
            {
                b = (decimal)(long)b;
            }
            else if (a is Guid && b is string)
            {
                Guid g;
                if (Guid.TryParse((string)b, out g))
                {
                    b = g;
                }
            }
            else if (a is string && b is Guid)
            {
                Guid g;
                if (Guid.TryParse((string)a, out g))
                {
                    a = g;
                }
            }
            if (a is string && b is string)
            {
                // Case-insensitive order (as a database collation sorts), exact equality.
                int c = string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
                return c != 0 ? c : string.CompareOrdinal((string)a, (string)b);
            }
            if (a.GetType() == b.GetType() && a is IComparable)
            {
                return ((IComparable)a).CompareTo(b);
            }
            return string.CompareOrdinal(Convert.ToString(a), Convert.ToString(b));
        }

        /// <summary>The items sorted (stably) by the value of a property.</summary>
        internal static List<T> SortByProperty<T>(List<T> items, string property, ListSortDirection direction)
        {
            Func<T, object> key = item => ClassMap.Read(item, property);
            return (direction == ListSortDirection.Descending ? items.OrderByDescending(key, Comparer) : items.OrderBy(key, Comparer)).ToList();
        }

        private sealed class ValueComparer : IComparer<object>
        {
            public int Compare(object x, object y)
            {
                return ValueOrder.Compare(x, y);
            }
        }
    }
}

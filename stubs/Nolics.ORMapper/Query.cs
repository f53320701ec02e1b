// In-memory replacement of the Nolics ORM (the real one can't be had): ad-hoc queries and query procedures, both
// evaluated over the stored rows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// An ad-hoc query over the stored T objects (T and its subclasses): conditions added with
    /// AndCondition/OrCondition (AND binds tighter than OR), ordered by OrderBy.
    /// </summary>
    public class Query<T> : Collection<T> where T : class, IOdbClass
    {
        private readonly List<QueryTerm> terms = new List<QueryTerm>();

        public Query()
        {
        }

        public OdbDataProvider Provider { get; set; }

        /// <summary>"Field [DESC], ..."; rows come in insertion order when not set.</summary>
        public string OrderBy { get; set; }

        /// <summary>The eager-load group; relations load on demand here, so it changes nothing.</summary>
        public string Group { get; set; }

        public void AndCondition(string path, QueryCondition condition, object value)
        {
            this.terms.Add(new QueryTerm { Or = false, Path = path, Condition = condition, Value = value });
        }

        public void OrCondition(string path, QueryCondition condition, object value)
        {
            this.terms.Add(new QueryTerm { Or = true, Path = path, Condition = condition, Value = value });
        }

        /// <summary>Loads every matching row.</summary>
        public void LoadAll()
        {
            int total;
            this.Fill(0, -1, out total);
        }

        /// <summary>Loads the matching rows from <paramref name="fromRow"/> up to (not including) <paramref name="maxRow"/>.</summary>
        public void Load(int maxRow, int fromRow)
        {
            int total;
            this.Fill(fromRow, maxRow, out total);
        }

        /// <summary>As Load(maxRow, fromRow), also giving the number of all matching rows.</summary>
        public void Load(int maxRow, int fromRow, out int totalRows)
        {
            this.Fill(fromRow, maxRow, out totalRows);
        }

        private void Fill(int from, int to, out int total)
        {
            List<IOdbClass> found = QueryEngine.Run(this.Provider, typeof(T), this.terms, this.OrderBy, from, to, out total);
            this.Clear();
            foreach (IOdbClass obj in found)
            {
                this.Add((T)obj);
            }
        }
    }

    /// <summary>
    /// A stored query (procedure). Its conditions are the [QueryCondition] properties its class
    /// declares, with the values its nn_SaveQueryData writes (an optional condition without a value
    /// is left out; a [NullValue] property tests IS NULL); rows are ordered by the class's
    /// [QueryProcedure] OrderBy and cut to its MaxRows.
    /// </summary>
    public class QueryProcedure<T> : Collection<T> where T : class, IOdbClass
    {
        public QueryProcedure()
        {
        }

        public OdbDataProvider Provider { get; set; }

        /// <summary>Writes the parameter values; subclasses add theirs after calling this.</summary>
        protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
        }

        public void Load()
        {
            this.LoadAll();
        }

        public void LoadAll()
        {
            OdbQuerySerialization parameters = new OdbQuerySerialization();
            this.nn_SaveQueryData(parameters);

            List<QueryTerm> terms = new List<QueryTerm>();
            foreach (PropertyInfo property in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                QueryConditionAttribute condition = (QueryConditionAttribute)Attribute.GetCustomAttribute(property, typeof(QueryConditionAttribute), true);
                if (condition == null)
                {
                    continue;
                }
                string field = condition.ConditionField ?? property.Name;
                if (Attribute.IsDefined(property, typeof(NullValueAttribute), true))
                {
                    terms.Add(new QueryTerm { Path = field, Condition = condition.Condition, IsNullTest = true });
                    continue;
                }
                object value;
                parameters.Values.TryGetValue(property.Name, out value);
                if (condition.Optional && (value == null || value is DBNull))
                {
                    continue;
                }
                terms.Add(new QueryTerm { Path = field, Condition = condition.Condition, Value = value });
            }

            QueryProcedureAttribute procedure = (QueryProcedureAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(QueryProcedureAttribute), true);
            string orderBy = procedure != null ? procedure.OrderBy : null;
            int maxRows = procedure != null && procedure.MaxRows > 0 ? procedure.MaxRows : -1;

            int total;
            List<IOdbClass> found = QueryEngine.Run(this.Provider, typeof(T), terms, orderBy, 0, maxRows, out total);
            this.Clear();
            foreach (IOdbClass obj in found)
            {
                this.Add((T)obj);
            }
        }

        /// <summary>Sorts the loaded items in place by a property value (stable).</summary>
        public void Sort(string property, ListSortDirection direction)
        {
            List<T> sorted = ValueOrder.SortByProperty(this.ToList(), property, direction);
            this.Clear();
            foreach (T item in sorted)
            {
                this.Add(item);
            }
        }
    }
}

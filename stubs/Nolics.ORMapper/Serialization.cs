// In-memory replacement of the Nolics ORM (the real one can't be had): the value bags an object loads from, saves to, and a query writes its parameters to.
using System;
using System.Collections.Generic;

namespace Nolics.ORMapper.Base
{
    /// <summary>The stored values of one row, handed to IOdbView.LoadDSData.</summary>
    public class OdbSerializationLoad
    {
        private readonly IDictionary<string, object> values;

        internal OdbSerializationLoad(IDictionary<string, object> values, OdbDataProvider provider, ObDataCache cache)
        {
            this.values = values;
            this.Provider = provider;
            this.Cache = cache;
        }

        internal OdbDataProvider Provider { get; private set; }
        internal ObDataCache Cache { get; private set; }

        /// <summary>The stored value of the column (current and original are the same); null for a database null or a missing column.</summary>
        public object GetValue(string column, bool original)
        {
            object value;
            if (this.values.TryGetValue(column, out value) && !(value is DBNull))
            {
                return value;
            }
            return null;
        }
    }

    /// <summary>Collects the column values an object writes in IOdbView.SaveDSData; the last write of a column wins.</summary>
    public class OdbSerializationSave
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal OdbSerializationSave()
        {
        }

        internal Dictionary<string, object> Values
        {
            get { return this.values; }
        }

        public void SetValue(string column, IOdbView owner, object value, object original, Type type)
        {
            this.values[column] = value ?? DBNull.Value;
        }
    }

    /// <summary>Collects the parameter values a query procedure writes in nn_SaveQueryData, by property name.</summary>
    public class OdbQuerySerialization
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal OdbQuerySerialization()
        {
        }

        internal Dictionary<string, object> Values
        {
            get { return this.values; }
        }

        public void SetValue(string paramName, object query, object value, object original, Type type)
        {
            this.values[paramName] = value;
        }
    }

    /// <summary>The context of one load batch. Relations and links load on demand, so it carries nothing.</summary>
    public class GroupLoader
    {
        internal GroupLoader()
        {
        }
    }
}

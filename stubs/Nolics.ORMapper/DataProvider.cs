// In-memory replacement of the Nolics ORM (the real one can't be had): the data provider and the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nolics.ORMapper.Base
{
    /// <summary>The store the mapped objects are loaded from and saved to.</summary>
    public abstract class OdbDataProvider
    {
        /// <summary>Creates or updates the schema of the mapped classes.</summary>
        public virtual void Upgrade()
        {
        }
    }

    /// <summary>
    /// An in-memory store. Each row keeps the concrete class of the object that wrote it and the
    /// column values its IOdbView.SaveDSData wrote. Rows are grouped by the root class of their
    /// hierarchy and keyed by the values of the object's primary key. Nothing persists beyond the
    /// instance; create one per database and share it between the users of that database.
    /// </summary>
    public class MemoryDataProvider : OdbDataProvider
    {
        private static MemoryDataProvider lastCreated;

        private readonly object sync = new object();
        private readonly Dictionary<Type, Dictionary<RowKey, StoredRow>> tables = new Dictionary<Type, Dictionary<RowKey, StoredRow>>();
        private long version;
        private long sequence;

        public MemoryDataProvider()
        {
            lastCreated = this;
        }

        /// <summary>The most recently created store; used by queries whose Provider was never set.</summary>
        internal static MemoryDataProvider Default
        {
            get { return lastCreated; }
        }

        /// <summary>Changes with every commit that writes to the store.</summary>
        internal long Version
        {
            get { lock (this.sync) { return this.version; } }
        }

        internal static MemoryDataProvider From(OdbDataProvider provider)
        {
            if (provider == null)
            {
                provider = Default;
                if (provider == null)
                {
                    throw new InvalidOperationException("No data provider was given and no in-memory store exists.");
                }
            }
            MemoryDataProvider memory = provider as MemoryDataProvider;
            if (memory == null)
            {
                throw new NotSupportedException("Only the in-memory data provider can load and save objects; " + provider.GetType().FullName + " cannot.");
            }
            return memory;
        }

        internal StoredRow Find(Type root, RowKey key)
        {
            lock (this.sync)
            {
                Dictionary<RowKey, StoredRow> table;
                StoredRow row;
                if (this.tables.TryGetValue(root, out table) && table.TryGetValue(key, out row))
                {
                    return row;
                }
                return null;
            }
        }

        /// <summary>The rows of the hierarchy whose concrete class is <paramref name="type"/> or derives from it, in insertion order.</summary>
        internal List<StoredRow> Rows(Type type)
        {
            Type root = ClassMap.Root(type);
            lock (this.sync)
            {
                Dictionary<RowKey, StoredRow> table;
                if (!this.tables.TryGetValue(root, out table))
                {
                    return new List<StoredRow>();
                }
                return table.Values.Where(r => type.IsAssignableFrom(r.ConcreteType)).OrderBy(r => r.Sequence).ToList();
            }
        }

        /// <summary>Applies the writes of one commit at once, after checking that no insert duplicates a key.</summary>
        internal void Apply(IList<RowWrite> writes)
        {
            lock (this.sync)
            {
                // Keys removed by this commit may be inserted again by it.
                HashSet<Tuple<Type, RowKey>> removed = new HashSet<Tuple<Type, RowKey>>();
                HashSet<Tuple<Type, RowKey>> inserted = new HashSet<Tuple<Type, RowKey>>();
                foreach (RowWrite w in writes)
                {
                    if (w.OldKey != null)
                    {
                        removed.Add(Tuple.Create(w.Root, w.OldKey));
                    }
                }
                foreach (RowWrite w in writes)
                {
                    if (w.Values == null)
                    {
                        continue;
                    }
                    Tuple<Type, RowKey> id = Tuple.Create(w.Root, w.NewKey);
                    bool exists = this.Find(w.Root, w.NewKey) != null && !removed.Contains(id);
                    if (w.OldKey != null && w.OldKey.Equals(w.NewKey))
                    {
                        exists = false;
                    }
                    if (exists || !inserted.Add(id))
                    {
                        throw new InvalidOperationException(string.Format(
                            "Cannot insert a duplicate key {0} into {1}.", w.NewKey, ClassMap.TableName(w.Root)));
                    }
                }

                foreach (RowWrite w in writes)
                {
                    if (w.OldKey != null)
                    {
                        this.Table(w.Root).Remove(w.OldKey);
                    }
                }
                foreach (RowWrite w in writes)
                {
                    if (w.Values != null)
                    {
                        StoredRow row = new StoredRow(w.ConcreteType, w.NewKey, w.Values, w.Sequence > 0 ? w.Sequence : ++this.sequence, ++this.version);
                        this.Table(w.Root)[w.NewKey] = row;
                        w.Written = row;
                    }
                }
                this.version++;
            }
        }

        private Dictionary<RowKey, StoredRow> Table(Type root)
        {
            Dictionary<RowKey, StoredRow> table;
            if (!this.tables.TryGetValue(root, out table))
            {
                table = new Dictionary<RowKey, StoredRow>();
                this.tables.Add(root, table);
            }
            return table;
        }
    }

    /// <summary>One stored row: the concrete class and the column values (read-only once stored).</summary>
    internal sealed class StoredRow
    {
        private readonly Dictionary<Type, ObKey> foreignKeys = new Dictionary<Type, ObKey>();

        internal StoredRow(Type concreteType, RowKey key, Dictionary<string, object> values, long sequence, long stamp)
        {
            this.ConcreteType = concreteType;
            this.Key = key;
            this.Values = values;
            this.Sequence = sequence;
            this.Stamp = stamp;
        }

        internal Type ConcreteType { get; private set; }
        internal RowKey Key { get; private set; }
        internal Dictionary<string, object> Values { get; private set; }
        /// <summary>Insertion order, kept when the row is updated.</summary>
        internal long Sequence { get; private set; }
        /// <summary>Differs for every write.</summary>
        internal long Stamp { get; private set; }

        /// <summary>The row's foreign key of the given type, computed from a detached copy of the row (and remembered, as the row never changes).</summary>
        internal ObKey ForeignKey(Type fkType, MemoryDataProvider provider)
        {
            lock (this.foreignKeys)
            {
                ObKey fk;
                if (!this.foreignKeys.TryGetValue(fkType, out fk))
                {
                    IOdbClass copy = Materializer.Detached(this, provider);
                    fk = copy.GetForeignKey(fkType);
                    this.foreignKeys[fkType] = fk;
                }
                return fk;
            }
        }
    }

    /// <summary>One write of a commit: remove OldKey (if any), then store Values under NewKey (if any).</summary>
    internal sealed class RowWrite
    {
        internal Type Root;
        internal Type ConcreteType;
        internal RowKey OldKey;
        internal RowKey NewKey;
        internal Dictionary<string, object> Values;
        internal long Sequence;
        internal IOdbClass Owner;
        internal StoredRow Written;
    }

    /// <summary>The values of a primary key, compared element by element (numbers by value, strings exactly).</summary>
    internal sealed class RowKey : IEquatable<RowKey>
    {
        private readonly object[] parts;
        private readonly int hash;

        private RowKey(object[] parts)
        {
            this.parts = parts;
            int h = 17;
            foreach (object p in parts)
            {
                h = unchecked(h * 31 + (p == null ? 0 : p.GetHashCode()));
            }
            this.hash = h;
        }

        /// <summary>The row key of an ObKey, or null for a null key.</summary>
        internal static RowKey From(ObKey key)
        {
            if (key == null || key.IsNull)
            {
                return null;
            }
            object[] keys = key.Keys();
            object[] parts = new object[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                parts[i] = Normalize(keys[i]);
            }
            return new RowKey(parts);
        }

        private static object Normalize(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            if (value is Enum || value is int || value is short || value is long || value is byte || value is sbyte || value is ushort || value is uint)
            {
                return Convert.ToInt64(value);
            }
            return value;
        }

        public bool Equals(RowKey other)
        {
            if (other == null || other.parts.Length != this.parts.Length)
            {
                return false;
            }
            for (int i = 0; i < this.parts.Length; i++)
            {
                if (!object.Equals(this.parts[i], other.parts[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RowKey);
        }

        public override int GetHashCode()
        {
            return this.hash;
        }

        public override string ToString()
        {
            return "(" + string.Join(", ", this.parts.Select(p => p == null ? "NULL" : p.ToString())) + ")";
        }
    }
}

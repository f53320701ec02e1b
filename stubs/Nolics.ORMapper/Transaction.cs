// In-memory replacement of the Nolics ORM (the real one can't be had): the unit of work objects are created, changed
// and deleted in, and that writes them to the in-memory store on commit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// A transaction: the objects enlisted in it are written together at Commit, or returned to
    /// their original values at Rollback. After either, the instance can be used again.
    /// </summary>
    public class Transaction
    {
        private readonly List<IOdbClass> members = new List<IOdbClass>();
        private readonly List<DeleteCheck> deleteChecks = new List<DeleteCheck>();

        internal enum LeaveMode
        {
            Plain,
            Commit,
            CommitKeep,
            Undo
        }

        public Transaction()
        {
        }

        /// <summary>How the members now leaving it leave (read by OdbClassHelper.LeaveTransaction).</summary>
        internal LeaveMode Mode { get; private set; }

        /// <summary>The number of enlisted objects.</summary>
        public int Count
        {
            get { return this.members.Count; }
        }

        /// <summary>True while objects are enlisted.</summary>
        public bool IsActive
        {
            get { return this.members.Count > 0; }
        }

        /// <summary>Creates the object in this transaction: it is enlisted, becomes Created and gets its CreateObject event.</summary>
        public void Create(IOdbClass obj, OdbDataProvider provider)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            obj.Create(this, provider, ObDataCache.Current);
        }

        /// <summary>Enlists the object (nothing happens if it is enlisted already).</summary>
        public void Join(IOdbClass obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            obj.Join(this);
        }

        /// <summary>Removes the object from this transaction, keeping its in-memory values.</summary>
        public void Leave(IOdbClass obj)
        {
            if (obj == null || !object.ReferenceEquals(obj.CurrentTransaction, this))
            {
                return;
            }
            this.Mode = LeaveMode.Plain;
            obj.Leave(this, false);
            this.Remove(obj);
        }

        /// <summary>Deletes the object in this transaction, enlisting it first if needed.</summary>
        public void Delete(IOdbClass obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (!object.ReferenceEquals(obj.CurrentTransaction, this))
            {
                this.Join(obj);
            }
            obj.Delete();
        }

        /// <summary>Writes every enlisted object and ends their enlistment.</summary>
        public void Commit()
        {
            this.Commit(true);
        }

        /// <summary>
        /// Writes every enlisted object. With <paramref name="endTransaction"/> false the objects stay
        /// enlisted (deleted ones leave), so that more work can be committed with them later.
        /// </summary>
        public void Commit(bool endTransaction)
        {
            // Verification first: VerifyObject (and the EditingObject of objects it joins) may enlist
            // more objects, which are verified and written too.
            HashSet<IOdbClass> verified = new HashSet<IOdbClass>(ReferenceComparer.Instance);
            bool more = true;
            while (more)
            {
                more = false;
                foreach (IOdbClass obj in this.members.ToList())
                {
                    if (!verified.Add(obj))
                    {
                        continue;
                    }
                    more = true;
                    OdbObjectStates state = obj.CurrentState;
                    if (state == OdbObjectStates.Created || state == OdbObjectStates.Loaded)
                    {
                        obj.BeginCommit();
                    }
                }
            }

            List<IOdbClass> snapshot = this.members.ToList();
            Dictionary<MemoryDataProvider, List<RowWrite>> writes = new Dictionary<MemoryDataProvider, List<RowWrite>>();
            foreach (IOdbClass obj in snapshot)
            {
                RowWrite write = PrepareWrite(obj);
                if (write == null)
                {
                    continue;
                }
                MemoryDataProvider memory = MemoryDataProvider.From(obj.Provider);
                List<RowWrite> list;
                if (!writes.TryGetValue(memory, out list))
                {
                    list = new List<RowWrite>();
                    writes.Add(memory, list);
                }
                list.Add(write);
            }

            this.CheckDeletes(writes);

            foreach (KeyValuePair<MemoryDataProvider, List<RowWrite>> pair in writes)
            {
                pair.Key.Apply(pair.Value);
                foreach (RowWrite write in pair.Value)
                {
                    ObjInfo info = ObjInfo.Of(write.Owner);
                    if (write.Written != null)
                    {
                        info.StoredRoot = write.Root;
                        info.StoredKey = write.NewKey;
                        info.RowStamp = write.Written.Stamp;
                    }
                    else
                    {
                        info.StoredRoot = null;
                        info.StoredKey = null;
                        info.RowStamp = 0;
                    }
                }
            }

            // The members take their committed state; deleted ones leave the identity map.
            this.Mode = endTransaction ? LeaveMode.Commit : LeaveMode.CommitKeep;
            try
            {
                foreach (IOdbClass obj in snapshot)
                {
                    bool deleted = obj.CurrentState == OdbObjectStates.Deleted;
                    obj.Leave(this, false);
                    ObDataCache cache = obj.Cache;
                    if (deleted)
                    {
                        ObjInfo info = ObjInfo.Of(obj);
                        if (info.RegisteredCache != null)
                        {
                            info.RegisteredCache.Unregister(obj);
                        }
                    }
                    else if (obj.CurrentState == OdbObjectStates.Loaded && cache != null && obj.Provider is MemoryDataProvider)
                    {
                        cache.Register(obj, (MemoryDataProvider)obj.Provider);
                    }
                    if (endTransaction || deleted)
                    {
                        this.Remove(obj);
                    }
                }
            }
            finally
            {
                this.Mode = LeaveMode.Plain;
            }
            this.deleteChecks.Clear();
        }

        /// <summary>Returns every enlisted object to its original values: created ones are dropped, deleted ones restored.</summary>
        public void Rollback()
        {
            this.Mode = LeaveMode.Undo;
            try
            {
                foreach (IOdbClass obj in this.members.ToList())
                {
                    obj.Leave(this, true);
                    this.Remove(obj);
                }
            }
            finally
            {
                this.Mode = LeaveMode.Plain;
            }
            this.members.Clear();
            this.deleteChecks.Clear();
        }

        internal void Enlist(IOdbClass obj)
        {
            if (!this.members.Contains(obj, ReferenceComparer.Instance))
            {
                this.members.Add(obj);
            }
        }

        /// <summary>Drops the object from the members without touching it (for example, when it moves to another transaction).</summary>
        internal void Remove(IOdbClass obj)
        {
            int index = this.members.FindIndex(m => object.ReferenceEquals(m, obj));
            if (index >= 0)
            {
                this.members.RemoveAt(index);
            }
        }

        /// <summary>An object created in this transaction, not yet committed, with the given key.</summary>
        internal IOdbClass FindCreated(MemoryDataProvider provider, Type root, RowKey key)
        {
            foreach (IOdbClass obj in this.members)
            {
                if (obj.CurrentState == OdbObjectStates.Created && object.ReferenceEquals(obj.Provider, provider)
                    && ClassMap.Root(obj.GetType()) == root && key.Equals(RowKey.From(obj.GetPrimaryKey())))
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>Remembers that, when <paramref name="parent"/> is deleted at commit, no row of
        /// <paramref name="childType"/> may be left whose foreign key equals <paramref name="childFk"/>.</summary>
        internal void AddDeleteCheck(IOdbClass parent, Type childType, ObKey childFk)
        {
            if (childFk == null || childFk.IsNull)
            {
                return;
            }
            this.deleteChecks.Add(new DeleteCheck { Parent = parent, ChildType = childType, ChildFk = childFk });
        }

        /// <summary>What an enlisted object writes: null when nothing.</summary>
        private static RowWrite PrepareWrite(IOdbClass obj)
        {
            OdbObjectStates state = obj.CurrentState;
            ObjInfo info = ObjInfo.Of(obj);
            if (state == OdbObjectStates.Deleted)
            {
                if (info.StoredKey == null)
                {
                    return null;
                }
                return new RowWrite { Owner = obj, Root = info.StoredRoot, OldKey = info.StoredKey };
            }
            if (state != OdbObjectStates.Created && state != OdbObjectStates.Loaded)
            {
                return null;
            }

            MemoryDataProvider memory = MemoryDataProvider.From(obj.Provider);
            Type root = ClassMap.Root(obj.GetType());
            RowKey key = RowKey.From(obj.GetPrimaryKey());
            if (key == null)
            {
                throw new InvalidOperationException(string.Format(
                    "The primary key of the {0} to be saved is not set.", obj.GetType().Name));
            }

            RowWrite write = new RowWrite { Owner = obj, Root = root, ConcreteType = obj.GetType(), NewKey = key };
            if (state == OdbObjectStates.Loaded && info.StoredKey != null)
            {
                StoredRow old = memory.Find(info.StoredRoot, info.StoredKey);
                if (old == null)
                {
                    // The row was deleted meanwhile: like an update of a missing row, nothing is written.
                    return null;
                }
                write.OldKey = info.StoredKey;
                write.Sequence = old.Sequence;
                Dictionary<string, object> values = Save(obj);
                if (key.Equals(info.StoredKey) && old.ConcreteType == obj.GetType() && SameValues(old.Values, values, obj.GetType()))
                {
                    return null;
                }
            }
            Stamp(obj);
            write.Values = Save(obj);
            return write;
        }

        private static Dictionary<string, object> Save(IOdbClass obj)
        {
            OdbSerializationSave ser = new OdbSerializationSave();
            obj.SaveDSData(ser);
            return new Dictionary<string, object>(ser.Values, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Sets the [UtcModifiedValue] properties to now.</summary>
        private static void Stamp(IOdbClass obj)
        {
            foreach (PropertyInfo p in ClassMap.UtcModifiedProperties(obj.GetType()))
            {
                p.SetValue(obj, DateTime.UtcNow, null);
            }
        }

        private static bool SameValues(Dictionary<string, object> stored, Dictionary<string, object> values, Type type)
        {
            HashSet<string> stamped = new HashSet<string>(ClassMap.UtcModifiedProperties(type).Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (stamped.Contains(pair.Key))
                {
                    continue;
                }
                object old;
                if (!stored.TryGetValue(pair.Key, out old) || !object.Equals(old, pair.Value))
                {
                    return false;
                }
            }
            return stored.Keys.All(k => values.ContainsKey(k) || stamped.Contains(k));
        }

        /// <summary>Refuses the commit when a deleted parent would still have children pointing at it.</summary>
        private void CheckDeletes(Dictionary<MemoryDataProvider, List<RowWrite>> writes)
        {
            foreach (DeleteCheck check in this.deleteChecks)
            {
                if (check.Parent.CurrentState != OdbObjectStates.Deleted)
                {
                    continue;
                }
                MemoryDataProvider memory = MemoryDataProvider.From(check.Parent.Provider);
                List<RowWrite> list;
                if (!writes.TryGetValue(memory, out list))
                {
                    list = new List<RowWrite>();
                }
                Type root = ClassMap.Root(check.ChildType);
                HashSet<RowKey> replaced = new HashSet<RowKey>(list.Where(w => w.Root == root && w.OldKey != null).Select(w => w.OldKey));
                Type fkType = check.ChildFk.GetType();

                bool refused = false;
                foreach (StoredRow row in memory.Rows(check.ChildType))
                {
                    if (!replaced.Contains(row.Key) && check.ChildFk.Equals(row.ForeignKey(fkType, memory)))
                    {
                        refused = true;
                        break;
                    }
                }
                if (!refused)
                {
                    foreach (RowWrite w in list)
                    {
                        if (w.Values != null && check.ChildType.IsInstanceOfType(w.Owner) && check.ChildFk.Equals(w.Owner.GetForeignKey(fkType)))
                        {
                            refused = true;
                            break;
                        }
                    }
                }
                if (refused)
                {
                    throw new InvalidOperationException(string.Format(
                        "The {0} cannot be deleted: rows of {1} still refer to it.",
                        check.Parent.GetType().Name, ClassMap.TableName(root)));
                }
            }
        }

        private sealed class DeleteCheck
        {
            internal IOdbClass Parent;
            internal Type ChildType;
            internal ObKey ChildFk;
        }
    }

    internal sealed class ReferenceComparer : IEqualityComparer<IOdbClass>
    {
        internal static readonly ReferenceComparer Instance = new ReferenceComparer();

        public bool Equals(IOdbClass x, IOdbClass y)
        {
            return object.ReferenceEquals(x, y);
        }

        public int GetHashCode(IOdbClass obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}

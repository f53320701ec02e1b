// In-memory replacement of the Nolics ORM (the real one can't be had): the children of an object, found by foreign key.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// The stored T rows whose foreign key points at the parent. Loaded on first access, and again
    /// whenever the store has changed since (or the key differs); otherwise in-memory Adds and sorts
    /// are kept. Children created and not yet committed that were added stay after a reload.
    /// </summary>
    public class Relation<T> : Collection<T> where T : class, IOdbClass
    {
        private readonly IOdbClass parent;
        private bool loaded;
        private long loadedVersion;
        private ObKey loadedFk;
        private MemoryDataProvider loadedFrom;

        public Relation(IOdbClass parent, string linkProperty, bool fLoaded)
        {
            this.parent = parent;
            this.loaded = fLoaded;
        }

        /// <summary>True once filled.</summary>
        public bool Loaded
        {
            get { return this.loaded; }
        }

        /// <summary>Makes the relation hold the children whose foreign key equals <paramref name="childFk"/>.</summary>
        public void DoAutoRefresh(ObKey childFk)
        {
            MemoryDataProvider memory = this.parent != null ? this.parent.Provider as MemoryDataProvider : null;
            if (memory == null && childFk != null)
            {
                memory = childFk.Provider as MemoryDataProvider;
            }
            if (memory == null || childFk == null || childFk.IsNull)
            {
                // No stored children can point at an unsaved or keyless parent.
                if (!this.loaded || !SameKey(this.loadedFk, childFk) || this.loadedFrom != null)
                {
                    List<T> keep = this.Where(c => c.CurrentState == OdbObjectStates.Created || c.CurrentState == OdbObjectStates.New).ToList();
                    this.Clear();
                    foreach (T item in keep)
                    {
                        this.Add(item);
                    }
                }
                this.loaded = true;
                this.loadedFk = childFk;
                this.loadedFrom = null;
                return;
            }

            long version = memory.Version;
            if (this.loaded && this.loadedFrom == memory && this.loadedVersion == version && SameKey(this.loadedFk, childFk))
            {
                return;
            }

            List<T> previous = this.ToList();
            this.Clear();
            ObDataCache cache = this.parent.Cache;
            Type fkType = childFk.GetType();
            List<IOdbClass> fresh = new List<IOdbClass>();
            foreach (StoredRow row in memory.Rows(typeof(T)))
            {
                if (childFk.Equals(row.ForeignKey(fkType, memory)))
                {
                    T child = Materializer.Load(row, memory, cache, fresh) as T;
                    if (child != null && !this.Contains(child))
                    {
                        this.Add(child);
                    }
                }
            }
            Materializer.Loaded(fresh);

            foreach (T item in previous)
            {
                if (item.CurrentState == OdbObjectStates.Created && !this.Contains(item) && childFk.Equals(item.GetForeignKey(fkType)))
                {
                    this.Add(item);
                }
            }

            this.loaded = true;
            this.loadedVersion = version;
            this.loadedFk = childFk;
            this.loadedFrom = memory;
        }

        /// <summary>Children load on demand (DoAutoRefresh); nothing is loaded with the group.</summary>
        public void LoadRelation2(GroupLoader loader, ObKey childFk, string group)
        {
        }

        /// <summary>
        /// Called as the parent is deleted. The children may still be deleted in the same
        /// transaction; at commit it is refused if rows still point at the deleted parent.
        /// </summary>
        public void CheckDelete(ObKey childFk, string linkProperty)
        {
            Transaction transaction = this.parent != null ? this.parent.CurrentTransaction : null;
            if (transaction != null)
            {
                transaction.AddDeleteCheck(this.parent, typeof(T), childFk);
            }
        }

        /// <summary>Sorts the items in place by a property value (stable).</summary>
        public void Sort(string property, ListSortDirection direction)
        {
            List<T> sorted = ValueOrder.SortByProperty(this.ToList(), property, direction);
            this.Clear();
            foreach (T item in sorted)
            {
                this.Add(item);
            }
        }

        private static bool SameKey(ObKey a, ObKey b)
        {
            bool aNull = a == null || a.IsNull;
            bool bNull = b == null || b.IsNull;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return a.Equals(b);
        }
    }
}

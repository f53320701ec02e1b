// In-memory replacement of the Nolics ORM (the real one can't be had): the per-thread identity map.
using System;
using System.Collections.Generic;

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// The identity map of a request (here: of a thread). Within one cache a key gives one instance
    /// across loads, queries, relations and links. Setting Current to null starts a fresh one.
    /// </summary>
    public class ObDataCache
    {
        [ThreadStatic]
        private static ObDataCache current;

        private readonly Dictionary<Tuple<MemoryDataProvider, Type, RowKey>, IOdbClass> objects =
            new Dictionary<Tuple<MemoryDataProvider, Type, RowKey>, IOdbClass>();

        /// <summary>The cache of the current thread; never null when read.</summary>
        public static ObDataCache Current
        {
            get
            {
                if (current == null)
                {
                    current = new ObDataCache();
                }
                return current;
            }
            set
            {
                current = value;
            }
        }

        internal IOdbClass Find(MemoryDataProvider provider, Type root, RowKey key)
        {
            if (key == null)
            {
                return null;
            }
            IOdbClass obj;
            lock (this.objects)
            {
                this.objects.TryGetValue(Tuple.Create(provider, root, key), out obj);
            }
            return obj;
        }

        /// <summary>Registers the object under its current primary key (moving it if its key changed).</summary>
        internal void Register(IOdbClass obj, MemoryDataProvider provider)
        {
            if (provider == null)
            {
                return;
            }
            RowKey key = RowKey.From(obj.GetPrimaryKey());
            ObjInfo info = ObjInfo.Of(obj);
            Tuple<MemoryDataProvider, Type, RowKey> id = key == null ? null : Tuple.Create(provider, ClassMap.Root(obj.GetType()), key);
            if (info.RegisteredCache != null && (info.RegisteredCache != this || !object.Equals(info.RegisteredKey, id)))
            {
                info.RegisteredCache.Unregister(obj);
            }
            if (id == null)
            {
                return;
            }
            lock (this.objects)
            {
                this.objects[id] = obj;
            }
            info.RegisteredCache = this;
            info.RegisteredKey = id;
        }

        internal void Unregister(IOdbClass obj)
        {
            ObjInfo info = ObjInfo.Of(obj);
            if (info.RegisteredCache != this || info.RegisteredKey == null)
            {
                return;
            }
            lock (this.objects)
            {
                IOdbClass held;
                if (this.objects.TryGetValue(info.RegisteredKey, out held) && object.ReferenceEquals(held, obj))
                {
                    this.objects.Remove(info.RegisteredKey);
                }
            }
            info.RegisteredCache = null;
            info.RegisteredKey = null;
        }
    }
}

// In-memory replacement of the Nolics ORM (the real one can't be had): class mapping by reflection, materialisation of
// stored rows and the per-object bookkeeping of the ORM.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Nolics.ORMapper.Base
{
    /// <summary>What the ORM remembers about an object beside its own fields.</summary>
    internal sealed class ObjInfo
    {
        private static readonly ConditionalWeakTable<object, ObjInfo> table = new ConditionalWeakTable<object, ObjInfo>();

        internal static ObjInfo Of(object obj)
        {
            return table.GetValue(obj, o => new ObjInfo());
        }

        /// <summary>The state to return to when a delete is undone.</summary>
        internal OdbObjectStates StateBeforeDelete;
        /// <summary>The root class and key of the stored row this object was loaded from or saved as; null if none.</summary>
        internal Type StoredRoot;
        internal RowKey StoredKey;
        /// <summary>The stamp of that row when this object last read or wrote it.</summary>
        internal long RowStamp;
        /// <summary>The identity map this object is registered in, and under which key.</summary>
        internal ObDataCache RegisteredCache;
        internal Tuple<MemoryDataProvider, Type, RowKey> RegisteredKey;
    }

    /// <summary>Reads the mapping of the entity classes by reflection.</summary>
    internal static class ClassMap
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The root class of a mapped hierarchy: the topmost class that implements IOdbClass.</summary>
        internal static Type Root(Type type)
        {
            Type root = type;
            while (root.BaseType != null && typeof(IOdbClass).IsAssignableFrom(root.BaseType))
            {
                root = root.BaseType;
            }
            return root;
        }

        internal static string TableName(Type root)
        {
            NObjectAttribute attr = (NObjectAttribute)Attribute.GetCustomAttribute(root, typeof(NObjectAttribute), false);
            return attr != null && attr.TableName != null ? attr.TableName : root.Name;
        }

        /// <summary>The most derived property of that name (public or not) on the type or its bases.</summary>
        internal static PropertyInfo Property(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperties(AnyInstance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.GetIndexParameters().Length == 0 && string.Equals(x.Name, name, StringComparison.Ordinal));
                if (p == null)
                {
                    p = t.GetProperties(AnyInstance | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.GetIndexParameters().Length == 0 && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                }
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>Reads a property (public or not) of an object; null when it has none of that name.</summary>
        internal static object Read(object obj, string name)
        {
            if (obj == null)
            {
                return null;
            }
            PropertyInfo p = Property(obj.GetType(), name);
            if (p == null || p.GetGetMethod(true) == null)
            {
                return null;
            }
            return p.GetValue(obj, null);
        }

        /// <summary>The properties marked [UtcModifiedValue] that can be set.</summary>
        internal static IEnumerable<PropertyInfo> UtcModifiedProperties(Type type)
        {
            return type.GetProperties(AnyInstance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetSetMethod(true) != null
                    && Attribute.IsDefined(p, typeof(UtcModifiedValueAttribute), true));
        }
    }

    /// <summary>Turns stored rows into objects.</summary>
    internal static class Materializer
    {
        /// <summary>A copy of the row not registered anywhere, used to read its foreign keys.</summary>
        internal static IOdbClass Detached(StoredRow row, MemoryDataProvider provider)
        {
            IOdbClass obj = (IOdbClass)Activator.CreateInstance(row.ConcreteType, true);
            IOdbView loaded = obj.LoadDSData(new OdbSerializationLoad(row.Values, provider, null));
            return (IOdbClass)loaded;
        }

        /// <summary>
        /// The object of a stored row: the instance the identity map holds for it (refreshed when the
        /// row changed since and the instance is in no transaction), or a new instance of the row's
        /// concrete class loaded with the row's values. New instances are added to
        /// <paramref name="fresh"/> so that LoadedDSData can run after the whole batch.
        /// </summary>
        internal static IOdbClass Load(StoredRow row, MemoryDataProvider provider, ObDataCache cache, List<IOdbClass> fresh)
        {
            Type root = ClassMap.Root(row.ConcreteType);
            if (cache != null)
            {
                IOdbClass hit = cache.Find(provider, root, row.Key);
                if (hit != null)
                {
                    ObjInfo info = ObjInfo.Of(hit);
                    if (hit.CurrentTransaction == null && hit.CurrentState == OdbObjectStates.Loaded
                        && info.RowStamp != row.Stamp && hit.GetType() == row.ConcreteType)
                    {
                        // The row was written elsewhere since: the instance takes the new values.
                        hit.LoadDSData(new OdbSerializationLoad(row.Values, provider, cache));
                        fresh.Add(hit);
                    }
                    else if (hit.GetType() != row.ConcreteType && hit.CurrentTransaction == null && hit.CurrentState == OdbObjectStates.Loaded)
                    {
                        // The row now holds another class: the old instance is dropped.
                        cache.Unregister(hit);
                        hit = null;
                    }
                    if (hit != null)
                    {
                        return hit;
                    }
                }
            }
            IOdbClass obj = (IOdbClass)Activator.CreateInstance(row.ConcreteType, true);
            IOdbClass result = (IOdbClass)obj.LoadDSData(new OdbSerializationLoad(row.Values, provider, cache));
            fresh.Add(result);
            return result;
        }

        /// <summary>Runs LoadedDSData on the objects of a finished load batch.</summary>
        internal static void Loaded(List<IOdbClass> fresh)
        {
            foreach (IOdbClass obj in fresh)
            {
                obj.LoadedDSData(null);
            }
        }

        /// <summary>
        /// Finds the object with the given key within the hierarchy of <paramref name="type"/>: the
        /// instance in the identity map (also one created and not yet committed), an object created
        /// in <paramref name="transaction"/>, or the stored row. Null when none, or when it is not a
        /// <paramref name="type"/>.
        /// </summary>
        internal static IOdbClass FindByKey(Type type, ObKey key, OdbDataProvider provider, ObDataCache cache, Transaction transaction)
        {
            RowKey rowKey = RowKey.From(key);
            if (rowKey == null)
            {
                return null;
            }
            if (provider == null && MemoryDataProvider.Default == null)
            {
                return null;
            }
            MemoryDataProvider memory = MemoryDataProvider.From(provider);
            Type root = ClassMap.Root(type);
            IOdbClass result = null;

            StoredRow row = memory.Find(root, rowKey);
            if (cache != null)
            {
                IOdbClass hit = cache.Find(memory, root, rowKey);
                if (hit != null && (row != null || hit.CurrentState == OdbObjectStates.Created || hit.CurrentTransaction != null))
                {
                    result = hit;
                }
            }
            if (result == null && transaction != null)
            {
                result = transaction.FindCreated(memory, root, rowKey);
            }
            if (row != null && (result == null || result.CurrentState == OdbObjectStates.Loaded))
            {
                List<IOdbClass> fresh = new List<IOdbClass>();
                result = Load(row, memory, cache, fresh);
                Loaded(fresh);
            }
            if (result != null && !type.IsInstanceOfType(result))
            {
                return null;
            }
            return result;
        }
    }
}

// In-memory replacement of the Nolics ORM (the real one can't be had): the helpers the generated entity classes call
// for their life cycle (create, load, save, join, leave, delete) and the load by primary key.
using System;
using System.ComponentModel;

namespace Nolics.ORMapper.Base
{
    public static class OdbClassHelper
    {
        /// <summary>Nothing to set up: a fresh object is New.</summary>
        public static void ContructClass(IOdbView obj)
        {
        }

        /// <summary>Any field may be assigned; changes are written when the object's transaction commits.</summary>
        public static void CheckAssign(IOdbView obj, string propertyName, object oldValue, object newValue)
        {
        }

        /// <summary>Key fields may be assigned; the row is moved to the new key when the object's transaction commits.</summary>
        public static void CheckCPAssign(IOdbView obj, string propertyName, object oldValue, object newValue)
        {
        }

        /// <summary>Any target may be linked, also one not yet created.</summary>
        public static void CheckLinkAssign<T>(IOdbView obj, string propertyName, LinkToValue<T> link, T value) where T : class
        {
        }

        /// <summary>Relations find their children by foreign key when they refresh, so nothing moves here.</summary>
        public static void UpdateFK(IOdbView obj, Type fkType)
        {
        }

        public static void PropertyChanged(PropertyChangedEventHandler handler, IOdbView sender, string propertyName)
        {
            if (handler != null)
            {
                handler(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
        {
        }

        /// <summary>Ends the load of a row: the object is Loaded, in no transaction, and registered in the identity map.</summary>
        public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo, ref OdbObjectStates state, ref Transaction transaction, ref OdbDataProvider provider, ref ObDataCache cache)
        {
            state = OdbObjectStates.Loaded;
            transaction = null;
            provider = serInfo.Provider;
            cache = serInfo.Cache;

            IOdbClass odb = obj as IOdbClass;
            if (odb != null)
            {
                ObjInfo info = ObjInfo.Of(odb);
                MemoryDataProvider memory = serInfo.Provider as MemoryDataProvider;
                RowKey key = RowKey.From(odb.GetPrimaryKey());
                info.StoredRoot = ClassMap.Root(odb.GetType());
                info.StoredKey = key;
                info.RowStamp = 0;
                if (memory != null && key != null)
                {
                    StoredRow row = memory.Find(info.StoredRoot, key);
                    if (row != null)
                    {
                        info.RowStamp = row.Stamp;
                    }
                }
                if (serInfo.Cache != null && memory != null)
                {
                    serInfo.Cache.Register(odb, memory);
                }
            }
            return obj;
        }

        /// <summary>Nothing to record: the store takes the class of a row from the object that writes it.</summary>
        public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
        {
        }

        /// <summary>Creates the object in the transaction: Created, attached to the provider and the identity map, enlisted, then CreateObject.</summary>
        public static void CreateClass(IOdbClass obj, Transaction transaction, OdbDataProvider provider, ObDataCache cache, ref OdbObjectStates state, ref OdbDataProvider providerField, ref ObDataCache cacheField)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            state = OdbObjectStates.Created;
            providerField = provider;
            cacheField = cache;
            ObjInfo info = ObjInfo.Of(obj);
            info.StoredRoot = null;
            info.StoredKey = null;
            info.RowStamp = 0;

            transaction.Join(obj);

            MemoryDataProvider memory = provider as MemoryDataProvider;
            if (cache != null && memory != null)
            {
                cache.Register(obj, memory);
            }

            IOdbEventCreate handler = obj as IOdbEventCreate;
            if (handler != null)
            {
                handler.CreateObject(provider);
            }
        }

        /// <summary>Undoes a delete not yet committed.</summary>
        public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted)
            {
                state = ObjInfo.Of(obj).StateBeforeDelete;
            }
        }

        /// <summary>Attaches a detached object to a provider and an identity map.</summary>
        public static void AttachProvider(IOdbClass obj, OdbDataProvider provider, ObDataCache cache, ref OdbObjectStates state, ref OdbDataProvider providerField, ref ObDataCache cacheField)
        {
            providerField = provider;
            cacheField = cache;
            MemoryDataProvider memory = provider as MemoryDataProvider;
            if (cache != null && memory != null && state != OdbObjectStates.New)
            {
                cache.Register(obj, memory);
            }
        }

        /// <summary>Marks the object Deleted (the row goes at commit) and runs its DeleteObject while it is still enlisted.</summary>
        public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted)
            {
                return;
            }
            if (obj.CurrentTransaction == null)
            {
                throw new InvalidOperationException("An object can be deleted only within a transaction.");
            }
            ObjInfo.Of(obj).StateBeforeDelete = state;
            state = OdbObjectStates.Deleted;

            IOdbEventDelete handler = obj as IOdbEventDelete;
            if (handler != null)
            {
                handler.DeleteObject();
            }
        }

        /// <summary>The checks of the class itself: its IOdbEventVerify.VerifyObject (nn_verifyData follows).</summary>
        public static void VerifyClass(IOdbClass obj)
        {
            IOdbEventVerify handler = obj as IOdbEventVerify;
            if (handler != null)
            {
                handler.VerifyObject();
            }
        }

        /// <summary>Enlists the object in the transaction (moving it from another one); a stored object gets its EditingObject event.</summary>
        public static void JoinTransaction(IOdbClass obj, Transaction transaction, ref Transaction transactionField, ref OdbObjectStates state)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            if (object.ReferenceEquals(transactionField, transaction))
            {
                return;
            }
            if (transactionField != null)
            {
                // Enlisted in another transaction (for example one a load for editing opened and
                // nobody committed): the object moves, with its pending changes, to this one.
                transactionField.Remove(obj);
            }
            transactionField = transaction;
            transaction.Enlist(obj);

            if (state == OdbObjectStates.Loaded)
            {
                IOdbEventEdit handler = obj as IOdbEventEdit;
                if (handler != null)
                {
                    handler.EditingObject(transaction);
                }
            }
        }

        /// <summary>
        /// Ends the object's enlistment as the transaction says: on commit a created object becomes
        /// Loaded (with Commit(false) it stays enlisted), on rollback a created object becomes New
        /// and leaves the identity map and a deleted one is restored; a plain leave keeps the state.
        /// </summary>
        public static void LeaveTransaction(IOdbClass obj, Transaction transaction, bool undo, ref Transaction transactionField, ref OdbObjectStates state)
        {
            Transaction.LeaveMode mode = transaction != null ? transaction.Mode : Transaction.LeaveMode.Plain;
            if (undo)
            {
                mode = Transaction.LeaveMode.Undo;
            }

            switch (mode)
            {
                case Transaction.LeaveMode.Commit:
                case Transaction.LeaveMode.CommitKeep:
                    if (state == OdbObjectStates.Created)
                    {
                        state = OdbObjectStates.Loaded;
                    }
                    if (mode == Transaction.LeaveMode.Commit || state == OdbObjectStates.Deleted)
                    {
                        transactionField = null;
                    }
                    break;

                case Transaction.LeaveMode.Undo:
                    if (state == OdbObjectStates.Deleted)
                    {
                        state = ObjInfo.Of(obj).StateBeforeDelete;
                    }
                    if (state == OdbObjectStates.Created)
                    {
                        state = OdbObjectStates.New;
                        ObjInfo info = ObjInfo.Of(obj);
                        if (info.RegisteredCache != null)
                        {
                            info.RegisteredCache.Unregister(obj);
                        }
                    }
                    transactionField = null;
                    break;

                default:
                    transactionField = null;
                    break;
            }
        }
    }

    public static class OdbClass
    {
        /// <summary>
        /// The object stored under the template's primary key, as an instance of its stored class
        /// (null when none, or when it is not of the template's class). The template is not changed.
        /// </summary>
        public static IOdbClass LoadByPrimaryKey(IOdbClass template, OdbDataProvider provider, ObDataCache cache)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            return Materializer.FindByKey(template.GetType(), template.GetPrimaryKey(), provider, cache, null);
        }
    }
}

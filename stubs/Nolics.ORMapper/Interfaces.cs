// In-memory replacement of the Nolics ORM (the real one can't be had): the interfaces the entity classes implement.
using System;

namespace Nolics.ORMapper.Base
{
    public interface IOdbView
    {
        OdbDataProvider Provider { get; }
        ObDataCache Cache { get; }
        IOdbView LoadDSData(OdbSerializationLoad serInfo);
        void LoadedDSData(GroupLoader loader);
        void SaveDSData(OdbSerializationSave serInfo);
        void Attach(OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbClass : IOdbView
    {
        OdbObjectStates CurrentState { get; }
        Transaction CurrentTransaction { get; }
        ObKey GetPrimaryKey();
        void Undelete();
        void BeginCommit();
        void Join(Transaction tran);
        void Leave(Transaction tran, bool undo);
        ObKey GetForeignKey(int index);
        ObKey GetForeignKey(Type keyType);
        void Delete();
        void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbEventCreate
    {
        void CreateObject(OdbDataProvider provider);
    }

    public interface IOdbEventDelete
    {
        void DeleteObject();
    }

    public interface IOdbEventEdit
    {
        void EditingObject(Transaction transaction);
    }

    public interface IOdbEventVerify
    {
        void VerifyObject();
    }
}

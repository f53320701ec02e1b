// In-memory replacement of the Nolics ORM (the real one can't be had): the enums the entity classes use.
using System;

namespace Nolics.ORMapper.Base
{
    /// <summary>Condition operators. Equal, Equals, equal and OR all mean "=".</summary>
    public enum QueryCondition
    {
        Equal = 0,
        Equals = 1,
        equal = 2,
        Like = 3,
        IsNull = 4,
        OR = 5
    }

    [Flags]
    public enum NControlPropertyTypes
    {
        Identity = 1,
        Label = 2,
        PageType = 4,
        Externally = 8,
        PropertyWindow = 16,
        PrimaryKey = 32,
        Optional = 64,
        DPE = 128
    }

    public enum ConstraintModes
    {
        Default = 0,
        None = 1,
        NoDatabaseConstraint = 2
    }

    /// <summary>New: in no transaction yet; Created: created and not committed;
    /// Deleted: deleted in a transaction; Loaded: read from or committed to the store.</summary>
    public enum OdbObjectStates
    {
        New = 0,
        Transient = 0,
        Created = 1,
        Deleted = 2,
        Loaded = 3
    }
}

// The namespaces below are imported by the library but it uses nothing from them; each holds one
// internal marker type so that the namespace exists in the assembly.
namespace Nolics.ORMapper
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nolics.ORMapper.Base.Special
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nolics.ORMapper.Base.Mapping
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nolics.ORMapper.Base.Query
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nolics.Schema
{
    internal static class NamespaceMarker
    {
    }
}

// In-memory replacement of the Nolics ORM (the real one can't be had): the base of the generated primary and foreign key classes.
using System;

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// A key of a mapped class. A null key (built from DBNull, or copied from one) equals nothing
    /// and is never hashed by its subclass. Two keys are equal when their types match and
    /// KeysEqual says so.
    /// </summary>
    public abstract class ObKey
    {
        private readonly OdbDataProvider provider;
        private readonly bool isNull;

        protected ObKey(OdbDataProvider provider)
        {
            this.provider = provider;
        }

        protected ObKey(ObKey key)
        {
            if (key != null)
            {
                this.provider = key.provider;
                this.isNull = key.isNull;
            }
            else
            {
                this.isNull = true;
            }
        }

        protected ObKey(OdbDataProvider provider, DBNull _null)
        {
            this.provider = provider;
            this.isNull = true;
        }

        /// <summary>The provider the key was made for (may be null).</summary>
        public OdbDataProvider Provider
        {
            get { return this.provider; }
        }

        /// <summary>True for a null key, which matches no row.</summary>
        public bool IsNull
        {
            get { return this.isNull; }
        }

        protected abstract bool KeysEqual(ObKey key);

        protected abstract int KeysHash();

        public abstract object[] Keys();

        protected static int AddHash(int hash1, int hash2)
        {
            unchecked
            {
                return (hash1 * 397) ^ hash2;
            }
        }

        public override bool Equals(object obj)
        {
            ObKey other = obj as ObKey;
            if (other == null || other.GetType() != this.GetType())
            {
                return false;
            }
            if (this.isNull || other.isNull)
            {
                return false;
            }
            return this.KeysEqual(other);
        }

        public override int GetHashCode()
        {
            if (this.isNull)
            {
                return 0;
            }
            return this.KeysHash();
        }

        public override string ToString()
        {
            if (this.isNull)
            {
                return this.GetType().Name + "(null)";
            }
            return this.GetType().Name + "(" + string.Join(", ", Array.ConvertAll(this.Keys(), k => Convert.ToString(k))) + ")";
        }
    }
}

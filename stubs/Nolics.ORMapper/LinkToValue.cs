// In-memory replacement of the Nolics ORM (the real one can't be had): the value behind a link property.

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// The target of a link property, found by key on first read. A value type, so that a link
    /// field is usable without ever being constructed.
    /// </summary>
    public struct LinkToValue<T> where T : class
    {
        private T value;
        private ObKey key;
        private bool resolved;

        /// <summary>The linked object, or null.</summary>
        public T Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Makes Value the object with the key <paramref name="targetPk"/>, found through the owner's
        /// provider and identity map (also an object created and not yet committed), as an instance
        /// of its stored class. Nothing is looked up when it was already resolved for that key.
        /// </summary>
        public void Resolve(ObKey targetPk, IOdbView owner)
        {
            if (this.resolved && this.value != null && this.key != null && this.key.Equals(targetPk) && StillExists(this.value as IOdbClass))
            {
                return;
            }
            OdbDataProvider provider = null;
            ObDataCache cache = null;
            Transaction transaction = null;
            if (owner != null)
            {
                provider = owner.Provider;
                cache = owner.Cache;
                IOdbClass odb = owner as IOdbClass;
                if (odb != null)
                {
                    transaction = odb.CurrentTransaction;
                }
            }
            if (provider == null && targetPk != null)
            {
                provider = targetPk.Provider;
            }
            if (cache == null && owner != null && owner.Provider == null)
            {
                // An owner not yet attached to a store reads through the thread's identity map.
                cache = ObDataCache.Current;
            }
            this.value = Materializer.FindByKey(typeof(T), targetPk, provider, cache, transaction) as T;
            this.key = targetPk;
            this.resolved = true;
        }

        /// <summary>Sets Value to null without a lookup (the link fields are empty).</summary>
        public void ResolveNull()
        {
            this.value = null;
            this.key = null;
            this.resolved = true;
        }

        /// <summary>Forgets the target; the next read looks it up again.</summary>
        public void Unresolve()
        {
            this.value = null;
            this.key = null;
            this.resolved = false;
        }

        /// <summary>False for a target that no longer exists (rolled back or deleted and committed).</summary>
        private static bool StillExists(IOdbClass target)
        {
            if (target == null)
            {
                return true;
            }
            OdbObjectStates state = target.CurrentState;
            if (state == OdbObjectStates.New)
            {
                return false;
            }
            if (state == OdbObjectStates.Deleted && target.CurrentTransaction == null)
            {
                return false;
            }
            return true;
        }
    }
}

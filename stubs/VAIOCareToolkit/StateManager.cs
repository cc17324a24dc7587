// Stand-in for the host program's state manager: named locks held by one owner at a time.
using System.Collections.Generic;

namespace VAIOCareToolkit.StateManager
{
    public enum LockType
    {
        SoftwareUpdateLock
    }

    public class LockManager
    {
        private readonly Dictionary<LockType, object> _owners = new Dictionary<LockType, object>();

        /// <summary>
        /// Takes the lock for owner; true when it is free or owner holds it already.
        /// </summary>
        public bool RequestLock(object owner, LockType lockType)
        {
            lock (_owners)
            {
                object holder;
                if (_owners.TryGetValue(lockType, out holder) && !ReferenceEquals(holder, owner))
                {
                    return false;
                }
                _owners[lockType] = owner;
                return true;
            }
        }

        public bool IsLocked(LockType lockType)
        {
            lock (_owners)
            {
                return _owners.ContainsKey(lockType);
            }
        }

        public void ReleaseLock(LockType lockType)
        {
            lock (_owners)
            {
                _owners.Remove(lockType);
            }
        }
    }
}

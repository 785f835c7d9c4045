/*
 * Models one bridge message: a command name plus a dictionary of named values that handlers read
 * and senders fill. EqualityComparer supplies the key comparison for that dictionary.
 */
using System;
using System.Collections.Generic;

namespace MobiHybrid.Shared
{
    public class NativeBridgeMessage
    {
        private Dictionary<string, object> _data;

        public NativeBridgeMessage(string command)
        {
            Command = command;
        }

        /// <summary>
        /// Created on first access, so a message never exposes a null Data; reading Data on a fresh
        /// message allocates an empty dictionary.
        /// </summary>
        public Dictionary<string, object> Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new Dictionary<string, object>(new EqualityComparer<string>());
                }
                return _data;
            }
        }

        public string Command { get; set; }
    }

    /// <summary>
    /// Delegates to the object's own Equals and GetHashCode. For string keys that is ordinal and
    /// case-sensitive, so "Password" and "password" are different keys.
    /// </summary>
    public class EqualityComparer<T> : IEqualityComparer<T>
    {
        public bool Equals(T x, T y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }
    }
}

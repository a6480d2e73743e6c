using System;
using System.Collections.Generic;

namespace VALMEBEX
{
    [Serializable]
    public abstract class Serializable
    {
        // === PROPERTIES ===

        // DIRTY
        protected internal bool IsDirty { get; set; }

        // SERIALIZED
        private string _Serialized;
        internal bool IsSerialized { get; set; }
        /// <summary>
        /// Assigning a value marks the object serialized and clears the dirty flag, so set it only
        /// after the text matches the current state.
        /// </summary>
        internal string Serialized
        {
            get
            {
                return _Serialized;
            }
            set
            {
                _Serialized = value;
                IsSerialized = true;
                IsDirty = false;
            }
        }

        // === CONSTRUCTORS ===

        // CONSTRUCTOR
        protected Serializable()
        {
            // A new object starts neither serialized nor dirty.
            IsSerialized = false;
            IsDirty = false;
        }
    }

    [Serializable]
    public abstract class Dynamic : Serializable
    {
        // === PROPERTIES ===

        private Dictionary<string, object> _DynamicProperties = new Dictionary<string, object>();
        /// <summary>
        /// Reads and writes through the helper methods lock only the current dictionary, so this
        /// getter hands out the live, unlocked map.
        /// </summary>
        public Dictionary<string, object> DynamicProperties
        {
            get
            {
                return _DynamicProperties;
            }
            set
            {
                // Null is replaced by an empty dictionary, so callers never see a null map.
                _DynamicProperties = value ?? new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Guards the dynamic property map, since a plain Dictionary is not safe for concurrent
        /// writers.
        /// </summary>
        private object _DynamicPropertiesLock = new object();

        // === METHODS ===

        /// <summary>
        /// Use this method to get a dynamic property, servicing consumer-supplied meta-data needs.
        /// </summary>
        /// <param name="key">The property key.</param>
        /// <returns>The property value.</returns>
        public object GetDynamicValue(string key)
        {
            object value = null;

            lock (_DynamicPropertiesLock)
            {
                // A missing key returns null, the same as a key stored with a null value.
                if (DynamicProperties.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Use this method to set a dynamic property, servicing consumer-supplied meta-data needs.
        /// </summary>
        /// <param name="key">The property key.</param>
        /// <param name="value">The property value.</param>
        public void SetDynamicValue(string key, object value)
        {
            lock (_DynamicPropertiesLock)
            {
                // Overwrites an existing key instead of throwing on a duplicate.
                DynamicProperties[key] = value;
            }
        }

        /// <summary>
        /// Use this method to remove a dynamic property.
        /// </summary>
        /// <param name="key">The property key.</param>
        public bool UnsetDynamicValue(string key)
        {
            bool result;

            lock (_DynamicPropertiesLock)
            {
                // Returns false when the key was absent; removing a missing key is not an error.
                result = DynamicProperties.Remove(key);
            }
            return result;
        }
    }
}

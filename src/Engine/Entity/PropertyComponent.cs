/*
 * Stores typed properties keyed by integer ids, with one dictionary per value type. Int and long
 * values are kept XOR-ed with a random per-instance key and XOR-ed again on read, so the stored
 * form differs from the value while callers see the original. Bool, string and double values are
 * stored as given. Each getter returns the supplied default when the id is absent, and setting an
 * existing id overwrites it.
 */
using System;
using System.Collections.Generic;

namespace Hotfix.Engine.Entity
{
    public class PropertyComponent
    {
        /// <summary>
        /// Drawn once per instance from 1 up to int.MaxValue - 1. It is never zero, so every stored
        /// int or long differs from its plain value.
        /// </summary>
        private readonly int _secretKey;
        private readonly Dictionary<int, bool> _booleanProperties = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> _intProperties = new Dictionary<int, int>();
        private readonly Dictionary<int, long> _longProperties = new Dictionary<int, long>();
        private readonly Dictionary<int, string> _stringProperties = new Dictionary<int, string>();
        private readonly Dictionary<int, double> _doubleProperties = new Dictionary<int, double>();

        public PropertyComponent()
        {
            var random = new Random();
            _secretKey = random.Next(1, int.MaxValue);
        }

        public bool HasBooleanProperty(int propId)
        {
            return _booleanProperties.ContainsKey(propId);
        }

        public bool GetBooleanProperty(int propId, bool defaultValue = false)
        {
            if (!_booleanProperties.ContainsKey(propId))
            {
                return defaultValue;
            }
            return _booleanProperties[propId];
        }

        public void SetBooleanProperty(int propId, bool value)
        {
            _booleanProperties[propId] = value;
        }
        
        public bool HasIntProperty(int propId)
        {
            return _intProperties.ContainsKey(propId);
        }

        public int GetIntProperty(int propId, int defaultValue = 0)
        {
            if (!_intProperties.ContainsKey(propId))
            {
                return defaultValue;
            }
            // Example: with key 5, SetIntProperty(id, 3) stores 3 ^ 5 = 6, and this line returns 6
            // ^ 5 = 3. The default is returned as given, without the key.
            return _intProperties[propId] ^ _secretKey;
        }
        
        public void SetIntProperty(int propId, int value)
        {
            _intProperties[propId] = value ^ _secretKey;
        }

        public bool HasLongProperty(int propId)
        {
            return _longProperties.ContainsKey(propId);
        }
        
        public long GetLongProperty(int propId, long defaultValue = 0)
        {
            if (!_longProperties.ContainsKey(propId))
            {
                return defaultValue;
            }
            // The key is positive, so it widens to a long with zero upper bits; only the lower 32
            // bits of the stored long differ from the value.
            return _longProperties[propId] ^ _secretKey;
        }
        
        public void SetLongProperty(int propId, long value)
        {
            _longProperties[propId] = value ^ _secretKey;
        }

        public bool HasStringProperty(int propId)
        {
            return _stringProperties.ContainsKey(propId);
        }
        
        public string GetStringProperty(int propId, string defaultValue = "")
        {
            if (!_stringProperties.ContainsKey(propId))
            {
                return defaultValue;
            }
            return _stringProperties[propId];
        }
        
        public void SetStringProperty(int propId, string value)
        {
            _stringProperties[propId] = value;
        }

        public bool HasDoubleProperty(int propId)
        {
            return _doubleProperties.ContainsKey(propId);
        }
        
        public double GetDoubleProperty(int propId, double defaultValue = 0)
        {
            if (!_doubleProperties.ContainsKey(propId))
            {
                return defaultValue;
            }
            return _doubleProperties[propId];
        }
        
        public void SetDoubleProperty(int propId, double value)
        {
            _doubleProperties[propId] = value;
        }
    }
}

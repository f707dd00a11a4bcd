/*
 * Describes a scene class: its prefab path plus additive and active flags, both true by default.
 * All three values are fixed by the constructor and only read back through the getters.
 */
using System;

namespace Hotfix.Engine.Views.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class SceneAttribute : Attribute
    {
        private readonly string _prefab;
        private readonly bool _additive;
        private readonly bool _active;

        public SceneAttribute(string prefab, bool additive = true, bool active = true)
        {
            _prefab = prefab;
            _additive = additive;
            _active = active;
        }

        public string GetPrefab()
        {
            return _prefab;
        }

        public bool GetAdditive()
        {
            return _additive;
        }

        public bool GetActive()
        {
            return _active;
        }
    }
}

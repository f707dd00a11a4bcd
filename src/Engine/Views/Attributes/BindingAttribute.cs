using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.Views.Attributes
{
    /// <summary>
    /// Base for field and method bindings: a path, an optional numeric range, and whether the path
    /// is absolute.
    /// </summary>
    public class BindingAttribute : Attribute
    {
        /// <summary>
        /// Token in a path that a range binding replaces with each number from min to max.
        /// </summary>
        public const string RangeReplaceToken = "${range}";

        private string _path;
        private readonly bool _absolutePath;

        protected uint _rangeMin;
        protected uint _rangeMax;

        private readonly object _context;
        private readonly ViewDef.ComponentType _componentType;

        protected BindingAttribute(string path, uint rangeMin = 0, uint rangeMax = 0,
                                   ViewDef.ComponentType componentType = ViewDef.ComponentType.Undefined,
                                   bool absolutePath = false, object context = null)
        {
            _path = path;
            _context = context;
            _absolutePath = absolutePath;
            _rangeMin = rangeMin;
            _rangeMax = rangeMax;
            _componentType = componentType;
        }

        /// <summary>
        /// Settable so a binding can be written with named arguments, e.g. [SubView(Path = "A/B")].
        /// </summary>
        public string Path
        {
            get => _path;
            set => _path = value;
        }

        /// <summary>
        /// A target outside the view: the view's own root is ignored and the path is looked up from
        /// the scene's roots (as an absolute path), e.g. the board layers a pooled view floats over;
        /// when it finds nothing, the field is left unbound instead of failing.
        /// </summary>
        public bool Ignore { get; set; }

        public string GetPath()
        {
            return _path;
        }

        public object GetContext()
        {
            return _context;
        }

        public bool GetIsAbsolutePath()
        {
            return _absolutePath || Ignore;
        }

        public int GetRangeMin()
        {
            return (int) _rangeMin;
        }

        public int GetRangeMax()
        {
            return (int) _rangeMax;
        }

        /// <summary>
        /// Range binding needs a nonzero max that is at least min, e.g. 0..0 is single, 1..3 is a
        /// range, 3..1 falls back to single.
        /// </summary>
        public bool UsingRangeBinding()
        {
            return _rangeMax >= _rangeMin && _rangeMax != 0;
        }

        public ViewDef.ComponentType GetComponentType()
        {
            return _componentType;
        }
    }
}

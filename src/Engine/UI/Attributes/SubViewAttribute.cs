using Hotfix.Common.Constant;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Engine.UI.Attributes
{
    public class SubViewAttribute : BindingAttribute
    {
        /// <summary>
        /// Like a GameObject binding, but binds a nested view and may pass a context object on to
        /// it.
        /// </summary>
        public SubViewAttribute(string path = "/", uint rangeMin = 0, uint rangeMax = 0, bool absolute = false, object context = null)
            : base(path, rangeMin, rangeMax, ViewDef.ComponentType.SubView, absolute, context)
        {
        }

        /// <summary>
        /// The context handed to the sub view's Open, e.g. a badge name.
        /// </summary>
        public SubViewAttribute(string path, string context) : this(path, 0, 0, false, context)
        {
        }

        /// <summary>
        /// The resource type a resource bar shows, handed to the sub view's Open as its context.
        /// </summary>
        public SubViewAttribute(string path, ResourceType resourceType) : this(path, 0, 0, false, resourceType)
        {
        }

        /// <summary>
        /// A range written as its first index and its count: start 1, total 5 binds 1 to 5. The
        /// parameters are long so that a positional (path, min, max) still takes the uint
        /// constructor.
        /// </summary>
        public SubViewAttribute(string path, long start, long total)
            : this(path, (uint)start, (uint)(start + total - 1))
        {
        }

        private uint _index;
        private uint _count;

        /// <summary>
        /// First index of a range written as index and count, e.g. (path, index = 1, count = 8).
        /// </summary>
        public uint index
        {
            get => _index;
            set
            {
                _index = value;
                SetRangeByCount();
            }
        }

        /// <summary>
        /// Number of items of a range written as index and count.
        /// </summary>
        public uint count
        {
            get => _count;
            set
            {
                _count = value;
                SetRangeByCount();
            }
        }

        private void SetRangeByCount()
        {
            _rangeMin = _index;
            _rangeMax = _count == 0 ? 0 : _index + _count - 1;
        }
    }
}

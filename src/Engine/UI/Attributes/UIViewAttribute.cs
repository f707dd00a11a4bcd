using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.UI.Attributes
{
    /// <summary>这个类是view 的唯一标记</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class UIViewAttribute : Attribute
    {
        private readonly bool _keepAlive;
        private readonly bool _fullScreen;
        private readonly string _uiLevel;

        /// <summary>
        /// The level defaults to "Undefined" when a view does not declare one.
        /// </summary>
        public UIViewAttribute(string uiLevel = "Undefined", bool keepAlive = false, bool fullScreen = false)
        {
            _keepAlive = keepAlive;
            _fullScreen = fullScreen;
            _uiLevel = uiLevel;
        }

        /// <summary>get keep alive or not</summary>
        public bool GetKeepAlive()
        {
            return _keepAlive;
        }

        /// <summary>get fullscreen</summary>
        public bool GetFullScreen()
        {
            return _fullScreen;
        }

        /// <summary>get layer</summary>
        public string GetUILevel()
        {
            return _uiLevel;
        }

        /// <summary>
        /// True only when the declared level is one the layer definitions treat as in-layer.
        /// </summary>
        public bool IsInlayerUI()
        {
            return UIDef.UILevel.IsInLayer(_uiLevel);
        }
    }
}

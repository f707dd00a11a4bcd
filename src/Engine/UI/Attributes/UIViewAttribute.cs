using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.UI.Attributes
{
    /// <summary>这个类是view 的唯一标记</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class UIViewAttribute : Attribute
    {
        private readonly bool _keepAlive;
        private bool _fullScreen;
        private string _uiLevel;

        /// <summary>
        /// The level defaults to "Undefined" when a view does not declare one. animation is accepted
        /// as some views write it; panels open without an open animation here.
        /// </summary>
        public UIViewAttribute(string uiLevel = "Undefined", bool keepAlive = false, bool fullScreen = false,
                               bool animation = false)
        {
            _keepAlive = keepAlive;
            _fullScreen = fullScreen;
            _uiLevel = uiLevel;
        }

        /// <summary>
        /// The level, settable for the named forms: [UIView(Layer = "Window")], [UIView(UILayer =
        /// "Window")] and [UIView(viewLayer = "Window")].
        /// </summary>
        public string Layer
        {
            get => _uiLevel;
            set => _uiLevel = value;
        }

        public string UILayer
        {
            get => _uiLevel;
            set => _uiLevel = value;
        }

        public string viewLayer
        {
            get => _uiLevel;
            set => _uiLevel = value;
        }

        public bool FullScreen
        {
            get => _fullScreen;
            set => _fullScreen = value;
        }

        /// <summary>
        /// Set by some views; every panel is placed under its level's canvas.
        /// </summary>
        public bool UseCustomRoot { get; set; }

        /// <summary>
        /// Set by some views; the layer puts its shield (mask) by the level's in-layer rule.
        /// </summary>
        public bool useShieldLayer { get; set; }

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

using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.Views.Attributes
{
    /// <summary>
    /// Binds a method to a component event; a method may carry several of these.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class ComponentEventAttribute : BindingAttribute
    {
        private readonly ViewDef.ViewEventType _eventType;
        private readonly SoundIdDef _audioCfgId;

        public ComponentEventAttribute(string path, ViewDef.ViewEventType eventType, uint rangeMin = 0,
                                       uint rangeMax = 0, bool absolute = false,
                                       SoundIdDef audioCfgId = SoundIdDef.UIClick) : base(path, rangeMin, rangeMax,
            ViewDef.ComponentType.Undefined, absolute)
        {
            _eventType = eventType;
            _audioCfgId = audioCfgId;
        }

        public ViewDef.ViewEventType GetEventType()
        {
            return _eventType;
        }

        public int GetAudioCfgId()
        {
            return (int) _audioCfgId;
        }
    }
}

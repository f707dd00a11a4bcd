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
        private ViewDef.ViewEventType _eventType;
        private SoundIdDef _audioCfgId;

        /// <summary>
        /// Without arguments it binds a button click on the view's own object ("/") with the click
        /// sound; [ComponentEvent("A/B")] is a button click on A/B.
        /// </summary>
        public ComponentEventAttribute(string path = "/",
                                       ViewDef.ViewEventType eventType = ViewDef.ViewEventType.ButtonClick,
                                       uint rangeMin = 0, uint rangeMax = 0, bool absolute = false,
                                       SoundIdDef soundId = SoundIdDef.UIClick) : base(path, rangeMin, rangeMax,
            ViewDef.ComponentType.Undefined, absolute)
        {
            _eventType = eventType;
            _audioCfgId = soundId;
        }

        /// <summary>
        /// (path, eventType, sound); the sound may also be named SoundId.
        /// </summary>
        public ComponentEventAttribute(string path, ViewDef.ViewEventType eventType, SoundIdDef SoundId)
            : this(path, eventType, 0, 0, false, SoundId)
        {
        }

        /// <summary>
        /// (path, eventType, rangeMin, rangeMax, sound) without the absolute flag.
        /// </summary>
        public ComponentEventAttribute(string path, ViewDef.ViewEventType eventType, uint rangeMin, uint rangeMax,
                                       SoundIdDef SoundId) : this(path, eventType, rangeMin, rangeMax, false, SoundId)
        {
        }

        /// <summary>
        /// (path, eventType, useSound, sound): the sound plays only when useSound is true.
        /// </summary>
        public ComponentEventAttribute(string path, ViewDef.ViewEventType eventType, bool useSound, SoundIdDef soundId)
            : this(path, eventType, 0, 0, false, useSound ? soundId : SoundIdDef.None)
        {
        }

        /// <summary>
        /// (path, eventType, useSound: sound), the form the layout-group item events use.
        /// </summary>
        public ComponentEventAttribute(string path, ViewDef.ViewEventType eventType, SoundIdDef useSound,
                                       bool absolute = false) : this(path, eventType, 0, 0, absolute, useSound)
        {
        }

        /// <summary>
        /// (eventType, sound) without a path: the event of the view's own object ("/").
        /// </summary>
        public ComponentEventAttribute(ViewDef.ViewEventType eventType, SoundIdDef soundId)
            : this("/", eventType, 0, 0, false, soundId)
        {
        }

        /// <summary>
        /// Settable for the named form [ComponentEvent(Path = ..., EventType = ..., SoundId = ...)].
        /// </summary>
        public ViewDef.ViewEventType EventType
        {
            get => _eventType;
            set => _eventType = value;
        }

        public SoundIdDef SoundId
        {
            get => _audioCfgId;
            set => _audioCfgId = value;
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

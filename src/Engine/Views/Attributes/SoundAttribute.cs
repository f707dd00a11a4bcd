/*
 * Attaches sound config ids for opening and closing to a view class, with a delay for each. The
 * ids default to SoundIdDef.None and can come from the constructor or the named openAudioId and
 * closeAudioId properties; the delays, 0 by default, come only from the constructor. The getters
 * return the ids as ints.
 */
using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.Views.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class SoundAttribute : Attribute
    {
        private SoundIdDef _soundOnOpenCfgId;
        private SoundIdDef _soundOnCloseCfgId;
        private readonly float _soundOnOpenDelay;
        private readonly float _soundOnCloseDelay;

        /// <summary>
        /// [Sound(open)] plays a sound on open only; the named form sets openAudioId/closeAudioId.
        /// </summary>
        public SoundAttribute(SoundIdDef soundOnOpenCfgId = SoundIdDef.None,
                              SoundIdDef soundOnCloseCfgId = SoundIdDef.None, float soundOnOpenDelay = 0,
                              float soundOnCloseDelay = 0)
        {
            _soundOnOpenCfgId = soundOnOpenCfgId;
            _soundOnCloseCfgId = soundOnCloseCfgId;
            _soundOnOpenDelay = soundOnOpenDelay;
            _soundOnCloseDelay = soundOnCloseDelay;
        }

        /// <summary>
        /// Its setter lets the named form [Sound(openAudioId = ...)] replace the id the constructor
        /// set; closeAudioId below does the same for closing.
        /// </summary>
        public SoundIdDef openAudioId
        {
            get => _soundOnOpenCfgId;
            set => _soundOnOpenCfgId = value;
        }

        public SoundIdDef closeAudioId
        {
            get => _soundOnCloseCfgId;
            set => _soundOnCloseCfgId = value;
        }

        public int GetSoundConfigIdOnOpen()
        {
            return (int)_soundOnOpenCfgId;
        }

        public float GetDelayTimeOnOpen()
        {
            return _soundOnOpenDelay;
        }

        public int GetSoundConfigIdOnClose()
        {
            return (int)_soundOnCloseCfgId;
        }

        public float GetDelayTimeOnClose()
        {
            return _soundOnCloseDelay;
        }
    }
}

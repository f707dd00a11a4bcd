/*
 * Keeps the player's settings: the current language, the music, sound-effect and goods-collect
 * switches, and the community entries shown for the current language. OnActivate restores each
 * switch from player prefs through its change method, so the audio manager is muted or unmuted and
 * the value is written back and saved. The community list is built from the community config table
 * and filtered by record Id, depending on whether the language is Arabic. ChangeLanguage clears
 * and rebuilds that list before it dispatches the language-change event.
 */
using System.Collections.Generic;
using Game.Common;
using Hotfix.Engine;
using Game.Constant;
using GameApp = global::Game.GameApp;

namespace Hotfix.Game.Modules.Setting
{
    /// <summary>
    /// Read-only row for one community entry, copied from a config record; CommentLocalizeId holds
    /// the record's Comment value as passed in.
    /// </summary>
    public class CommunityContext
    {
        public readonly string IconPath;
        public readonly string CommentLocalizeId;
        public readonly string Link;

        public CommunityContext(string iconPath, string comment, string link)
        {
            IconPath = iconPath;
            CommentLocalizeId = comment;
            Link = link;
        }
    }

    public class SettingModule : Engine.Module.ModuleBase
    {
        private const string PrefKeyLanguage = "language";
        private const string PrefKeySound = "sound";
        private const string PrefKeySoundEffect = "sound_effect";
        private const string PrefKeyGoodsCollect = "goods_collect";

        private readonly List<CommunityContext> _communityList = new List<CommunityContext>();
        /// <summary>
        /// Set on activation from LanguageDef and replaced by ChangeLanguage; the record filters
        /// read this field while the list is built.
        /// </summary>
        private LanguageType _curLanguage;

        /// <summary>
        /// Cached copies of the switches; OnActivate overwrites these defaults from player prefs.
        /// </summary>
        private bool _soundOn = true;
        private bool _soundEffectOn = true;
        private bool _collectOn = false;

        protected override void OnActivate()
        {
            base.OnActivate();
            _curLanguage = LanguageDef.GetLanguage();
            // A missing pref counts as on for music and sound effects and as off for goods
            // collect; any stored value other than 1 counts as off.
            MusicChange(PlayerPrefsUtils.GetInt(PrefKeySound, 1) == 1);
            SoundChange(PlayerPrefsUtils.GetInt(PrefKeySoundEffect, 1) == 1);
            GoodsCollectChange(PlayerPrefsUtils.GetInt(PrefKeyGoodsCollect, 0) == 1);
            // Arabic keeps records with Id above 200 and every other language keeps Ids below 200,
            // so a record with Id exactly 200 matches neither branch and is never listed. For
            // example, Ids 101, 200 and 201 give [101] for a non-Arabic language and [201] for
            // Arabic.
            GameApp.Instance().GetConfigReader().TraverseAllRecord<XlsxConvert.Auto.CommunityConf.CommunityConf_Community_Record>(
                record =>
                {
                    switch (_curLanguage)
                    {
                        case LanguageType.Arabic:
                            if (record.Id > 200)
                            {
                                _communityList.Add(new CommunityContext(record.Icon, record.Comment, record.Link));
                            }

                            break;
                        default:
                            if (record.Id < 200)
                            {
                                _communityList.Add(new CommunityContext(record.Icon, record.Comment, record.Link));
                            }

                            break;
                    }
                });
        }

        public int GetCommunityCount()
        {
            return _communityList.Count;
        }

        public CommunityContext GetCommunity(int index)
        {
            // The index must be in 0..GetCommunityCount()-1, or List throws
            // ArgumentOutOfRangeException.
            return _communityList[index];
        }

        //语言切换
        public void ChangeLanguage(LanguageType language)
        {
            // The field is assigned before the traversal because the filter lambda reads the
            // field, not the parameter. The list is cleared first so entries for the old language
            // do not remain, and the event is dispatched last so listeners that read GetCommunity
            // see the rebuilt list.
            _curLanguage = language;
            PlayerPrefsUtils.SetInt("languagev1", (int)language);
            PlayerPrefsUtils.Save();
            GameApp.Instance().ChangeLanguage(_curLanguage);
            _communityList.Clear();
            GameApp.Instance().GetConfigReader().TraverseAllRecord<XlsxConvert.Auto.CommunityConf.CommunityConf_Community_Record>(
                record =>
                {
                    switch (_curLanguage)
                    {
                        case LanguageType.Arabic:
                            if (record.Id > 200)
                            {
                                _communityList.Add(new CommunityContext(record.Icon, record.Comment, record.Link));
                            }

                            break;
                        default:
                            if (record.Id < 200)
                            {
                                _communityList.Add(new CommunityContext(record.Icon, record.Comment, record.Link));
                            }

                            break;
                    }
                });
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GameLanguageChange);
        }

        public LanguageType GetCurrentLanguage()
        {
            return _curLanguage;
        }

        /// <summary>
        /// Caches the flag, applies it to the audio manager, then stores it as 1 or 0 and saves at
        /// once; IsSoundOn reports this flag.
        /// </summary>
        public void MusicChange(bool isOn)
        {
            _soundOn = isOn;
            if (isOn)
            {
                HotfixApp.Instance().GetAudioManager().UnMuteMusic();
            }
            else
            {
                HotfixApp.Instance().GetAudioManager().MuteMusic();
            }

            PlayerPrefsUtils.SetInt(PrefKeySound, isOn ? 1 : 0);
            PlayerPrefsUtils.Save();
        }

        public void SoundChange(bool isOn)
        {
            _soundEffectOn = isOn;
            if (isOn)
            {
                HotfixApp.Instance().GetAudioManager().UnMuteSound();
            }
            else
            {
                HotfixApp.Instance().GetAudioManager().MuteSound();
            }

            PlayerPrefsUtils.SetInt(PrefKeySoundEffect, isOn ? 1 : 0);
            PlayerPrefsUtils.Save();
        }

        /// <summary>
        /// The flag is only cached and stored; no audio or other system is told about it here.
        /// </summary>
        public void GoodsCollectChange(bool isOn)
        {
            _collectOn = isOn;
            PlayerPrefsUtils.SetInt(PrefKeyGoodsCollect, isOn ? 1 : 0);
            PlayerPrefsUtils.Save();
        }

        public bool IsSoundOn()
        {
            return _soundOn;
        }

        public bool IsSoundEffectOn()
        {
            return _soundEffectOn;
        }
        
        public bool IsGoodsCollectOn()
        {
            return _collectOn;
        }
    }
}

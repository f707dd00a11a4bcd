/*
 * Keeps one DailyAdData per advertise config record and resets them all when the server's daily
 * update stamp moves past the saved one. On EnterGame it rebuilds the list from config and loads
 * the saved update stamp. TryDailyUpdate compares that stamp with the server's, saves the newer
 * one and calls DailyUpdate. UpdateProgress records the watch time and adds progress to an
 * unfinished entry, and CheckWatchInterval uses that time to space watches apart.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Common;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Player;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.AdCon;

namespace Hotfix.Game.Modules.Ad
{
    public class DailyAdModule : ModuleBase
    {
        private const string PrefsKeyName = "DailyAdUpdateStamp";
        private PlayerModule _playerModule;
        private long _lastWatchStamp;
        private long _lastUpdateStamp;
        private readonly List<DailyAdData> _datas = new List<DailyAdData>();

        protected override void OnActivate()
        {
            base.OnActivate();
            _playerModule = GetModule<PlayerModule>();
        }

        [Event(EventIdDef.EnterGame)]
        public void OnEnterGame(IEvent e)
        {
            LoadAllDailyAdData();
            LoadLastUpdateStamp();
        }

        private void LoadLastUpdateStamp()
        {
            if (long.TryParse(PlayerPrefsUtils.GetString(PrefsKeyName, _playerModule.UID, "0"), out var stamp))
            {
                _lastUpdateStamp = stamp;
            }
        }

        private void SaveLastUpdateStamp()
        {
            PlayerPrefsUtils.SetString(PrefsKeyName, _playerModule.UID, _lastUpdateStamp.ToString());
            PlayerPrefsUtils.Save();
        }

        public void TryDailyUpdate()
        {
            var curStamp = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerUpdateStamp();
            // An equal or older server stamp means this reset already ran; the stored 0 lets any
            // positive stamp through, e.g. stored 0 and server 1700 resets once and stores 1700.
            if (_lastUpdateStamp >= curStamp)
            {
                return;
            }

            _lastUpdateStamp = curStamp;
            // The stamp is saved before resetting, so a second call with the same server stamp
            // returns early.
            SaveLastUpdateStamp();
            DailyUpdate();
        }

        private void LoadAllDailyAdData()
        {
            _datas.Clear();
            var configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();
            configReader.TraverseAllRecord((AdCon_Advertise_Record record) =>
            {
                _datas.Add(new DailyAdData(_playerModule.UID, record));
            });
        }

        public List<DailyAdData> GetSortedDailyAdData()
        {
            // Sorts the list in place: unfinished entries come first because false sorts before
            // true, then by ascending config id; the returned list is the module's own instance,
            // not a copy.
            _datas.Sort((x, y) =>
            {
                if (x.IsCompleted != y.IsCompleted)
                {
                    return x.IsCompleted.CompareTo(y.IsCompleted);
                }

                return x.Config.Id.CompareTo(y.Config.Id);
            });
            return _datas;
        }

        private DailyAdData GetDailyAdData(int id)
        {
            return _datas.FirstOrDefault(dailyAdData => dailyAdData.Config.Id == id);
        }

        public bool CheckWatchInterval()
        {
            // _lastWatchStamp is kept only in memory and starts at 0, so the first check after
            // startup compares against 0; e.g. a last watch at 1000 and setting 82 of 30 give
            // false at 1030 and true at 1031.
            var passTime = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp() - _lastWatchStamp;
            return passTime > FunctionUtils.GetIntValue(82);
        }

        public void UpdateProgress(int id, int count = 1)
        {
            // The watch time is recorded before the lookup, so an unknown or completed id still
            // restarts the interval.
            _lastWatchStamp = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var dailyAdData = GetDailyAdData(id);
            if (dailyAdData == null)
            {
                return;
            }

            // Completed entries get no further progress through this method.
            if (dailyAdData.IsCompleted)
            {
                return;
            }

            dailyAdData.AddProgress(count);
        }

        /// <summary>
        /// Public, so callers can force a reset without changing the saved update stamp.
        /// </summary>
        public void DailyUpdate()
        {
            foreach (var dailyAdData in _datas)
            {
                dailyAdData.ResetProgress();
            }

            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.AdProgressUpdated);
        }
    }
}

/*
 * Tracks one advertise config record's daily watch count, saved in PlayerPrefs under the player
 * UID and the record's id. The constructor parses the reward item string and loads the saved
 * count. AddProgress saves the new count and raises AdProgressUpdated, plus AdCompleted once the
 * count reaches the record's Frequency.
 */
using System.Collections.Generic;
using Game.Common;
using Hotfix.Game.Modules.Common.Utils;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.AdCon;
using Game.Constant;

namespace Hotfix.Game.Modules.Ad
{
    public class DailyAdData
    {
        private const string PrefsKeyName = "DailyAdData";
        private readonly string _uid;
        public int CompleteCount;
        public readonly int RewardGoodsId;
        public readonly int RewardCount;
        public readonly AdCon_Advertise_Record Config;

        /// <summary>
        /// With a Frequency of 0 or less, a fresh entry already counts as completed.
        /// </summary>
        public bool IsCompleted => CompleteCount >= Config.Frequency;

        public DailyAdData(string uid, AdCon_Advertise_Record config)
        {
            _uid = uid;
            CompleteCount = 0;
            Config = config;
            // Only the count and goods id of the reward string are kept; its type is discarded.
            RewardUtils.ParseItemString(config.Reward, out _, out RewardCount, out RewardGoodsId);
            LoadProgress();
        }

        public List<int> GetReward()
        {
            var list = new List<int>();
            // Yields the goods id RewardCount times, e.g. a count of 3 and id 50 give [50, 50,
            // 50]; a count of 0 or less gives an empty list.
            for (int i = 0; i < RewardCount; i++)
            {
                list.Add(RewardGoodsId);
            }

            return list;
        }

        private void LoadProgress()
        {
            CompleteCount = PlayerPrefsUtils.GetInt(PrefsKeyName, _uid, Config.Id.ToString());
        }

        private void SaveProgress()
        {
            PlayerPrefsUtils.SetInt(PrefsKeyName, _uid, Config.Id.ToString(), CompleteCount);
            PlayerPrefsUtils.Save();
        }

        public void AddProgress(int count)
        {
            CompleteCount += count;
            SaveProgress();
            var eventDispatcher = Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent(EventIdDef.AdProgressUpdated);
            // AdCompleted is raised on every call made while the count is at or above Frequency,
            // not only on the call that crosses it.
            if (IsCompleted)
            {
                eventDispatcher.DispatchEvent(EventIdDef.AdCompleted, this);
            }
        }

        /// <summary>
        /// Resets without dispatching; DailyAdModule raises a single AdProgressUpdated after
        /// resetting all entries.
        /// </summary>
        public void ResetProgress()
        {
            CompleteCount = 0;
            SaveProgress();
        }
    }
}

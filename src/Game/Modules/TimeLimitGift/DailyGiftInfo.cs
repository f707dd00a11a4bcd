/*
 * Tracks one daily gift for one user. The constructor copies the config record, reads the last
 * purchase stamp from PlayerPrefs under PurchaseTimeKey, the uid and GiftId, and parses the reward
 * string into RewardList. SavePurchaseTime updates the field and the stored copy together.
 * AvailableForPurchase adds a shared interval to that stamp and compares the sum with the game
 * server stamp.
 */
using System.Collections.Generic;
using System.Globalization;
using Game.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using XlsxConvert.Auto.PayConf;

namespace Hotfix.Game.Modules.TimeLimitGift
{
    public class DailyGiftInfo
    {
        private const string PurchaseTimeKey = "PurchaseTime";

        /// <summary>
        /// Read once and shared by every instance. It is added straight to the stored stamp, so
        /// both need the same unit.
        /// </summary>
        private static readonly int DailyGiftPurchaseInterval = FunctionUtils.GetIntValue(72);
        private readonly string _uid;
        private long _purchaseTime;
        public readonly int GiftId;
        public readonly PayConf_DailyGift_Record Config;
        public readonly List<Reward> RewardList = new List<Reward>();

        public DailyGiftInfo(string uid, PayConf_DailyGift_Record config) {
            _uid = uid;
            GiftId = config.GiftId;
            Config = config;
            _purchaseTime = LoadPurchaseTime();
            // Entries are split on '|' and fields on '_'. The second and third fields swap places,
            // so "1_5_100" becomes new Reward(1, 100, 5). An entry with fewer than three fields
            // throws.
            var rewards = config.Reward.Split('|');
            foreach (var r in rewards) {
                var s = r.Split('_');
                RewardList.Add(new Reward(int.Parse(s[0], CultureInfo.InvariantCulture), int.Parse(s[2], CultureInfo.InvariantCulture), int.Parse(s[1], CultureInfo.InvariantCulture)));
            }
        }

        private long LoadPurchaseTime() {
            // A missing key yields "0" and text that will not parse also gives 0, so a gift with
            // no saved stamp counts as never bought.
            if (long.TryParse(PlayerPrefsUtils.GetString(PurchaseTimeKey, _uid, GiftId.ToString(), "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out var t)) {
                return t;
            }

            return 0;
        }

        public void SavePurchaseTime(long stamp) {
            _purchaseTime = stamp;
            PlayerPrefsUtils.SetString(PurchaseTimeKey, _uid, GiftId.ToString(), stamp.ToString());
            PlayerPrefsUtils.Save();
        }

        public bool AvailableForPurchase() {
            var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            return _purchaseTime + DailyGiftPurchaseInterval <= now;
        }
    }
}

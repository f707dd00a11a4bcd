/*
 * Decides, for each kind of rewarded ad, whether the player may watch one now and how long until
 * the next one is allowed. Each type has an entry in AdvertisingDic with a value passed to the
 * player module's count lookup, a config id whose integer from FunctionUtils becomes the cooldown
 * added to server stamps, and the player-data keys for the remaining count and the last recovery
 * time. Every query calls PlayerModule.RecoveryAdCount before it reads the count.
 * PlayRewardAdFinish passes all four values to the player module after an ad has been watched.
 * CalculateSpeedUp separately maps a countdown to a speed-up amount taken from AdCon_Gear records.
 */
using System;
using System.Collections.Generic;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using XlsxConvert.Auto.AdCon;

namespace Hotfix.Common.Utils
{
    public static class AdvertisingUtils
    {
        /// <summary>
        /// Item1 goes to GetAdCount together with the count key. Item2 is resolved through
        /// FunctionUtils.GetIntValue into the cooldown. Item3 is the count key and Item4 the
        /// recovery-time key. For a type missing from this table, the methods below return false or
        /// 0, or do nothing.
        /// </summary>
        public static readonly Dictionary<AdvertisingType, Tuple<int, int, string, string>> AdvertisingDic =
            new Dictionary<AdvertisingType, Tuple<int, int, string, string>>
            {
                {AdvertisingType.BuildAd, new Tuple<int, int, string, string>(56, 57, "BuildAdCount", "BuildAdRecoveryTime")},
                {AdvertisingType.PowerAd, new Tuple<int, int, string, string>(59, 3, "PowerAdCount", "PowerAdRecoveryTime")},
                {AdvertisingType.ActivityPowerAd, new Tuple<int, int, string, string>(69, 70, "ActivityPowerAdCount", "ActivityPowerAdRecoveryTime")},
                {AdvertisingType.MaterialAd, new Tuple<int, int, string, string>(2014, 2015, "MaterialAdCount", "MaterialAdRecoveryTime")},
                {AdvertisingType.CastleAd, new Tuple<int, int, string, string>(2010, 2011, "CastleAdCount", "CastleAdRecoveryTime")},
                {AdvertisingType.ExhibitionAd, new Tuple<int, int, string, string>(2012, 2013, "ExhibitionAdCount", "ExhibitionAdRecoveryTime")},
                {AdvertisingType.ShopAd, new Tuple<int, int, string, string>(2016, 2017, "ShopAdCount", "ShopAdRecoveryTime")},
                {AdvertisingType.BottleAd, new Tuple<int, int, string, string>(83, 77, "BottleAdCount", "BottleAdRecoveryTime")}
            };

        public const string AdRecordDay = "AdRecordDay";

        public static bool CanShowAdvertising(AdvertisingType advertisingType, string playerUid)
        {
            if (!AdvertisingDic.TryGetValue(advertisingType, out var tuple))
            {
                return false;
            }

            var playerModule = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<Game.Modules.Player.PlayerModule>();
            playerModule.RecoveryAdCount();
            // A count of zero or below blocks the ad whatever the cooldown says.
            if (playerModule.GetAdCount(tuple.Item3, tuple.Item1) <= 0)
            {
                return false;
            }

            var intValue = FunctionUtils.GetIntValue(tuple.Item2);
            var nowTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();

            // An unparsable stored time is treated as exactly one cooldown ago, so nextTime +
            // intValue equals nowTime and the check below passes.
            if (!long.TryParse(playerModule.GetAdRecoverTime(tuple.Item4), out var nextTime))
            {
                nextTime = nowTime - intValue;
            }

            // Example: cooldown 300 and stored time 1000; at now 1200 this is 1300 <= 1200, false;
            // from now 1300 on it is true.
            return nextTime + intValue <= nowTime;
        }

        public static void PlayRewardAdFinish(AdvertisingType advertisingType, string playerUid)
        {
            if (!AdvertisingDic.TryGetValue(advertisingType, out var tuple))
            {
                return;
            }

            var playerModule = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<Game.Modules.Player.PlayerModule>();
            playerModule.PlayRewardAdFinish(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);
        }

        public static bool TryGetShowAdvertisingNextTime(AdvertisingType advertisingType, string playerUid, out long nextTime)
        {
            if (!AdvertisingDic.TryGetValue(advertisingType, out var tuple))
            {
                nextTime = 0;
                return false;
            }

            var nowTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var nowDateTime = DateTimeUtils.TimeStampToDateTime(nowTime);
            var playerModule = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<Game.Modules.Player.PlayerModule>();
            playerModule.RecoveryAdCount();
            if (playerModule.GetAdCount(tuple.Item3, tuple.Item1) <= 0)
            {
                // With the count used up, the next chance is the start of the following day, but
                // only if the stored ad day equals today's day of the month; otherwise nextTime is
                // 0 and false is returned. Only Day is compared, not the month or year.
                var today = playerModule.GetAdDay() == nowDateTime.Day;
                nextTime = today ? DateTimeUtils.DateTimeToTimeStamp(nowDateTime.AddDays(1d).Date) : 0;
                return today;
            }

            var intValue = FunctionUtils.GetIntValue(tuple.Item2);

            // An unparsable stored time counts as starting now, so the result is now plus the full
            // cooldown.
            if (!long.TryParse(playerModule.GetAdRecoverTime(tuple.Item4), out var beginTime))
            {
                beginTime = nowTime;
            }

            // A stored 0 is also replaced by now. Example: stored 1000 with cooldown 300 gives
            // 1300.
            nextTime = (beginTime == 0 ? nowTime : beginTime) + intValue;

            return true;
        }

        public static bool TryGetShowAdvertisingLeftTime(AdvertisingType advertisingType, string playerUid, out long leftTime)
        {
            if (!AdvertisingDic.TryGetValue(advertisingType, out var tuple))
            {
                leftTime = 0;
                return false;
            }

            var nowTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var nowDateTime = DateTimeUtils.TimeStampToDateTime(nowTime);
            var playerModule = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<Game.Modules.Player.PlayerModule>();
            playerModule.RecoveryAdCount();
            if (playerModule.GetAdCount(tuple.Item3, tuple.Item1) <= 0)
            {
                // With the count used up, the wait is the time left until the start of the day
                // after nowDateTime, clamped at 0; unlike TryGetShowAdvertisingNextTime there is
                // no ad-day check here.
                leftTime = DateTimeUtils.DateTimeToTimeStamp(nowDateTime.AddDays(1d).Date) - nowTime;
                leftTime = leftTime < 0 ? 0 : leftTime;
                return true;
            }

            var intValue = FunctionUtils.GetIntValue(tuple.Item2);

            // An unparsable stored time counts as now, so the full cooldown remains.
            if (!long.TryParse(playerModule.GetAdRecoverTime(tuple.Item4), out var beginTime))
            {
                beginTime = nowTime;
            }

            // Here a stored 0 stays 0, so the sum becomes cooldown minus the current stamp and
            // clamps to 0 for any stamp larger than the cooldown. Example: stored 1000, cooldown
            // 300, now 1200 gives 100.
            leftTime = (beginTime == 0 ? 0 : beginTime) + intValue - nowTime;
            leftTime = leftTime < 0 ? 0 : leftTime;

            return true;
        }
        
        /// <summary>
        /// Returns Accelerate * 60 of the first AdCon_Gear record, in the config reader's traversal
        /// order, whose Remaining * 60 is below countdownTime, or 0 if none matches. Example:
        /// countdown 400 with records of Remaining 10 then 5: 400 &gt; 600 fails and 400 &gt; 300
        /// matches, so the second record's Accelerate * 60 is returned.
        /// </summary>
        public static int CalculateSpeedUp(long countdownTime)
            {
            var configManager = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader();
            AdCon_Gear_Record target = null;
            configManager.TraverseAllRecord<AdCon_Gear_Record>((record) =>
            {
                // The null check keeps the first match; later matching records are still visited
                // but ignored, so record order decides the result.
                if (target == null && countdownTime > record.Remaining * 60)
                {
                    target = record;
                }
            });
            return target?.Accelerate * 60 ?? 0;
        }
    }
}

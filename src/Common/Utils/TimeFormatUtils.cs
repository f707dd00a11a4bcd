/*
 * Turns a duration in seconds into display strings: colon-separated clock forms, with or without a
 * TimeSpan format, and localized day/hour/minute/second text built from the ID_TIME_* strings.
 */
using System;
using Hotfix.Game;

namespace Hotfix.Common.Utils
{
    public static class TimeFormatUtils
    {
        public static string TimeStampFormat(long stamp)
        {
            // Backslashes escape the colons, which TimeSpan custom format strings require.
            const string S20 = "hh\\:mm\\:ss";
            const string S21 = "mm\\:ss";
            //小于60分钟 使用格式化为分:秒
            //大于60分钟 使用格式化为小时:分:秒
            string formatStr = stamp >= 3600 ? S20 : S21;
            return TimeStampFormat(stamp, formatStr);
        }

        public static string TimeStampFormat(long timestamp, string format)
        {
            // The seconds are wrapped in a TimeSpan, so 3725 seconds with the hour format gives
            // "01:02:05".
            var formatTimestamp = TimeSpan.FromSeconds(timestamp);
            return formatTimestamp.ToString(format);
        }

        public static string TimeStampFormatCommon(this long stamp)
        {
            // Hours are not capped at a day: 90000 seconds gives "25:00:00", and 3725 gives
            // "01:02:05".
            return TimeFormat(stamp / 3600) + ":" + TimeFormat(stamp % 3600 / 60) + ":" + TimeFormat(stamp % 3600 % 60);
        }

        private static string TimeFormat(long num)
        {
            // Pads values below 10 with one leading zero, so 5 becomes "05".
            if (num >= 10)
                return num.ToString();
            return "0" + num.ToString();
        }

        public static string TimeStampFormatNormal(long stamp)
        {
            var timeUnitDay = LocalizationUtils.GetLocalizedText("ID_TIME_DAY");
            var timeUnitHour = LocalizationUtils.GetLocalizedText("ID_TIME_HOUR");
            var timeUnitMinute = LocalizationUtils.GetLocalizedText("ID_TIME_MINUTE");
            var timeUnitSecond = LocalizationUtils.GetLocalizedText("ID_TIME_SECOND");
            // Splits the total into days, hours, minutes and seconds, so 90061 becomes 1, 1, 1 and
            // 1.
            var day = stamp / 86400;
            var hour = (stamp % 86400) / 3600;
            var minute = (stamp % 86400 % 3600) / 60;
            var second = (stamp % 86400 % 3600 % 60);
            // Two units are shown, chosen by size. At least a day shows days and hours, under an
            // hour shows minutes and seconds, and anything else shows hours and minutes, so 3725
            // gives 1 hour then 2 minutes.
            if (day > 0)
            {
                return string.Format("{0}", day) + timeUnitDay + string.Format("{0}", hour) + timeUnitHour;
            }
            if (hour <= 0)
            {
                return string.Format("{0}", minute) + timeUnitMinute + string.Format("{0}", second) + timeUnitSecond;
            }
            return string.Format("{0}", hour) + timeUnitHour + string.Format("{0}", minute) + timeUnitMinute;
        }
        
        /// <summary>
        /// 格式化时间 返回天或者小时:分钟:秒(如果不足一天的话)
        /// </summary>
        /// <param name="stamp"></param>
        /// <returns></returns>
        public static string TimeStampFormatNormal2(long stamp)
        {
            var timeUnitDay = LocalizationUtils.GetLocalizedText("ID_TIME_DAY");
            var timeUnitHour = LocalizationUtils.GetLocalizedText("ID_TIME_HOUR");
            
            var day = stamp / 86400;
            var hour = (stamp % 86400) / 3600;
            var minute = (stamp % 86400 % 3600) / 60;
            var second = (stamp % 86400 % 3600 % 60);
            // From one day up it matches TimeStampFormatNormal; below that it gives zero-padded
            // hh:mm:ss, so 3725 becomes "01:02:05".
            if (day >= 1)
            {
                return string.Format("{0}", day) + timeUnitDay + string.Format("{0}", hour) + timeUnitHour;
            }
            else
            {
                var str1 = string.Format("{0:D2}", hour);
                var str2 = string.Format("{0:D2}", minute);
                var str3 = string.Format("{0:D2}", second);
                return str1 + ":" + str2 + ":" + str3;
            }
        }
    }
}

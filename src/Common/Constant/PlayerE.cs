namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Property keys of the player entity: the numbers of EntityDef.PlayerPropertyType.
    /// </summary>
    public static class PlayerE
    {
        /// <summary>
        /// These are const, so the enum numbers are compiled into callers; a change to the enum
        /// needs the callers rebuilt.
        /// </summary>
        public const int Uid = (int)EntityDef.PlayerPropertyType.UID;
        public const int Gold = (int)EntityDef.PlayerPropertyType.Gold;
        public const int Diamond = (int)EntityDef.PlayerPropertyType.Diamond;
        /// <summary>
        /// AdWatchTimes and AdWatchTimesV2 come from PlayAdCount and PlayAdCountV2, whose names
        /// differ.
        /// </summary>
        public const int AdWatchTimes = (int)EntityDef.PlayerPropertyType.PlayAdCount;
        public const int NoAdsExpireTime = (int)EntityDef.PlayerPropertyType.NoAdsExpireTime;
        public const int AdRevenue = (int)EntityDef.PlayerPropertyType.AdRevenue;
        public const int AdWatchTimesV2 = (int)EntityDef.PlayerPropertyType.PlayAdCountV2;
        public const int RegTime = (int)EntityDef.PlayerPropertyType.RegTime;
    }
}

/*
 * Player property keys 1 to 8; the explicit values from PlayAdCount on match what implicit
 * numbering would give.
 */
namespace Hotfix.Common.Constant
{
    public static partial class EntityDef
    {
    public enum PlayerPropertyType
    {
        UID = 1,
        
        /// <summary>
        /// Implicitly 2, and Diamond is 3.
        /// </summary>
        Gold,
        
        Diamond,
        
        // 今日已看广告次数
        PlayAdCount = 4,
        
        // 无限体力免广告过期时间
        NoAdsExpireTime = 5,
        
        // 广告收益值(USD)
        AdRevenue = 6,
        
        // 今日PublisherId以及12中之一的广告类型已看次数
        PlayAdCountV2 = 7,
        
        RegTime = 8
    }
    }
}

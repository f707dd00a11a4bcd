namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Reward state of an activity castle, stored under EntityAttributeKey.EntityState.
    /// </summary>
    public enum ActivityCastleState
    {
        ActivityCastleNoRewarded = 0,
        ActivityCastleRewarded = 1,
    }
}

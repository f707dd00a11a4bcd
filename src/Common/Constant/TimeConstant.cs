namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Milliseconds of a second, for UniTask.Delay.
    /// </summary>
    public static class TimeConstant
    {
        public const int Second = 1000;
    }
}

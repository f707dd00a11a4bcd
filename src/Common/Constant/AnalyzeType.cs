namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config id of the seconds an activity building's work takes when stopped.
    /// </summary>
    public static class AnalyzeType
    {
        public const int StopWorkConsumeTime = 3008;
    }
}

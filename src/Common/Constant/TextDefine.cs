namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Localization ids.
    /// </summary>
    public static class TextDefine
    {
        public const string ID_200096 = "ID_200096";
    }
}

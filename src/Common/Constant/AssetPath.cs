namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Roots of asset paths; a view's prefab path is UIViewPath + "Mail/Prefabs/MailPanel.prefab".
    /// </summary>
    public static class AssetPath
    {
        public const string UIViewPath = "Assets/Bundles/UI/UIView/";
    }
}

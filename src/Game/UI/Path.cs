namespace Hotfix.Game.UI
{
    /// <summary>
    /// Path roots for view bindings, joined with "+": Path.SafeArea + "ImageBG/ButtonClose",
    /// Path.ExhibitionUITable + "ExhibitionProductDialog.prefab". Instance is the view's own object.
    /// </summary>
    public static class Path
    {
        public const string Instance = "/";
        public const string SafeArea = "SafeArea/";
        public const string EffectUITable = "Assets/Bundles/UI/UIView/Effect/Prefabs/";
        public const string ExhibitionUITable = "Assets/Bundles/UI/UIView/Exhibition/Prefabs/";
    }
}

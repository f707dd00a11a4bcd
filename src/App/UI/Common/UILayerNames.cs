namespace Game.UI.Common
{
    /// <summary>
    /// Names of the UI levels (the canvases the UI manager maps), for [UIView(...)].
    /// </summary>
    public static class UILayerNames
    {
        public const string DialogLayer = "Dialog";
    }
}

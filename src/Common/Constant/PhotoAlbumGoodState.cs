namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Album state of a goods (PhotoAlbumModule.State numbers): UnLock is a collected goods.
    /// </summary>
    public enum PhotoAlbumGoodState
    {
        UnLock = 0,
        Available = 1,
        Locked = 2,
    }
}

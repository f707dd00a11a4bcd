namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Album state of a goods (PhotoAlbumModule.State numbers): a recommended goods is one not yet
    /// unlocked.
    /// </summary>
    public enum PhotoAlbumState
    {
        Received = 0,
        Available = 1,
        Recommend = 2,
    }
}

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Album state of a goods (PhotoAlbumModule.State numbers): not owned is not yet unlocked.
    /// </summary>
    public enum PhotoAlbumItemState
    {
        StateOwned = 0,
        StateAvailable = 1,
        StateNotOwned = 2,
    }
}

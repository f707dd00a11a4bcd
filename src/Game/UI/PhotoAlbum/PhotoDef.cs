namespace Hotfix.Game.UI.PhotoAlbum
{
    /// <summary>
    /// Photo album definitions.
    /// </summary>
    public static class PhotoDef
    {
        /// <summary>
        /// Shown state of a character, cast to int: none (hidden), a question mark, or normal.
        /// </summary>
        public enum CharacterState
        {
            None = 0,
            HasQuestion = 1,
            Normal = 2,
        }
    }
}

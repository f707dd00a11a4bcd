/*
 * Records an id's state change as its previous and current int states.
 */
namespace Hotfix.Game.Modules.PhotoAlbum
{
    public struct StateChangeContext
    {
        public int Id;
        public int BeforeState;
        public int CurrentState;
    }
}

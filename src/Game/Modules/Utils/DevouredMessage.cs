/*
 * Carries two read-only entity ids, a castle's and a devoured one's, fixed at construction and
 * never changed afterwards.
 */
namespace Hotfix.Game.Modules.Utils
{
    public class DevouredMessage
    {
        public readonly ulong CastleEntityId;
        public readonly ulong DevouredEntityId;

        public DevouredMessage(ulong castleEntityId, ulong devouredEntityId)
        {
            CastleEntityId = castleEntityId;
            DevouredEntityId = devouredEntityId;
        }
    }
}

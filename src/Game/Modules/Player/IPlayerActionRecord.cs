/*
 * Player action record contract: an action type, a ulong index, and serialization to an Action
 * from Clientproto.
 */
using Clientproto;

namespace Hotfix.Game.Modules.Player
{
    public interface IPlayerActionRecord
    {
        Hotfix.Common.Constant.PlayerActionType GetActionType();
        ulong GetActionIndex();
        Action Serialize();
    }
}

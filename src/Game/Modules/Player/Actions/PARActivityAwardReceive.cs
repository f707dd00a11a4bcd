/*
 * Records the receipt of an activity award and, on serialization, writes a new CommActRecv entry
 * into the server action holding ActId and the Bubble object. Reset zeroes ActId and sets Bubble
 * to null, so a record serialized after Reset passes null unless Bubble is reassigned first.
 */
using Clientproto;
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Player.Actions
{
    public class PARActivityAwardReceive : PlayerActionRecord
    {
        public int ActId;
        public Clientproto.Bubble Bubble = new Clientproto.Bubble();
        
        public override PlayerActionType GetActionType()
        {
            return PlayerActionType.ActivityAwardReceive;
        }

        public override void Reset()
        {
            ActId = 0;
            Bubble = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.CommActRecv = new ActionCommActRecv();
            serverActionData.CommActRecv.ActId = ActId;
            serverActionData.CommActRecv.Bubble = Bubble;
        }
    }
}

/*
 * Records claiming a grow-fund reward tied to a pay order; serialization builds the PayRecvReward
 * action from OrderId, inherited from PARPayOrderBase, and a GrowFund entry carrying GiftId.
 */
using Clientproto;
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Player.Actions
{
    public class PARGrowFundReceived : PARPayOrderBase
    {
        public int GiftId;
        
        public override PlayerActionType GetActionType()
        {
            return PlayerActionType.PayGrowFundRewardReceive;
        }

        public override void Reset()
        {
            // Only GiftId is cleared; the inherited OrderId keeps whatever value it had.
            GiftId = 0;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.PayRecvReward = new ActionPayRecvReward()
            {
                OrderId = OrderId,
                GrowFund = new PayGrowFundReward()
                {
                    GiftId = GiftId
                }
            };
        }
    }
}

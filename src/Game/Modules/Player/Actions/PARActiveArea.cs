/*
 * Records a player action that activates an area and, when serialized, fills the ActiveArea part
 * of the server action with the area id and a resource change keyed by 9, putting KeyCost in the
 * sub-resource map and KeyTotal in the resource map.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Player.Actions
{
    public class PARActiveArea : PlayerActionRecord
    {
        public int AreaId;
        public int KeyCost;
        public int KeyTotal;
        
        public override PlayerActionType GetActionType()
        {
            return PlayerActionType.ActiveArea;
        }

        public override void Reset()
        {
        }

        protected override void OnSerialize(ref Clientproto.Action serverActionData)
        {
            serverActionData.ActiveArea = new Clientproto.ActionActiveArea
            {
                AreaId = AreaId,
                ResourceData = new Clientproto.ResourceChangeInAction
                {
                    SubResources ={ { 9, KeyCost } },
                    Resources ={ { 9, KeyTotal } }
                }
            };
        }
    }
}

/*
 * Holds an entity id and an initial GoodsViewState, set once in the constructor and read-only
 * afterwards.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base;
using Hotfix.Game.Entities;

namespace Hotfix.Game.Objects.Goods
{
    public class GoodsViewContext
    {
        public readonly ulong EntityId;
        public readonly GoodsViewState InitState;

        public GoodsViewContext(ulong entityId, GoodsViewState initState)
        {
            EntityId = entityId;
            InitState = initState;
        }
    }
}

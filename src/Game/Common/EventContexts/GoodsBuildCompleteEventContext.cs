/*
 * Event payload linking the previous goods id to the newly built goods entity id.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Common.EventContexts
{
    public class GoodsBuildCompleteEventContext
    {
        public int PrevGoodsId;
        public ulong NewGoodsEntityId;
    }
}

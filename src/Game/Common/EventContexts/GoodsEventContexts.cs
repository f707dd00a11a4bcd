/*
 * Payloads for goods events: resources collected from one goods entity, and the entity ids that go
 * into and come out of a merge.
 */
using System.Collections.Generic;
using Hotfix.Common.Constant;
using Hotfix.Game.Scenes.Board;

namespace Hotfix.Game.Common.EventContexts
{
    /**
     * 产出体力的事件参数
     */
    public class GoodsResourcesCollectedEventContext
    {
        public ulong GoodsEntityId;
        public List<ResourcesContext> ResourcesContext = new List<ResourcesContext>();
    }

    public class GoodsMergedEventContext
    {
        /// <summary>
        /// Both lists start empty and are readonly, so fillers add to them rather than replacing
        /// them.
        /// </summary>
        public readonly List<ulong> FromEntities =  new List<ulong>();
        public readonly List<ulong> ToEntities = new List<ulong>();
    }
}

/*
 * Trigger argument holding an unsigned 64-bit entity id that defaults to 0. ToString prints it in
 * braces.
 */
using System;

namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    //添加物品动画
    public class UTAPlayAddGoodsAnimation : UniversalTriggerArgs
    {
        public UInt64 EntityId;

        public UTAPlayAddGoodsAnimation(UInt64 entityId = 0) {
            EntityId = entityId;
        }

        public override string ToString() {
            return $"{{ entityId: {EntityId} }}";
        }
    }
}

/*
 * Trigger result carrying the unsigned 64-bit id of the entity for the add-goods animation.
 */
using System;

namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRPlayAddGoodsAnimation : UniversalTriggerResult
    {
        public UInt64 EntityId;

        public override string ToString() {
            return $"EntityId: {EntityId}";
        }
    }
}

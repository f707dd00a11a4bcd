/*
 * Fires when a hero attribute levels up and reports the old and new level. It filters by attribute
 * type and by the level reached, and either filter can be left as 0 to accept any value. It is
 * registered under TriggerTypeDef.CookingLevelUp.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 英雄属性升级
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.CookingLevelUp)]
    public class UTHeroAttributePropertyLevelUp : UniversalTrigger<UTAHeroAttributePropertyLevelUp,
        UTRHeroAttributePropertyLevelUp>
    {
        public UTHeroAttributePropertyLevelUp(UTAHeroAttributePropertyLevelUp args, UniversalTriggerHandler handler) :
            base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Subscribes only to HeroAttributeLevelUp.
            yield return EventIdDef.HeroAttributeLevelUp;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRHeroAttributePropertyLevelUp result)
        {
            // This is an unboxing cast, so the context must be a boxed (int, int, int) tuple
            // ordered as attribute type, new level, old level; anything else throws.
            var (propertyType, level, oldLevel) = ((int, int, int)) e.GetContext();
            
            if (GetTypedArgs().HeroPropertyType != 0
                && GetTypedArgs().HeroPropertyType != propertyType)
            {
                result = null;
                return false;
            }

            // The level filter compares the new level, not the old one. For example, arguments
            // (type 0, level 3) with event (2, 3, 2) pass both checks and yield old level 2 and
            // new level 3.
            if (GetTypedArgs().PropertyLevel != 0
                && GetTypedArgs().PropertyLevel != level)
            {
                result = null;
                return false;
            }

            // The attribute type is used only for filtering and is not copied into the result.
            result = new UTRHeroAttributePropertyLevelUp()
            {
                PropertyOldLevel = oldLevel,
                PropertyLevel = level
            };

           return true;
        }
    }
}

/*
 * Supplies the badge tree base builder with one child badge for each of scene ids 1 and 2 under
 * the parent "GotoListItem". Each child carries its scene id as UserData and uses
 * BadgeGotoListItemTrigger. No interest events are returned.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Badge.Triggers;

namespace Hotfix.Game.Modules.Badge.TreeBuilders
{
    public class BTGotoTabBuilder : BadgeTreeBuilder_Depth1
    {
        public BTGotoTabBuilder(BadgeTree tree) : base(tree)
        {
        }

        /// <summary>
        /// A fixed list, so another scene's entry needs its id added here.
        /// </summary>
        private static readonly List<int> SceneIds = new List<int>() {1, 2,};

        protected override EventIdDef[] GetInterestEvents()
        {
            return Array.Empty<EventIdDef>();
        }

        /// <summary>
        /// Lazily yields one context per scene; each badge id comes from BadgeUtils.CombineBadgeId
        /// with the parent prefix and the scene id.
        /// </summary>
        protected override IEnumerable<BadgeBuilderContext> GetBadgeContexts()
        {
            foreach (var sceneId in SceneIds)
            {
                var badgeId = BadgeUtils.CombineBadgeId("GotoListItem", sceneId);
                var context = new BadgeBuilderContext()
                {
                    BadgeId = badgeId,
                    UserData = sceneId,
                };
                yield return context;
            }
        }

        protected override string GetParentBadgeId()
        {
            return "GotoListItem";
        }

        protected override Type GetBadgeTriggerType()
        {
            return typeof(BadgeGotoListItemTrigger);
        }
    }
}

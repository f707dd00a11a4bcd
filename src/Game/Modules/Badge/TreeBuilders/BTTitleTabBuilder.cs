/*
 * Supplies the badge tree base builder with one child badge per title from TitleModule under the
 * parent "TitleListItem". Each child carries its title as UserData and uses
 * BadgeTitleListItemTrigger. No interest events are returned.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Badge.Triggers;
using Hotfix.Game.Modules.ViceIsland;

namespace Hotfix.Game.Modules.Badge.TreeBuilders
{
    public class BTTitleTabBuilder : BadgeTreeBuilder_Depth1
    {
        public BTTitleTabBuilder(BadgeTree tree) : base(tree)
        {
        }

        protected override EventIdDef[] GetInterestEvents()
        {
            return Array.Empty<EventIdDef>();
        }

        /// <summary>
        /// As an iterator, this fetches TitleModule and its titles only when the result is
        /// enumerated, and each enumeration asks TitleModule again.
        /// </summary>
        protected override IEnumerable<BadgeBuilderContext> GetBadgeContexts()
        {
            var titleModule = GetModule<TitleModule>();
            var titles = titleModule.GetAllTitles();
            foreach (var title in titles)
            {
                // Badge ids combine the parent prefix with each title, so every title gets its own
                // child id.
                var badgeId = BadgeUtils.CombineBadgeId("TitleListItem", title);
                var context = new BadgeBuilderContext()
                {
                    BadgeId = badgeId,
                    UserData = title,
                };
                yield return context;
            }
        }

        protected override string GetParentBadgeId()
        {
            return "TitleListItem";
        }

        protected override Type GetBadgeTriggerType()
        {
            return typeof(BadgeTitleListItemTrigger);
        }
    }
}

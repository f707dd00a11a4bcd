/*
 * Gives BadgeTreeBuilder_Depth1 the pieces for one child badge per loaded activity under
 * ActivityWindow: the parent ID, the trigger type BadgeActivityWindowTrigger, ActivityDataLoaded
 * as the event of interest, and one context per activity.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Activity;
using Hotfix.Common.Utils;

namespace Hotfix.Game.Modules.Badge.TreeBuilders
{
	public class BTActivityWindowBuilder : BadgeTreeBuilder_Depth1
	{
		public BTActivityWindowBuilder(BadgeTree tree) : base(tree)
		{
		}

		protected override EventIdDef[] GetInterestEvents()
		{
			return new EventIdDef[]
			{
				EventIdDef.ActivityDataLoaded
			};
		}

		protected override IEnumerable<BadgeBuilderContext> GetBadgeContexts()
		{
			var actModule = GetModule<ActivityModule>();
			// When activity data is not loaded yet, no badges are produced.
			if (actModule.ActDic == null)
			{
				yield break;
			}

			foreach (var activity in actModule.ActDic)
			{
				var activityId = activity.Value.ActivityId;
				// The child ID combines the parent ID with the activity ID. UserData carries the
				// activity ID, which BadgeActivityWindowTrigger reads back from its context as an
				// int.
				var badgeID = BadgeUtils.CombineBadgeId(BadgeIdDef.ActivityWindow, activityId);
				var context = new BadgeBuilderContext()
				{
					BadgeId  = badgeID,
					UserData = activityId
				};
				yield return context;
			}
		}

		protected override string GetParentBadgeId()
		{
			return BadgeIdDef.ActivityWindow;
		}

		protected override System.Type GetBadgeTriggerType()
		{
			return typeof(Triggers.BadgeActivityWindowTrigger);
		}
	}
}

/*
 * Sets its badge to 1 while ActivityModule.CheckCouldReceiver is true for the activity in its
 * context, and to 0 otherwise. UpdateActivityProgress is its only declared event.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Game.Modules.Activity;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeActivityWindowTrigger : BadgeTrigger
	{
		private readonly int _activityId;

		public BadgeActivityWindowTrigger(BadgeTreeNode node, object context) : base(node, context)
		{
			// The context must be a boxed int activity ID; any other type throws here.
			_activityId = (int)context;
		}

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.UpdateActivityProgress,
				};
		}

		protected override int GetValue()
		{
			if(!GetModule<ActivityModule>().CheckCouldReceiver(_activityId))
			{
				return 0;
			}
			return 1;
		}

		protected override object GetCustomValue()
		{
			return null;
		}
	}
}

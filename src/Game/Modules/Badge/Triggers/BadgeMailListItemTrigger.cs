/*
 * Uses the unread mail count as the badge value, with MailStateChange as its only declared event.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Game.Modules.Mail;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeMailListItemTrigger : BadgeTrigger
	{
		public BadgeMailListItemTrigger(BadgeTreeNode node, object context) : base(node, context) { }

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.MailStateChange,
				};
		}

		protected override int GetValue()
		{
			// The second output of GetSaveMailListState is discarded.
			GetModule<MailModule>().GetSaveMailListState(out var unreadNum, out _);
			return unreadNum;
		}

		protected override object GetCustomValue()
		{
			return null;
		}
	}
}

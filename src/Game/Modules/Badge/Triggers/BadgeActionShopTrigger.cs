/*
 * Reports the manual shop's free gift count as the badge value. Four events are declared, and
 * GetCustomValue supplies nothing.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Game.Modules.ManualShop;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeActionShopTrigger : BadgeTrigger
	{
		public BadgeActionShopTrigger(BadgeTreeNode node, object context) : base(node, context) { }

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.ManualShopInfoChange,
					EventIdDef.ManualShopUpdated,
					EventIdDef.AfterEnterScene,
					EventIdDef.ShowGuideArrowTips,
				};
		}

		protected override int GetValue()
		{
			// The count is used as-is, so several free gifts add several to parent totals.
			return GetModule<ManualShopModule>().GetFreeGiftNum();
		}

		protected override object GetCustomValue()
		{
			return null;
		}
	}
}

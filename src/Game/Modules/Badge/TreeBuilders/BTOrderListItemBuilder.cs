/*
 * Supplies one child badge per order under OrderListItem to BadgeTreeBuilder_Depth1, each driven
 * by BadgeOrderListItemTrigger. The declared events cover orders loading, changing state and being
 * placed.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Order;
using Hotfix.Common.Utils;

namespace Hotfix.Game.Modules.Badge.TreeBuilders
{
	public class BTOrderListItemBuilder : BadgeTreeBuilder_Depth1
	{
		public BTOrderListItemBuilder(BadgeTree tree) : base(tree)
		{
		}

		protected override EventIdDef[] GetInterestEvents()
		{
			return new EventIdDef[]
			{
				EventIdDef.OrderLoadSuccess,
				EventIdDef.OrderStateChanged,
				EventIdDef.PlaceOrderSuccess,
			};
		}

		protected override IEnumerable<BadgeBuilderContext> GetBadgeContexts()
		{
			var orderModule = GetModule<OrderModule>();
			var orderIds = orderModule.GetAllOrderIds();
			foreach (var orderId in orderIds)
			{
				// The child ID combines the parent ID with the order ID. UserData carries that ID,
				// which BadgeOrderListItemTrigger casts back to int.
				var badgeId = BadgeUtils.CombineBadgeId(BadgeIdDef.OrderListItem, orderId);
				var context = new BadgeBuilderContext()
				{
					BadgeId  = badgeId,
					UserData = orderId
				};
				yield return context;
			}
		}

		protected override string GetParentBadgeId()
		{
			return BadgeIdDef.OrderListItem;
		}

		protected override System.Type GetBadgeTriggerType()
		{
			return typeof(Triggers.BadgeOrderListItemTrigger);
		}
	}
}

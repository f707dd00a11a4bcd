/*
 * Shows 1 for the order in its context when the order has a recipe and OrderModule says it can be
 * cooked, and 0 otherwise.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Game.Modules.Order;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeOrderListItemTrigger : BadgeTrigger
	{
		private readonly int _orderId;
		public BadgeOrderListItemTrigger(BadgeTreeNode node, object context) : base(node, context)
		{
			// The context must be a boxed int order ID.
			_orderId = (int)context;
		}

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new[]
			{
				EventIdDef.AfterEnterScene,
				EventIdDef.OrderStateChanged,
				EventIdDef.PlaceOrderSuccess,
				EventIdDef.OrderMaterialRefresh,
			};
		}

		protected override int GetValue()
		{
			var orderModule = GetModule<OrderModule>();

			var order = orderModule.GetOrderById(_orderId);
			// A Recipe of 0 returns 0 before IsCanCooking is asked.
			if (order.Recipe == 0)
			{
				return 0;
			}

			if (!orderModule.IsCanCooking(_orderId))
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

/*
 * Reports the free gifts of one shop type in whichever scene is current, with ShopInfoChange as
 * its only declared event.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeShopTabTrigger : BadgeTrigger
	{
		private readonly ShopType _shopType;
		public BadgeShopTabTrigger(BadgeTreeNode node, object context) : base(node, context)
		{
			_shopType = (ShopType)context;
		}

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.ShopInfoChange,
				};
		}

		protected override int GetValue()
		{
			var shopModule = GetModule<ShopModule>();
			// The scene is read at each evaluation, not taken from the badge ID the builder made.
			// A scene whose main-shop entry is null gives 0.
			var sceneId    = GetModule<SceneModule>().CurrentSceneId;
			if (shopModule.MainShopDic[sceneId] == null)
			{
				return 0;
			}
			return shopModule.GetFreeGiftNum(sceneId, _shopType);
		}

		protected override object GetCustomValue()
		{
			return null;
		}
	}
}

/*
 * Supplies one child badge per shop type of the current scene under ShopWindowTab, each driven by
 * BadgeShopTabTrigger. AfterEnterScene and ShopInfoChange are declared as events of interest.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;

namespace Hotfix.Game.Modules.Badge.TreeBuilders
{
	public class BTShopTabBuilder : BadgeTreeBuilder_Depth1
	{
		public BTShopTabBuilder(BadgeTree tree) : base(tree)
		{
		}

		protected override IEnumerable<BadgeBuilderContext> GetBadgeContexts()
		{
			var shopModule = GetModule<ShopModule>();
			var sceneModule = GetModule<SceneModule>();
			// Outside a scene, or when the scene's main-shop entry is null, no badges are
			// produced.
			if(sceneModule.CurrentScene == null)
			{
				yield break;
			}
			var sceneId = sceneModule.CurrentSceneId;
			var allShopTypes = shopModule.MainShopDic[sceneId];
			if (allShopTypes == null)
			{
				yield break;
			}

			foreach (var kv in allShopTypes)
			{
				var shopType = kv.Key;
				// Scene ID and shop type both go into the child ID, so tabs of different scenes
				// get distinct IDs. Only the shop type is passed as UserData, and
				// BadgeShopTabTrigger casts it to ShopType.
				var badgeId = BadgeUtils.CombineBadgeId(GetParentBadgeId(), sceneId, shopType);
				var context = new BadgeBuilderContext()
				{
					BadgeId  = badgeId,
					UserData = shopType
				};
				yield return context;
			}
		}

		protected override string GetParentBadgeId()
		{
			return BadgeIdDef.ShopWindowTab;
		}

		protected override Type GetBadgeTriggerType()
		{
			return typeof(Triggers.BadgeShopTabTrigger);
		}

		protected override EventIdDef[] GetInterestEvents()
		{
			return new EventIdDef[]
			{
				EventIdDef.AfterEnterScene,
				EventIdDef.ShopInfoChange,
			};
		}
	}
}

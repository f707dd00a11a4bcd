/*
 * Counts reasons to go to the scene given in its context: one for a flagged bubble, plus the free
 * special-commodity gifts there.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeGotoListItemTrigger : BadgeTrigger
	{
		private readonly int _sceneId;
		private readonly ShopModule _shopModule;
		private readonly SceneModule _sceneModule;
		private readonly BubbleModule _bubbleModule;
		public BadgeGotoListItemTrigger(BadgeTreeNode node, object context) : base(node, context)
		{
			_sceneId = (int)context;
			_shopModule = GetModule<ShopModule>();
			_sceneModule = GetModule<SceneModule>();
			_bubbleModule = GetModule<BubbleModule>();
		}

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.ShopInfoChange,
					EventIdDef.DropOtherSceneData
				};
		}

		protected override int GetValue()
		{
			// The scene the player is already in shows nothing.
			if (_sceneModule.CurrentSceneId == _sceneId)
			{
				return 0;
			}

			// Example: one flagged bubble and 2 free gifts give 1 + 2 = 3. Several flagged bubbles
			// still add only 1.
			return (HasOtherSceneBubble() ? 1 : 0) 
				+ _shopModule.GetFreeGiftNum(_sceneId, ShopType.SpecialCommodity);
		}

		private bool HasOtherSceneBubble()
		{
			// A missing bubble list counts as no bubble. The loop stops at the first flagged
			// bubble.
			var list = _bubbleModule.GetBubbleDataBySceneId(_sceneId);
			if (list == null)
			{
				return false;
			}
			foreach (var context in list)
			{
				if (context.IsOtherSceneFlag)
				{
					return true;
				}
			}
			return false;
		}

		protected override object GetCustomValue()
		{
			return null;
		}
	}
}

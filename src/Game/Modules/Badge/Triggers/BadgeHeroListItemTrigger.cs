/*
 * Shows 1 while ExpBookModule.IsBadgeShow is true and 0 otherwise. HeroExpBookChange is its only
 * declared event, and the module is cached at construction.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Game.Modules.Npc;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeHeroListItemTrigger : BadgeTrigger
	{
		private readonly ExpBookModule _expBookModule;
		public BadgeHeroListItemTrigger(BadgeTreeNode node, object context) : base(node, context)
		{
			_expBookModule = GetModule<ExpBookModule>();
		}

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.HeroExpBookChange,
				};
		}

		protected override int GetValue()
		{
			if (!_expBookModule.IsBadgeShow())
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

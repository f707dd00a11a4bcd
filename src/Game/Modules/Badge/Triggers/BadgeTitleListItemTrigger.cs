/*
 * Takes its value straight from TitleModule.CanShowBadge for the title number in its context. Its
 * two declared events concern title state and theme activation.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Game.Modules.ViceIsland;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgeTitleListItemTrigger : BadgeTrigger
	{
		private readonly int _titleNumber;
		public BadgeTitleListItemTrigger(BadgeTreeNode node, object context) : base(node, context)
		{
			// The context must be a boxed int.
			_titleNumber = (int) context;
		}

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.ViceIslandTitleStateChange,
					EventIdDef.ViceIslandThemeActivate,
				};
		}

		protected override int GetValue()
		{
			return GetModule<TitleModule>().CanShowBadge(_titleNumber);
		}

		protected override object GetCustomValue()
		{
			return null;
		}
	}
}

/*
 * Uses PhotoAlbumModule.GetCurrentNotRecvCount for the handbook type in its context as the badge
 * value, so each counted item adds one to parent totals.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Game.Modules.PhotoAlbum;

namespace Hotfix.Game.Modules.Badge.Triggers
{
	public class BadgePhotoAlbumTabTrigger : BadgeTrigger
	{
		private readonly int _typeId;
		public BadgePhotoAlbumTabTrigger(BadgeTreeNode node, object context) : base(node, context)
		{
			// The context must be a boxed int type ID, as BTPhotoAlbumTabBuilder supplies.
			_typeId = (int)context;
		}

		protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
		{
			return new EventIdDef[]
				{
					EventIdDef.HandBookStateChange,
					EventIdDef.AfterEnterScene,
				};
		}

		protected override int GetValue()
		{
			return GetModule<PhotoAlbumModule>().GetCurrentNotRecvCount(_typeId);
		}

		protected override object GetCustomValue()
		{
			return null;
		}
	}
}

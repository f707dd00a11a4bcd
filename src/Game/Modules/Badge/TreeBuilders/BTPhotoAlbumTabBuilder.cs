/*
 * Supplies one child badge per distinct handbook type under PhotoAlbumWindowTab, each driven by
 * BadgePhotoAlbumTabTrigger. The types come from every HandbookConf_Scene_Record in the config,
 * and no events of interest are declared.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using vFrame.Core.ObjectPools;
using vFrame.Core.ObjectPools.Builtin;
using XlsxConvert.Auto.HandbookConf;

namespace Hotfix.Game.Modules.Badge.TreeBuilders
{
	public class BTPhotoAlbumTabBuilder : BadgeTreeBuilder_Depth1
	{
		public BTPhotoAlbumTabBuilder(BadgeTree tree) : base(tree)
		{
		}

		protected override IEnumerable<BadgeBuilderContext> GetBadgeContexts()
		{
			// A pooled set removes duplicate Type values, since many scene records can share one
			// type.
			var handbookTypeIds = ObjectPool<HashSet<int>, HashSetAllocator<int>>.Shared.Get();
			GetConfigReader().TraverseAllRecord<HandbookConf_Scene_Record>(v =>
			{
				handbookTypeIds.Add(v.Type);
			});
			foreach (var handbookTypeId in handbookTypeIds)
			{
				var badgeId = BadgeUtils.CombineBadgeId(GetParentBadgeId(), handbookTypeId);
				var context = new BadgeBuilderContext()
				{
					BadgeId  = badgeId,
					UserData = handbookTypeId
				};
				yield return context;
			}
			// This line follows the loop of an iterator that has no finally, so the set goes back
			// to the pool only when the caller enumerates to the end.
			ObjectPool<HashSet<int>, HashSetAllocator<int>>.Shared.Return(handbookTypeIds);
		}

		protected override string GetParentBadgeId()
		{
			return BadgeIdDef.PhotoAlbumWindowTab;
		}

		protected override Type GetBadgeTriggerType()
		{
			return typeof(Triggers.BadgePhotoAlbumTabTrigger);
		}

		protected override EventIdDef[] GetInterestEvents()
		{
			return Array.Empty<EventIdDef>();
		}
	}
}

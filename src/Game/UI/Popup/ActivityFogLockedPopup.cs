/*
 * Shows a popup for a locked fog area. OnOpen takes the Area from the context, loads the sprite at
 * the goods resource path of the area's UnlockNpc, and assigns it to ImageIcon. Open completes
 * only after that load has finished.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using UnityEngine;
using vFrame.UI;
using vFrame.Core.Loggers;

namespace Hotfix.Game.UI.Popup 
{
	[Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/ActivityFogLockedPopup.prefab")]
	public class ActivityFogLockedPopup : UIObject 
	{
		private Area _area;
		
		[Engine.Views.Attributes.Component("ImageLock/ImageIcon")]
		public UIImage ImageIcon;
		
		protected override async UniTask<bool> OnOpen(object context)
		{
			await base.OnOpen(context);
			// The context must be an Area; UpdateView reads _area.UnlockNpc directly.
			_area = context as Area;
			await UpdateView();
			return true;
		}

		private async UniTask UpdateView()
		{
			var path = GoodsUtils.GetGoodsResourcesPath(_area.UnlockNpc);
			var sp = await this.LoadAssetAsync<Sprite>(path);
			ImageIcon.sprite = sp;
		}
    }
}

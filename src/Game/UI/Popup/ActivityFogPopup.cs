/*
 * Shows the popup for a fog area that can be activated. OnOpen stores the Area from the context.
 * Pressing the send button asks AreaModule to activate that area by its id. The popup does not
 * close itself.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup 
{
	[Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/ActivityFogPopup.prefab")]
	public class ActivityFogPopup : UIObject 
	{
		private const float ProgressWidth = 227;
		
		private Area _area;
		private readonly AreaModule _areaModule = GetModule<AreaModule>();
		
		[Engine.UI.Attributes.GameObject("PanelBG")]
		public GameObject PanelBg;
		
		protected override async UniTask<bool> OnOpen(object context)
		{
			await base.OnOpen(context);
			_area = context as Area;
			
			return true;
		}
		
		[ComponentEvent("PanelBG/ButtonSend", ViewDef.ViewEventType.ButtonClick, soundId:SoundIdDef.UIClick)]
		public void OnSendClick()
		{
			// _area comes from OnOpen, so a click before open has finished, or with a non-Area
			// context, has no id to send.
			_areaModule.ActiveArea(_area.Id);
		}
    }
}

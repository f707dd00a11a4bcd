/*
 * Shows one community entry in a list. OnOpen reads a CommunityContext to set the icon, the
 * localized description and whether the locked overlay shows. The go button opens the entry's link
 * through Application.OpenURL. The locked button shows a tip dialog with localized text instead.
 */
using Cysharp.Threading.Tasks;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Setting;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Setting
{
    public class CommunityItem : UIItem
    {
        private CommunityContext _communityContext;
        #region Path

        [Component("ImageIcon")] public UIImage Icon;
        [Component("TextDesc")] public UIText TextDesc;
        [GameObject("ButtonLocked")] public GameObject LockedObj;

        #endregion
        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a CommunityContext; with 'as', any other type gives null and the
            // next line throws.
            _communityContext = context as CommunityContext;
            // IconPath is relative to the common UI texture folder and is joined to it with
            // PathUtils.Combine.
            Icon.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", _communityContext.IconPath));
            // The locked overlay shows when Link is null, empty or only whitespace; for example, a
            // link of "  " counts as no link.
            LockedObj.SetActive(string.IsNullOrWhiteSpace(_communityContext.Link));
            TextDesc.SetLocalizeId(_communityContext.CommentLocalizeId);
            return base.OnOpen(context);
        }

        [ComponentEvent("ButtonGo", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void OnButtonGoClick()
        {
            // A null or empty link makes the go button do nothing.
            if (!string.IsNullOrEmpty(_communityContext.Link))
            {
                Application.OpenURL(_communityContext.Link);
            }
        }

        [ComponentEvent("ButtonLocked", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonLockedClick()
        {
            // The tip text is localized before being passed as the dialog context, and the await
            // uses this item's destroy cancellation token.
            await View.CreateTopView<TipDialog>(GetDestroyCancellationToken(), (object)LocalizationUtils.GetLocalizedText("ID_COMMUNITY_FOWORD_TO"));
        }
    }
}

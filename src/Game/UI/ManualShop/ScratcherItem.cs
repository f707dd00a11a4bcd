/*
 * One card in the scratcher grid. OnOpen unpacks a (index, count, item) tuple from ScratcherWindow
 * and chooses which content to show. A nonzero count shows the clicked content labelled with that
 * count. A zero count shows the normal content only when the card status is 1, and the over
 * content otherwise. Clicking the normal content dispatches ScratcherClick with the index, which
 * ManualShopPanel passes to the module.
 */
using System;
using Clientproto;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.ManualShop;

namespace Hotfix.Game.UI.ManualShop
{
    public class ScratcherItem : UIItem
    {
        [GameObject("NormalContent")]
        public GameObject NormalContent;

        [GameObject("ClickedContent")]
        public GameObject ClickedContent;

        [Component("ClickedContent/Manual/GetNum")]
        public UIText GetNum;

        [GameObject("OverContent")]
        public GameObject OverContent;

        [GameObject("EFF_TuJianGlow2")]
        public GameObject CliskEffect;

        private int _curIndex;
        private ManualShopItemObj _shopItemObj;

        protected override UniTask<bool> OnOpen(object context)
        {
            (int curIndex, int manulaNum, ManualShopItemObj info) = ((Tuple<int,int,ManualShopItemObj>)context);
            _curIndex = curIndex;
            _shopItemObj = info;
            SetTextAndImage(manulaNum);
            return base.OnOpen(context);
        }

        private void SetTextAndImage(int manualNum)
        {
            // OverContent is hidden first, so only the zero-count branch below can show it.
            OverContent.SetActive(false);
            if (manualNum == 0)
            {
                NormalContent.SetActive(true);
                ClickedContent.SetActive(false);
                // Only status value 1 keeps the normal content; for example, a count of 0 with any
                // other status switches to the over content.
                if (_shopItemObj.Card.Status == (EmActionShopCardStatus)1)
                {
                    return;
                }
                OverContent.SetActive(true);
                NormalContent.SetActive(false);
            }
            else
            {
                NormalContent.SetActive(false);
                ClickedContent.SetActive(true);
                // A count of 5, for example, is shown as "x5".
                GetNum.text = "x" + manualNum.ToString();
            }
        }

        [ComponentEvent("NormalContent", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void ScratcherClick()
        {
            // The transform is stored on the shared item before the event is dispatched.
            _shopItemObj.BtnTransform = Transform;
            CliskEffect.SetActive(true);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ScratcherClick, _curIndex);
        }
    }
}

/*
 * Shows one goods entry (icon, amount and name) in a list and passes a click on its view button to
 * a stored callback along with that entry's context. OnOpen keeps the context and then awaits
 * Refresh; the labels are filled by UpdateView, which runs from OnRefresh. The click does nothing
 * until SetCallBack has given it a callback.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Spirit;
using Hotfix.Game.UI.Common.UILayoutGroup;
using System;
using Debug = UnityEngine.Debug;
using Game.Core.Configs;
using Hotfix.Engine.Base;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using VEngine;
using XlsxConvert.Auto.GoodsConf;
using UIImage = vFrame.UI.UIImage;
using UIText = vFrame.UI.UIText;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Advertising
{
    [Asset("Assets/Bundles/UI/UIView/Advertising/Prefabs/AdvertisingItem.prefab")]
    public class AdvertisingItem : UIItem
    {
        private SpiritGoodsContext _goodsContext;
        private Func<SpiritGoodsContext, UniTask> _action;

        [Component("ImageTop/ImageIcon")] public UIImage ImageIcon;
        [Component("ImageTop/ImageNumberBg/TextNumber")] public UIText TextNumber;
        [Component("ImageTop/TextGoodsName")] public UIText TextGoodsName;
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a SpiritGoodsContext. Any other value leaves the field null, and
            // UpdateView then dereferences it.
            _goodsContext = context as SpiritGoodsContext;
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var iamtePicPath = GoodsUtils.GetGoodsResourcesPath(_goodsContext.GoodsId);
            var sprite = this.LoadAsset<Sprite>(iamtePicPath);
            ImageIcon.sprite = sprite;
            // The amount is prefixed with "x", so a count of 5 displays as "x5".
            TextNumber.text = "x" + _goodsContext.GoodsCount;
            TextGoodsName.text = GoodsUtils.GetGoodsName(_goodsContext.GoodsId);
        }

        /// <summary>
        /// The callback is only read when the button is clicked, so it can be set after Open.
        /// Calling this again replaces the earlier callback.
        /// </summary>
        public void SetCallBack(Func<SpiritGoodsContext,UniTask> callBack)
        {
            _action = callBack;
        }

        [ComponentEvent("ButtonView", ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnViewClick()
        {
            // Without a callback the click is ignored.
            if (_action != null)
            {
                await _action(_goodsContext);
            }
        }
    }
}

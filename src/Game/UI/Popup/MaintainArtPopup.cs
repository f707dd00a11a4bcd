/*
 * Shows the icon of one fixed item id and forwards taps to a callback. Each refresh loads that
 * item's sprite and assigns it; the stored entity is not read here. A tap runs the callback set
 * through SetMaintainCallBack without awaiting its task.
 */
using Cysharp.Threading.Tasks;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/MaintainArtPopup.prefab")]
    public class MaintainArtPopup : UIObject
    {
        private const int _maintainItemId = 2100005;
        private GoodsEntity _entity;
        private Func<UniTask> _action;

        [Component("PanelBG/ImageIcon")]
        public UIImage ImageIcon;

        protected override UniTask<bool> OnOpen(object context)
        {
            _entity = context as GoodsEntity;
            return base.OnOpen(context);
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            UpdateView();
            return base.OnRefresh(context);
        }

        private void UpdateView()
        {
            var resPath = GoodsUtils.GetGoodsResourcesPath(_maintainItemId);
            // The load is synchronous, so OnRefresh can finish without awaiting it.
            var sprite = LoadAsset<Sprite>(resPath);
            ImageIcon.sprite = sprite;
        }

        public void SetMaintainCallBack(Func<UniTask> action)
        {
            _action = action;
        }

        [ComponentEvent("PanelBG")]
        public void OnPanelClick()
        {
            _action?.Invoke();
        }
    }
}

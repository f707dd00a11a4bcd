/*
 * Shows a confirmation panel for collecting a goods entity. Opening stores the entity passed as
 * context and refreshes, and UpdateView looks up the entity's goods config record to show its
 * quantity and loads the icon for the reward's resource type. The send button runs a callback
 * registered beforehand through SetCollectCallBack, then hides the popup. A tap on the root
 * dispatches a recycle-end event carrying the entity id and recycles the popup. SetPanelPosition
 * places the panel over a world point.
 */
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Scenes.Board;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using vFrame.UI;
using XlsxConvert.Auto.GoodsConf;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/GoodsCollectConfirmPopup.prefab")]
    public class GoodsCollectConfirmPopup : UIObject
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private GoodsEntity _entity;
        private Func<UniTask> _collectCallBack;

        [Component("PanelBG/ButtonSend/CollectNum")]
        public UIText CollectNum;

        [Component("PanelBG/ButtonSend/Image")]
        public UIImage Image;

        [Component("PanelBG")]
        public Transform PanelBg;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // UpdateView reads this with no null check, so the context is expected to be a
            // GoodsEntity.
            _entity = context as GoodsEntity;
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            var goodsId = _entity.GetIntProperty(GoodsPropertyDef.GoodsId);
            var record = GameApp.Instance().GetConfigReader().GetRecord<GoodsConf_Goods_Record>("Id", goodsId);
            // If no config record matches the goods id, the view is left unchanged, including the
            // reward icon.
            if (record == null) return;
            CollectNum.text = $"{record.Quantity}";

            var context = GoodsUtils.GetGoodsCollectionReward(_entity);
            if (context != null && context.Count > 0)
            {
                // Only the first reward sets the icon, because the loop breaks after one pass.
                // ResourceIcons maps the reward's resource type to a file name under the UICommon
                // textures folder.
                foreach (var rewards in context)
                {
                    Image.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",ResourceDef.ResourceIcons[rewards.ResourceType]));
                    break;
                }
            }
        }

        [ComponentEvent("PanelBG/ButtonSend")]
        public void OnBtnProductClick()
        {
            // The callback is started and the popup is hidden right away, without waiting for the
            // returned task.
            _collectCallBack?.Invoke();
            // The popup is only hidden, not recycled, so the stored entity and callback remain
            // set.
            SetVisible(false);
        }

        [ComponentEvent("/")]
        public void OnBackgroudClick()
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GoodsRecycleEnd, _entity.EntityId);

            Recycle();
        }

        public void SetCollectCallBack(Func<UniTask> func)
        {
            _collectCallBack = func;
        }

        public override void SetPanelPosition(Vector3 wp, Vector2 offset)
        {
            var gameApp = GameApp.Instance();
            // Converts the world point to a screen point with the scene camera, then into this
            // view's local rect space. The offset is therefore added in local UI units.
            var viewport = gameApp.SceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Transform as RectTransform, viewport,
                gameApp.SceneCamera, out var anchoredPosition);
            PanelBg.localPosition = anchoredPosition + offset;
            SendCheckUIInScreenEvent(PanelBg as RectTransform);
        }
    }
}

/*
 * Runs the activity-mode home screen. Opening starts a music track and runs the base opening, then
 * calls ResetPointMax(false). If the player has bought no-ads, it also swaps the ad-power badge
 * sprite; closing stops the track and removes every trigger held in _uts. The collection and shop
 * buttons open their dialogs as top views, while the IHomePage overrides give the target points
 * for flying-resource animations and let GM commands hide whole panels.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Google.Protobuf.Collections;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI;
using Hotfix.Game.UI.Activity;
using Hotfix.Game.UI.ChainUnlock;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.GM;
using Hotfix.Game.UI.PhotoAlbum;
using Hotfix.Game.UI.Setting;
using Hotfix.Game.UI.Shop;
using Hotfix.Game.UI.Task;
using Hotfix.Game.UI.TimeLimitGift;
using Hotfix.Game.UI.Title;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Home {
    [Asset("Assets/Bundles/UI/UIView/Home/Prefabs/ActivityHomePage.prefab")]
    public class ActivityHomePage : HomePage
    {
        private const int MaintainGroupId = 11;
        #region Model

        [Component("Board/GoodsLayer", 0, 0, true)]
        public Transform GoodsLayer;
        [SubView("PanelBG/PanelTop/ResourcesPower", ResourceType.Power)]
        public CoinAddCommon PowerResources;
        [Component("PanelBG/PanelTop/ResourcesGold/Progress/Icon")]
        public Transform Icon;
        [Component("PanelBG/PanelTop/ResourcesDiamond/Progress/Icon")]
        public Transform DiamondIcon;
        [Component("PanelBG/PanelTop/ResourcesPower/Progress/Icon")]
        public Transform PowerIcon;
        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection")]
        public Transform ButtonCollection;
        [Component("PanelBG/PanelRightBottom/ButtonShop")]
        public Transform ButtonShop;
        [GameObject("PanelBG/PanelTop/ButtonContent/ButtonBuddy")]
        public GameObject BuddyObj;
        [SubView("PanelBG/PanelTop/ButtonContent/ButtonMail/Badge", "HomeMailButton")]
        public BadgeViewV1 BadgeMail;
        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection/Badge", "HomePhotoAlbumButton")]
        public BadgeViewV1 BadgeCollection;
        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection/BadgeBG", "HomePhotoAlbumButton")]
        public BadgeViewV1 BadgeCollectionBG;
        [SubView("PanelBG/PanelRightBottom/ButtonShop/Badge", "HomeShopButton")]
        public BadgeViewV1 BadgeShop;
        [SubView("PanelBG/PanelRightBottom/ButtonShop/BadgeBG", "HomeShopButton")]
        public BadgeViewV1 BadgeShopBG;
        [SubView("PanelBG/PanelTop/ResourcesPower/Progress/Add/Badge", "HomeActionButton")]
        public BadgeViewV1 BadgeAction;
        
        [SubView("PanelBG/PanelTop/ResourcesPower/BadgeAdPower", "HomeAdPowerIcon")]
        public BadgeViewV1 BadgeAdPowerIcon;
        
        [Component("PanelBG/PanelTop/ResourcesPower/BadgeAdPower/ImageAdvertising/Image")]
        public UIImage BadgeAdPowerImage;

        [Component("PanelBG/PanelTop")]
        public Transform PanelTop;
        [Component("PanelBG/PanelRightBottom")]
        public Transform PanelRightBottom;
        
        /// <summary>
        /// Sprite that OnOpen loads into BadgeAdPowerImage, but only when PlayerModule reports a
        /// no-ads purchase.
        /// </summary>
        private const string BadgeNoAdPowerIcon = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";

        #endregion

        /// <summary>
        /// Modules are fetched once, when the page object is built, and reused for its whole
        /// lifetime.
        /// </summary>
        private readonly MaintainModule _maintainModule = View.GetModule<MaintainModule>();
        private readonly GuideModule _guideModule = View.GetModule<GuideModule>();

        private readonly AreaModule _areaModule = View.GetModule<AreaModule>();

        private readonly TimeLimitGiftModule _timeLimitGiftModule = View.GetModule<TimeLimitGiftModule>();


        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        private readonly PlayerModule _playerModule = View.GetModule<PlayerModule>();

        #region LifeCircle

        /// <summary>
        /// Id returned by PlayMusicById; OnClose stops music only when this is above zero, so zero
        /// or less means there is nothing to stop.
        /// </summary>
        private int _bgmId;

        protected override async UniTask<bool> OnOpen(object context)
        {
            _bgmId = PlayMusicById(MusicIdDef.Pirate);
            await base.OnOpen(context);
            // Triggers added during registration go into _uts so that OnClose can remove exactly
            // those.
            RegisterPopupTriggers();
            _maintainModule.ResetPointMax(false);
            // Only the bool result is used; the out value is discarded. The sprite load is
            // awaited, so OnOpen returns true only after the replacement sprite is set.
            if (_playerModule.HasBuyNoAds(out _))
            {
                var image = BadgeAdPowerImage.GetComponent<UIImage>();
                var sprite = await this.LoadAssetAsync<Sprite>(BadgeNoAdPowerIcon);
                image.sprite = sprite;
            }

            return true;
        }


        /// <summary>
        /// Music and triggers are released before the base close runs.
        /// </summary>
        protected override bool OnClose()
        {
            if (_bgmId > 0) StopMusic(_bgmId);
            UnregisterPopupTriggers();
            return base.OnClose();
        }

        /// <summary>
        /// The base entries are added first, and then the collection, shop and buddy buttons are
        /// keyed by their lock types.
        /// </summary>
        protected override void InitUIDic()
        {
            base.InitUIDic();
            UiLockDic.Add(UIDef.UiBlockType.MysteryCollectionUi, ButtonCollection.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.MysteryShopUi, ButtonShop.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.MysteryFriend, BuddyObj);
        }

        #endregion

        #region Trigger

        /// <summary>
        /// Triggers owned by this page; UnregisterPopupTriggers removes each one from
        /// UniversalTriggerModule and then empties the list.
        /// </summary>
        private readonly List<IUniversalTrigger> _uts = new List<IUniversalTrigger>();

        private void RegisterPopupTriggers()
        {
        }


        /// <summary>
        /// Acts only when the trigger result is UTRUnlockAnyArea. For example, an area with
        /// UnlockNpc 5 opens a ChainUnlockDialog for NPC 5, and the task completes once that dialog
        /// is recycled or the token cancels. Other result types, an unknown area, or UnlockNpc of 0
        /// or less return at once.
        /// </summary>
        private async UniTask OnUnlockArea(IUniversalTrigger trigger, CancellationToken token)
        {
            if (trigger.GetResult() is not UTRUnlockAnyArea result) return;
            var areaId = result.AreaId;
            var area = _areaModule.GetArea(areaId);
            if (area == null || area.UnlockNpc <= 0) return;
            var dialog = await View.CreateTopView<ChainUnlockDialog>(token, area.UnlockNpc);
            if (dialog != null) await dialog.WaitForRecycle(token);
        }

        private void UnregisterPopupTriggers()
        {
            var module = View.GetModule<UniversalTriggerModule>();
            foreach (var ut in _uts)
                module.RemoveTrigger(ut);
            _uts.Clear();
        }

        #endregion

        #region Button Events
        [ComponentEvent("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection")]
        public async UniTaskVoid OnBtnCollectClick()
        {
            AnimationUtils.ResetAndPlay(ButtonCollection, true);
            // The dialog is tied to this page's destroy token, so its creation is cancelled if the
            // page is destroyed.
            await View.CreateTopView<PhotoAlbumDialog>(GetDestroyCancellationToken());
        }
        
        /// <summary>
        /// 商城按钮点击事件
        /// </summary>
        [ComponentEvent("PanelBG/PanelRightBottom/ButtonShop")]
        public async UniTaskVoid OnBtnShopClick()
        {
            AnimationUtils.ResetAndPlay(ButtonShop, true);
            // Opens the shop and then switches it to whatever index FindDefaultIndex reports for
            // the coin shop type.
            var dialog = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
            dialog.ChangePage(dialog.FindDefaultIndex(ShopType.Coin));
        }
        #endregion

        #region IHomePage

        /// <summary>
        /// 返回资源飞行动画的终点位置
        /// </summary>
        /// <param name="resourceType">资源类型</param>
        public override Vector3 GetResourcesTargetPosition(ResourceType resourceType)
        {
            // Gold, Diamond and Power map to the world positions of their icons. Activity uses the
            // ActivityDic entry for the current ActivityModule.GetIndex(). A missing or null
            // entry, or any other type, gives Vector3.zero.
            switch (resourceType)
            {
                case ResourceType.Gold:
                    return Icon.transform.position;
                case ResourceType.Diamond:
                    return DiamondIcon.transform.position;
                case ResourceType.Power:
                    return PowerIcon.transform.position;
                case ResourceType.Activity:
                    return ActivityDic.TryGetValue(ActivityModule.GetIndex(), out var viewActivity) && viewActivity != null ? viewActivity.GetPosition() : Vector3.zero;
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// 返回RawFly单个物品飞行的终点位置
        /// </summary>
        /// <returns>为了兼容，返回值是3D坐标，但z轴强制为0，使用请自行取出x轴和y轴</returns>
        public override Vector3 GetFlyItemTargetPosition(GoodsTypeDef goodsTypeDef)
        {
            // Starts from the world origin, converts it into this page's local space and drops z.
            // For example, with the page at world (100, 50, 0), unit scale and no rotation, the
            // result is (-100, -50, 0). goodsTypeDef is not read, so every goods type gets this
            // same point.
            var targetWorldPosition = Vector3.zero;
            targetWorldPosition = Transform.InverseTransformPoint(targetWorldPosition);
            targetWorldPosition.z = 0.0f;
            return targetWorldPosition;
        }

        /// <summary>
        /// targetUi 1 toggles the top panel, 2 the activity panel, 3 the right-bottom panel and 4
        /// all three; any other value changes nothing.
        /// </summary>
        protected override void GMSetUiState(int targetUi, bool isShow)
        {
            if (targetUi == 1 || targetUi == 4)
            {
                PanelTop.gameObject.SetActive(isShow);
            }

            if (targetUi == 2 || targetUi == 4)
            {
                PanelActivityObj.SetActive(isShow);
            }

            if (targetUi == 3 || targetUi == 4)
            {
                PanelRightBottom.gameObject.SetActive(isShow);
            }
        }

        #endregion

        protected override int GetBindingDepth()
        {
            return 2;
        }

        #region Events Responder


        [Event(EventIdDef.RawFlyItemToUIComplete)]
        public void OnRawFlyItemToUIComplete(IEvent e)
        {
            // A GoodsTypeDef context is accepted silently; any other context, including null (the
            // type test fails on null), logs an error.
            var value = e.GetContext();

            if (value is GoodsTypeDef)
            {
                return;
            }

            Debug.LogError($"{nameof(OnRawFlyItemToUIComplete)} invalid context!");
        }

        #endregion
    }
}

/*
 * Drives a goods item on the map that the player collects by clicking it. OnClick reads the
 * goods-collect setting and the goods config record, and goes straight to collection when that
 * record's Nextid is 0. Otherwise it hands the choice to CollectClick, which branches on the goods
 * type. Resource types can stop at a confirmation popup; that popup's callback calls CollectClick
 * again with checking turned off, so collection happens on the second pass. _isCollected holds the
 * result of the last collect call, blocks later clicks and is exposed through IsCollected. Refresh
 * shows the guide arrow and a looping click animation, and both sub-popups are created lazily and
 * reused.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Views;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Setting;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GoodsConf;
using Game.Constant;

namespace Hotfix.Game.Objects.Goods
{
    public class CollectionAbleGoods:GoodsView
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly SettingModule _settingModule = GetModule<SettingModule>();
        private GuideTipArrowPopup _guideTipArrowPopup;
        private GoodsCollectConfirmPopup _collectConfirmPopup;
        private bool _isCollected = false;
        private bool _isTheClickOne = false;
        
        public override async UniTask OnClick()
        {
            // Once a collect call has returned true, every later click is ignored, including the
            // base click handling.
            if (_isCollected)
            {
                return;
            }

            // The base click runs before the config lookup, so it still happens when the config
            // record is missing and the method returns early.
            await base.OnClick();
            var isCollectOn = _settingModule.IsGoodsCollectOn();
            var goodsId = Entity.GetIntProperty(201);
            // The value read into goodsId is used as the "Id" key of the goods config table.
            var goodsConfig = Singleton<GameApp>.Instance().GetConfigReader().GetRecord<GoodsConf_Goods_Record>("Id",goodsId);
            if (goodsConfig == null)
            {
                return;
            }

            // A Nextid of 0 overrides the setting. For example, with the setting on and Nextid 0,
            // CollectClick gets needCheck false and a resource is collected without the popup.
            if (goodsConfig.Nextid == 0)
            {
                isCollectOn = false;
            }
            await CollectClick(isCollectOn, true);
        }

        public async UniTask CollectClick(bool needCheck,bool isTheClickOne)
        {
            // Unactivated goods do nothing here, but OnClick has already run the base click by
            // this point.
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }
            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // This guide event fires for every activated click, including one that only opens the
            // confirmation popup, so confirming later fires it a second time.
            dispatcher.DispatchEvent(EventIdDef.GuideClickGoods, Entity.EntityId);
            switch ((GoodsTypeDef)Entity.GetIntProperty(208))
            {
                case GoodsTypeDef.Material:
                    _isCollected = _goodsModule.CollectMaterialGoods(Entity);
                    if (isTheClickOne)
                    {
                        // MaterialCollect is raised only when isTheClickOne is set; both callers
                        // in this class pass true.
                        dispatcher.DispatchEvent(EventIdDef.MaterialCollect, Entity.EntityId);
                    }
                    break;
                case GoodsTypeDef.MagicWand:
                case GoodsTypeDef.GoldCoin:
                case GoodsTypeDef.Diamond:
                    //需要检测弹出确认面板
                case GoodsTypeDef.Power:
                    // When needCheck is set, this opens the popup and returns before the sound and
                    // Disappear animation, so those only run after confirmation.
                    if (needCheck)
                    {
                        await OpenGoodsCollectConfirmPopup();
                        return;
                    }
                    _isCollected = _goodsModule.CollectionResourcesGoods(Entity);
                    break;
                case GoodsTypeDef.ExpBook:
                    _isCollected = _goodsModule.CollectExpBookGoods(Entity);
                    break;
                case GoodsTypeDef.MaintainItem:
                    _isCollected = _goodsModule.CollectMaintainGoods(Entity);
                    break;
                default:
                    // Any type value without a case throws, so a new GoodsTypeDef member needs its
                    // own branch here.
                    throw new ArgumentOutOfRangeException();
            }

            PlaySoundById(SoundIdDef.GoodsHarvest_2);
            _guideTipArrowPopup?.SetVisible(false);
            GoodsContent.PlayAnimation("Disappear");
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object? context = null)
        {
            await base.OnRefresh(context);
            await OpenArrowTipsPopup();
            
            // This is the same check AfterAppear uses, so the click animation is restored both on
            // refresh and when the view appears.
            if (IsPlayCollectAnimation())
            {
                GoodsContent?.PlayAnimation("WuPinDianJi2");
            }
            return true;
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
        
        /// <summary>
        /// The popup is created once under UIObject, and its collect callback is registered only at
        /// that moment; later calls just show it and reposition it.
        /// </summary>
        private async UniTask OpenGoodsCollectConfirmPopup()
        {
            if (null == _collectConfirmPopup)
            {
                var view = await CreateSubView<GoodsCollectConfirmPopup>(UIObject, Entity);
                _collectConfirmPopup = view;
                _collectConfirmPopup.SetCollectCallBack(OnCollectConfirmCallBack);
            }

            _collectConfirmPopup.SetVisible(true);
            // The tile origin is converted through the parent transform so the popup follows the
            // goods' current world position.
            var worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            var offset = new Vector2(138.5f, 115f);
            _collectConfirmPopup.SetPanelPosition(worldPosition, offset);
        }
        
        /// <summary>
        /// Passing needCheck false makes the resource branch collect at once; the Refresh
        /// afterwards redraws the arrow and the animation state.
        /// </summary>
        private async UniTask OnCollectConfirmCallBack()
        {
            await CollectClick(false, true);
            await Refresh();
        }

        public bool IsCollected()
        {
            return _isCollected;
        }

        /// <summary>
        /// Returns false for any state other than Normal. Type 5 always returns true; other types
        /// return true only when property 206 is 0 or less. For example, type 3 with 206 = 2 gives
        /// false, and with 206 = 0 it gives true.
        /// </summary>
        private bool IsPlayCollectAnimation()
        {
            if (Entity.State != GoodsState.Normal)
            {
                return false;
            }
            
            var prodType = Entity.GetIntProperty(208);
            var count = Entity.GetIntProperty(206);
            if (prodType == 5)
            {
                return true;
            }

            return count <= 0;
        }

        protected override void AfterAppear()
        {
            base.AfterAppear();
            if (IsPlayCollectAnimation())
            {
                GoodsContent?.PlayAnimation("WuPinDianJi2");
            }
        }

        /// <summary>
        /// Refresh runs before the base completion, so the arrow is placed at the new tile origin
        /// first.
        /// </summary>
        public override async UniTask MovingComplete()
        {
            await Refresh();
            await base.MovingComplete();
        }

        private async UniTask OpenArrowTipsPopup()
        {
            if (!IsShowGuideTipArrow())
            {
                return;
            }
            
            // The arrow is created only once and reused; when the conditions fail, the method
            // returns without changing an existing arrow.
            if (null == _guideTipArrowPopup)
            {
                var view = await CreateSubView<GuideTipArrowPopup>(UIObject, Entity);
                _guideTipArrowPopup = view;
            }

            _guideTipArrowPopup.SetVisible(true);
            var worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The arrow sits 50 units higher than the standard popup offset.
            var offset = new Vector2(GoodsDef.PopupOffset.x,GoodsDef.PopupOffset.y + 50f);
            _guideTipArrowPopup.SetPanelPosition(worldPosition, offset);
        }
        
        /// <summary>
        /// All three checks must pass: scene id 1, Normal state, and type 5 or 9 with the guide
        /// module allowing star arrow tips.
        /// </summary>
        private bool IsShowGuideTipArrow()
        {
            if (GetModule<SceneModule>().CurrentSceneId != 1)
            {
                return false;
            }
            
            if (Entity.State != GoodsState.Normal)
            {
                return false;
            }

            var goodsType = Entity.GetIntProperty(208);

            switch (goodsType)
            {
                case 5:
                case 9:
                    return GetModule<GuideTipsActionModule>().IsShowArrowTips(ResourcesTypeDef.Star);
            }

            return false;
        }

        protected override bool OnClose()
        {
            // Setting _collectConfirmPopup to null makes a reopened view create a fresh
            // confirmation popup.
            _guideTipArrowPopup?.Recycle();
            _collectConfirmPopup?.Recycle();
            _collectConfirmPopup = null;
            return base.OnClose();
        }

        /// <summary>
        /// Hides the sub-popups without recycling them, so they can be shown again later.
        /// </summary>
        protected override void HideUI()
        {
            base.HideUI();
            _guideTipArrowPopup?.SetVisible(false);
            _collectConfirmPopup?.SetVisible(false);
        }
    }
}

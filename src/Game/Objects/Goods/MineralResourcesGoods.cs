/*
 * Drives the clickable view of a mining resource on the map. A click either claims pending drop
 * items or opens a dig popup. A successful dig plays a sound, an animation and an effect for two
 * seconds before refreshing. UpdateView runs on refresh and after a move: it first hides every
 * attached popup, then re-shows the star popup and, when drop items exist, the drop popup, so each
 * redraw starts from a hidden state. The _isProduct flag blocks clicks while the dig effect plays.
 * Popups and the effect are created once on first use and reused.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.UI.Effects;
using UnityEngine;
using vFrame.Core.Loggers;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsSizeTwo.prefab")]
    public class MineralResourcesGoods : GoodsView
    {
        private MineralResourcesStarPopup _mineralResourcesStarPopup;
        private GoodsEffectHandPoint _effectProduct;
        private const string _productEffectPath = "Assets/Bundles/Effects/Prefabs/EFF_WaKuangYanWu.prefab";
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private GoodsShowDropPopup _goodsShowDropPopup;
        /// <summary>
        /// Set when a dig succeeds and cleared after the two-second effect; OnClick returns at once
        /// while it is true.
        /// </summary>
        private bool _isProduct;

        /// <summary>
        /// Guards run in a fixed order. The busy flag, the extractable flag and a positive
        /// DailyExtLimit are all checked before base.OnClick, so a busy or exhausted mine ignores
        /// the click entirely; the unactivated check comes only after base.OnClick.
        /// </summary>
        public override async UniTask OnClick()
        {
            if (_isProduct)
            {
                return;
            }

            var limitNumber = Entity.GetIntProperty(PropertyID.DailyExtLimit);
            if (!Entity.GetBooleanProperty(PropertyID.ExtractableFlag) || limitNumber <= 0)
            {
                return;
            }

            await base.OnClick();

            //未激活
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            if (IsShowDrop())
            {
                // The third argument is null here. A false result keeps the drops: the popup is
                // refreshed and the ID_NO_SPACE notice is shown instead of claiming.
                var dropResult = _goodsModule.DropGoods(Entity.Location, Entity.DropItems, null);
                if (dropResult)
                {
                    await OnReceiveCallBack();
                    _goodsShowDropPopup?.Recycle();
                }
                else
                {
                    await _goodsShowDropPopup.Refresh();
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                }

                return;
            }

            await OpenFellingPopup();
        }

        private bool IsShowDrop()
        {
            return Entity.DropItems != null && !Entity.DropItems.IsEmpty();
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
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
            // Hiding first means a state change, such as claimed drops, never leaves an earlier
            // popup on screen.
            HideUI();
            await OpenStarPopup();
            if (IsShowDrop())
            {
                await OpenDropPopup();
            }
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await UpdateView();
        }

        private async UniTask OpenStarPopup()
        {
            if (_mineralResourcesStarPopup == null)
            {
                _mineralResourcesStarPopup =
                    await CreateSubView<MineralResourcesStarPopup>(UIObject, Entity);
            }

            // The popup is shown and positioned first, then hidden again for unactivated or locked
            // entities, so it exists and is placed even in those states.
            _mineralResourcesStarPopup.SetVisible(true);
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _mineralResourcesStarPopup.SetPanelPosition(worldPos, GoodsDef.FourTilePopupOffset);
            if (Entity.State == GoodsState.Unactivated || Entity.State == GoodsState.Locked)
            {
                _mineralResourcesStarPopup.SetVisible(false);
            }
        }

        protected override void HideUI()
        {
            base.HideUI();
            _effectProduct?.HideEffect();
            _mineralResourcesStarPopup?.SetVisible(false);
            _goodsShowDropPopup?.SetVisible(false);
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        private async UniTask OpenFellingPopup()
        {
            // Same daily-limit guard as OnClick; with a limit of zero or less no popup is created.
            var limitNumber = Entity.GetIntProperty(PropertyID.DailyExtLimit);
            if (limitNumber <= 0)
            {
                return;
            }

            var fellingTreePopup = await CreateSubView<FellingTreePopup>(UIObjectHigh, Entity);
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            fellingTreePopup.SetPanelPosition(worldPos, new Vector2(277, 118));
            fellingTreePopup.SetFellingCallBack(OnDigOre);
        }

        /// <summary>
        /// Felling-popup callback. BeginToDig runs before StartDigMine, and only EditResult.Succeed
        /// continues. DigMineComplete is called before the effect plays, so the module state is
        /// updated first and the two seconds are only visual.
        /// </summary>
        private async UniTask OnDigOre(ObResourcesContext resourcesContext)
        {
            _goodsModule.BeginToDig(Entity);

            var result = _goodsModule.StartDigMine(Entity);
            if (result != EditResult.Succeed)
            {
                return;
            }

            PlaySoundById(SoundIdDef.Mining, false);
            GoodsContent?.PlayAnimation("DouDong01");
            _isProduct = true;
            _goodsModule.DigMineComplete(Entity);
            await ShowProductEffect();
            // The 2000 ms wait is tied to the view's destroy token.
            await UniTask.Delay(2000, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            _effectProduct?.HideEffect();
            _isProduct = false;
            await Refresh();
        }

        private async UniTask OpenDropPopup()
        {
            if (_goodsShowDropPopup == null)
            {
                _goodsShowDropPopup =
                    await CreateSubView<GoodsShowDropPopup>(UIObject, Entity);
                // Claiming from the popup takes the same path as a click: ReceiveOreReward, then
                // Refresh.
                _goodsShowDropPopup.SetClientClaimedHandle(OnReceiveCallBack);
            }

            _goodsShowDropPopup.SetVisible(true);
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _goodsShowDropPopup.SetPanelPosition(worldPos, new Vector2(277, 180));
        }

        private async UniTask ShowProductEffect()
        {
            if (_effectProduct == null)
            {
                // The effect is parented to this view's Transform at a fixed local offset and
                // reused on later digs.
                _effectProduct = await CreateSubView<GoodsEffectHandPoint>(Transform, null);
                _effectProduct.SetEffectPath(_productEffectPath);
                _effectProduct.SetLocalPosition(new Vector3(1.385f, 0f, 0f));
            }

            await _effectProduct.ShowEffect();
        }

        private async UniTask OnReceiveCallBack()
        {
            // The reward is received before Refresh so the redraw sees the updated drop items.
            _goodsModule.ReceiveOreReward(Entity);
            await Refresh();
        }

        /// <summary>
        /// Nulling the popups makes the null checks in OpenStarPopup and OpenDropPopup create fresh
        /// ones on reopen.
        /// </summary>
        protected override bool OnClose()
        {
            _goodsShowDropPopup?.Recycle();
            _mineralResourcesStarPopup?.Recycle();
            _goodsShowDropPopup = null;
            _mineralResourcesStarPopup = null;
            return base.OnClose();
        }
    }
}

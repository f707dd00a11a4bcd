/*
 * Shows a countdown bubble over a goods entity, with an ad icon that changes while no-ads is
 * active. OnOpen takes the entity from the context, registers a tick listener, saves the icon, and
 * returns ResetCountdown's result. The countdown ends at the entity's revive stamp plus its build
 * time, or at the current server stamp plus its build time when there is no stamp. When the
 * countdown ends, the entity's ad goods info is decremented and the entity is removed from the
 * goods module. No-ads events swap the icon.
 */
using System.Diagnostics.CodeAnalysis;
using Cysharp.Threading.Tasks;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Components.Attributes;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/AdPopup.prefab")]
    public class AdPopup : UIObject
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly AdGoodsModule _adGoodsModule = GetModule<AdGoodsModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private GoodsEntity _entity;
        private const string NoAdsImage = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";
        private Sprite oldSprite;
        
        [SubView("ImageCountdown")]
        public TimeCountdownItem Countdown;

        [Component("Image/Image/Image")]
        public UIImage AdImage;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            // OnTick leads to CountdownComplete when the countdown reaches zero, in addition to
            // the completion callback given to InitTimeCountdown.
            Countdown.SetTickListener(OnTick);
            oldSprite = AdImage.sprite;
            if (_playerModule.HasBuyNoAds(out _))
            {
                AdImage.sprite = await this.LoadAssetAsync<Sprite>(NoAdsImage);
            }
            // OnOpen reports failure when ResetCountdown finds the countdown already over.
            return ResetCountdown();
        }

        private bool ResetCountdown()
        {
            var serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            var startTime = _entity.GetLongProperty((int) ENTITY_PROP.PROP_REVIVE_STAMP);
            var buildStamp = _entity.GetIntProperty((int) ENTITY_PROP.PROP_BUILD_TIME);
            // A revive stamp of 0 means no start yet, so it never counts as expired; e.g. start
            // 1000, build 60, server 1070 gives 1070 >= 1060, so it logs a warning and returns
            // false.
            if (startTime > 0 && serverStamp >= startTime + buildStamp)
            {
                vFrame.Core.Loggers.Logger.Warning(global::Game.Constant.LogTagDef.View, "CountdownPopup expired now:{0} start:{1} buildTime:{2}", serverStamp, startTime, buildStamp);
                return false;
            }
            // With no start stamp the countdown runs from now: server 2000, build 60 gives 2060;
            // with start 1000 it gives 1060.
            var endTime = buildStamp + (startTime > 0 ? startTime : serverStamp);
            Countdown.InitTimeCountdown(endTime, CountdownComplete);
            return true;
        }

        private void OnTick(long countdown)
        {
            // Only a countdown at or below zero completes; positive ticks do nothing here.
            if (countdown > 0) return;
            CountdownComplete();
        }

        private void CountdownComplete()
        {
            // The ad goods info is decremented while the entity is still registered, then the
            // entity is removed by id.
            _adGoodsModule.DecAdGoodsInfo(_entity);
            _goodsModule.RemoveSingleGoods(_entity.EntityId, false);
        }

        [Event(global::Game.Constant.EventIdDef.NoAdsBegin)]
        public async UniTaskVoid OnNoAdsBegin(IEvent e)
        {
            AdImage.sprite = await this.LoadAssetAsync<Sprite>(NoAdsImage);
        }

        [Event(global::Game.Constant.EventIdDef.NoAdsEnd)]
        public void OnNoAdsEnd(IEvent e)
        {
            AdImage.sprite = oldSprite;
        }
    }
}

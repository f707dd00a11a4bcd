/*
 * Shows the physical cost and time of felling a resource tree or mining ore. On confirmation it
 * checks reserves, physical and a worker before handing an ObResourcesContext to the callback set
 * by SetFellingCallBack. OnOpen builds the view, which derives _currentFellingInfo from tree stage
 * config or ore quality and star config, and may then open a power gift when physical is short.
 * The cost text is white when affordable and red otherwise, and is recoloured when a Power
 * resource is added. The time is shown only above 3, switching to a Pro countdown when a felling
 * boost or the Craftsman activity raises the speed.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.ManualShop;
using Hotfix.Game.UI.TimeLimitGift;
using UnityEngine;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.ResourcesConf;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.UI;
using Convert = System.Convert;

namespace Hotfix.Game.UI.Popup
{
    /// <summary>
    /// Felling data handed to the callback: time needed, physical consumed and resource kind; ore
    /// always gets a time of 3.
    /// </summary>
    public class ObResourcesContext
    {
        public int Time;
        public int Consume;
        public GoodsTypeDef GoodsType;
        
        public ObResourcesContext(int time,int consume, GoodsTypeDef goodsType)
        {
            Time = time;
            Consume = consume;
            GoodsType = goodsType;
        }
    }
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/FellingTreePopup.prefab")]
    public class FellingTreePopup : UIObject
    {
        [Component("PanelBG")]
        public Transform PanelBg;
        [SubView("PanelBG/CommonComponentsGridSlider")]
        public CommonComponentsGridSlider Slider;
        [Component("PanelBG/ButtonFelling/TextValue")]
        public UIText TextValue;
        [Component("PanelBG/ButtonFelling/ImagePower")]
        public UIImage ImagePower;
        [SubView("PanelBG/ImageTime")]
        public TimeCountdownItem ImageTimeBG ;
        [SubView("PanelBG/TimeCountdownPro")]
        public TimeCountdownProItem CountdownPro;
        
        /// <summary>
        /// Property keys read from the goods entity, followed by two event ids this popup
        /// dispatches.
        /// </summary>
        private const int GoodsIdProperty = 201;
        private const int GoodsTypeProperty = 208;
        private const int GrowthSessionProperty = 221;
        private const int ReserveOfResourcesProperty = 223;
        private const int OreQualityProperty = 244;
        private const int OreStarProperty = 245;
        private const int IsFurnishedCabinetProperty = 258;
        private const int UIHideEvent = 1149;
        private const int RedRefreshNoticeEvent = 1185;

        private GoodsEntity _entity;
        /// <summary>
        /// Felling callback, invoked at most once per successful click and cleared on close.
        /// </summary>
        private Func<ObResourcesContext,UniTask> _func;
        private ObResourcesContext _currentFellingInfo;
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private readonly DailyGiftModule _dailyGiftModule = GetModule<DailyGiftModule>();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        private readonly ManualShopModule _manualShopModule = GetModule<ManualShopModule>();
        private readonly TimeLimitGiftModule _timeLimitGiftModule = GetModule<TimeLimitGiftModule>();
        private readonly GuideTipsArrowModule _guideTipsArrowModule = GetModule<GuideTipsArrowModule>();
        
        /// <summary>
        /// Checks run in order: no reserve does nothing; short physical opens a shop or daily gift
        /// view and stops; a missing worker shows a notice and stops; otherwise the callback runs
        /// and the popup is recycled.
        /// </summary>
        [ComponentEvent("PanelBG")]
        [ComponentEvent("PanelBG/ButtonFelling")]
        public async UniTaskVoid OnBtnFellingClick()
        {
            if (_entity.GetIntProperty(ReserveOfResourcesProperty) <= 0)
            {
                return;
            }
            
            if (!_sceneModule.HaveEnoughPhysical(_currentFellingInfo.Consume))
            {
                // The shop panel opens when free gifts remain or the second physical-shortage
                // guide tip is not done; otherwise the daily gift opens if available and due, and
                // the shop panel opens as the fallback.
                if (_manualShopModule.GetFreeGiftNum() > 0 || 
                    !_guideTipsArrowModule.IsArrowTipsDone(GuideTipsId.SecondPhysicalNoEnough))
                {
                    await View.CreateTopView<ManualShopPanel>(GetDestroyCancellationToken());
                }
                else if (_dailyGiftModule.DailyGiftAvailable() && _dailyGiftModule.DailyGiftNeedShow())
                {
                    await View.CreateTopView<DailyGiftWindow>(GetDestroyCancellationToken());
                }
                else
                {
                    await View.CreateTopView<ManualShopPanel>(GetDestroyCancellationToken());
                }

                return;
            }

            // Entities with the furnished-cabinet flag skip the worker check; UseWorker is only
            // called for the others because of the short-circuit.
            if (!_entity.GetBooleanProperty(IsFurnishedCabinetProperty) &&
                !_sceneModule.UseWorker(_entity.GoodsIndex))
            {
                _guideTipsArrowModule.OnResponseTime(GuideTipsResponseTime.WorkerNoEnough);
                Hotfix.Engine.Base.Singletons.Singleton<Hotfix.Engine.HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_NO_WORKER");
                GameApp.Instance().GetEventDispatcher().DispatchEvent(RedRefreshNoticeEvent);
                return;
            }

            // The returned UniTask is not awaited, so recycling happens without waiting for the
            // callback to finish.
            _func?.Invoke(_currentFellingInfo);
            CountdownPro.RecyclePopup();
            Recycle();
        }
        
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.None)]
        public void OnBackgroundClick()
        {
            // Reports the hide with the entity id before recycling.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIHideEvent,_entity.EntityId);
            CountdownPro.RecyclePopup();
            Recycle();
        }
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            // UpdateView must run first because MarkNoPhysical reads the _currentFellingInfo it
            // builds.
            await UpdateView();
            await MarkNoPhysical();
            return true;
        }

        public void SetFellingCallBack(Func<ObResourcesContext,UniTask> func)
        {
            _func = func;
        }
        /// <summary>
        /// When the reserve is zero or less, it returns before building the felling info or
        /// touching the cost and time widgets.
        /// </summary>
        private async UniTask UpdateView()
        {
            // Scenes with id 4 and above use a different currency icon for the cost.
            if (_sceneModule.CurrentSceneId >= 4)
            {
                ImagePower.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Coins/Texures/", "HomeCurrency1-1.png"));
            }
            var grownCount = _entity.GetIntProperty(GrowthSessionProperty);
            var harvestCount = _entity.GetIntProperty(ReserveOfResourcesProperty);
            if (harvestCount <= 0)
            {
                return;
            }

            await Slider.RefreshGridLayOut(grownCount, harvestCount);
            _currentFellingInfo = CreateFellingInfo();
            if (_currentFellingInfo == null)
            {
                return;
            }

            var colorHex = _sceneModule.HaveEnoughPhysical(_currentFellingInfo.Consume) ? "FFFFFF" : "FF0000";
            TextValue.text = $"<color=#{colorHex}>{_currentFellingInfo.Consume}</color>";
            var needTime = _currentFellingInfo.Time;
            // A time of 3 or less, which includes all ore, hides the time display.
            if (needTime > 3)
            {
                float attributeUpFloat = 0;
                // The hero felling boost only counts for times of at least 100, while the
                // Craftsman activity value from function config 66 is added for any time above 3.
                // Both are percentage points.
                if (needTime >= 100)
                {
                    var attributeCount = _heroModule.GetAttributeCount(NpcAttributeType.Felling);
                    if (attributeCount != null && attributeCount.AttributeUp > 0)
                    {
                        attributeUpFloat += attributeCount.AttributeUpFloat;
                    }
                }
                
                if (_activityModule.HasValidActivity(ActivityType.Craftsman,false))
                {
                    attributeUpFloat += FunctionUtils.GetIntValue(66);
                }

                
                if (attributeUpFloat > 0)
                {
                    ImageTimeBG.SetActive(false);
                    CountdownPro.SetActive(true);
                    // The boosted time is the base divided by one plus the boost percent, rounded.
                    // For example, 200 with 20 plus 10 points gives 200 / 1.3 = 153.8, shown as
                    // 154 against a base of 200.
                    CountdownPro.InitTime(needTime,Mathf.RoundToInt((needTime/(1 + attributeUpFloat * 0.01f))));
                    CountdownPro.SetPropertyType(NpcPropertyType.Felling,needTime);
                    return;
                }
                ImageTimeBG.InitTime(_currentFellingInfo.Time,true);
                return;
            }

            ImageTimeBG.SetActive(false);
        }

        /// <summary>
        /// Returns null for types other than resource tree or ore, and when no config record
        /// matches.
        /// </summary>
        private ObResourcesContext CreateFellingInfo()
        {
            var goodsType = _entity.GetIntProperty(GoodsTypeProperty);
            var configReader = GameApp.Instance().GetConfigReader();
            var resourceId = _entity.GetIntProperty(GoodsIdProperty);

            
            if (goodsType == (int) GoodsTypeDef.ResourcesTree)
            {
                var cutDown = _entity.GetIntProperty(GrowthSessionProperty);
                var harvestCount = _entity.GetIntProperty(ReserveOfResourcesProperty);
                // The stage counts felled sessions plus one, capped at the grown count. With 5
                // grown, reserve 5 gives stage 1, reserve 2 gives stage 4, and reserve 0 gives
                // min(5, 6) = 5.
                var stage = Math.Min(cutDown,cutDown -harvestCount + 1);
                var treeConfig = configReader
                    .GetRecord<ResourcesConf_ResourceTree_Record>(
                        nameof(ResourcesConf_ResourceTree_Record.ResourcesId),
                        resourceId,
                        nameof(ResourcesConf_ResourceTree_Record.Stage),
                        stage);
                if (treeConfig == null)
                {
                    return null;
                }

                return new ObResourcesContext(treeConfig.Time, treeConfig.Consume, GoodsTypeDef.ResourcesTree);
            }
            if (goodsType == (int) GoodsTypeDef.Ore)
            {
                
                // Missing quality or star properties default to level One.
                var resourceQuality =
                    _entity.GetIntProperty(OreQualityProperty,
                        (int) ResourceQuality.One);
                var resourceStar =
                    _entity.GetIntProperty(OreStarProperty,
                        (int) ResourceStar.One);
                var oreConfig = GoodsUtils.GetMineralStarRecode(resourceId, resourceQuality, resourceStar);
                if (oreConfig == null)
                {
                    return null;
                }
                return new ObResourcesContext(3, oreConfig.Physical, GoodsTypeDef.Ore);
            }

            return null;
        }
        
        [Event(EventIdDef.ResourcesAddRefresh)]
        public void OnResourcesRefresh(IEvent e)
        {
            // The popup may already be destroyed when the event arrives.
            if (GameObject == null)
            {
                return;
            }
            
            var data = e.GetContext() as ResourceAddedEventContext;
            // Only Power additions affect affordability; other resources, or no felling info,
            // leave the text unchanged.
            if (data == null || data.ResourceType != ResourceType.Power || _currentFellingInfo == null)
            {
                return;
            }
                
            var colorHex = _sceneModule.HaveEnoughPhysical(_currentFellingInfo.Consume) ? "FFFFFF" : "FF0000";
            TextValue.text = $"<color=#{colorHex}>{_currentFellingInfo.Consume}</color>";
        }
        
        public override void SetPanelPosition(Vector3 wp, Vector2 offset)
        {
            var app = GameApp.Instance();
            var sp = app.SceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Transform as RectTransform, sp, app.SceneCamera, out var lp);
            PanelBg.localPosition = lp + offset;
            SendCheckUIInScreenEvent(PanelBg as RectTransform);
        }
        
        protected override bool OnClose()
        {
            // Clears the callback and felling info so a reused popup cannot fire the old callback.
            _func = null;
            _currentFellingInfo = null;
            CountdownPro.RecyclePopup();
            return  base.OnClose();
        }
        
        /// <summary>
        /// Opens the power gift only when felling info exists, physical is short, and the guide
        /// module's response for physical shortage returns true.
        /// </summary>
        private async UniTask MarkNoPhysical()
        {
            if (_currentFellingInfo == null || _sceneModule.HaveEnoughPhysical(_currentFellingInfo.Consume))
            {
                return;
            }
            if (!_guideTipsArrowModule.OnResponseTime(GuideTipsResponseTime.PhysicalNoEnough))
            {
                return;
            }

            await _timeLimitGiftModule.OpenPowerGift();
        }
    }
}

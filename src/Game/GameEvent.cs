using Game.Constant;

namespace Hotfix.Game
{
    /// <summary>
    /// Names under which the scene module, states and views send events; each is the EventIdDef
    /// event its listeners take, with the same context. A scene load is sent as the five load
    /// priorities in order (blocks and areas, goods, heroes, the other modules), so each listener
    /// group loads once and after the ones it depends on.
    /// </summary>
    public enum GameEvent
    {
        SCENE_HAS_LOADED = EventIdDef.LoadScenePriority10,
        BLOCK_HAS_LOADED = EventIdDef.LoadScenePriority20,
        AREA_HAS_LOADED = EventIdDef.LoadScenePriority30,
        GOODS_HAS_LOADED = EventIdDef.LoadScenePriority40,
        EARN_MODULE_HAS_LOADED = EventIdDef.LoadScenePriority50,

        ON_BEFORE_ENTER_SCENE = EventIdDef.BeforeEnterScene,
        ON_AFTER_ENTER_SCENE = EventIdDef.AfterEnterScene,
        BEGIN_ENTER_GAME_HTTP_REQUEST = EventIdDef.EnterGame,
        END_ENTER_GAME_HTTP_REQUESET = EventIdDef.EnterGameAfter,

        SCENE_RESOURCE_ADDED = EventIdDef.ResourcesAddRefresh,
        SCENE_RESOURCE_CONSUMED = EventIdDef.ResourcesSubRefresh,
        SCENE_HAS_UPGRADE = EventIdDef.SceneLevelChange,
        SCENE_KEY_HAS_CHANGED = EventIdDef.SceneKeyChange,
        WORKER_HAS_CHANGED = EventIdDef.WorkerResourcesRefresh,
        START_WORKER_COUNTDOWN = EventIdDef.WorkerUse,
        UNLIMITED_POWER_HAS_CHANGED = EventIdDef.RefreshUnlimitedPower,

        UIPlayEffect = EventIdDef.UIPlayEffect,
        PlayUIDropEffect = EventIdDef.UIPlayEffect,
        BoardUIMaterialAdd = EventIdDef.UIMaterialAdd,
        GoldExchangeNoAds = EventIdDef.NoAdsBegin,
        ShowOperationTipView = EventIdDef.MergeDisappearEffect,
        ShowOperationEffectView = EventIdDef.MergeAppearEffect,

        ManualShop_BuyGift = EventIdDef.ManualPurchase,
        ManualShop_OpenGoldNotEnough = EventIdDef.ShowConfirmWindow,
        ManualShop_ReceiveScratcher = EventIdDef.ShowScratcherWindow,

        /// <summary>
        /// A goods view starts and ends being dragged (context: its entity id); numbered apart
        /// from the other event ids.
        /// </summary>
        GoodsBeginDrag = 3003,
        GoodsEndDrag = 3004,
    }
}

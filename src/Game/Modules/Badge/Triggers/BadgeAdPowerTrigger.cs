/*
 * Gives 1 when an ad can be shown in the current scene and 0 otherwise. The modules are looked up
 * once in the constructor. The declared events cover scene entry, ad completion, ad countdown and
 * scene level changes.
 */
using Game.Constant;
using System.Collections.Generic;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;

namespace Hotfix.Game.Modules.Badge.Triggers
{
    public class BadgeAdPowerTrigger : BadgeTrigger
    {
        private readonly PlayerModule _playerModule;
        private readonly SceneModule _sceneModule;

        public BadgeAdPowerTrigger(BadgeTreeNode node, object context) : base(node, context)
        {
            _playerModule = GetModule<PlayerModule>();
            _sceneModule = GetModule<SceneModule>();
        }

        protected override IReadOnlyCollection<EventIdDef> GetInterestEvents()
        {
            return new EventIdDef[]
            {
                EventIdDef.AfterEnterScene,
                EventIdDef.PlayAdFinish,
                EventIdDef.AdCountdownFinish,
                EventIdDef.SceneLevelChange
            };
        }

        protected override int GetValue()
        {
            // Scene 1 is gated by level: below the value FunctionUtils returns for 58, the badge
            // stays 0 without asking about ads.
            if (_sceneModule.CurrentSceneId == 1 && _sceneModule.CurrentLevel < FunctionUtils.GetIntValue(58))
            {
                return 0;
            }
            // Scene 1 checks AdvertisingCafe and every other scene checks AdvertisingIsland. For
            // example, scene 2 skips the level gate and asks about AdvertisingIsland for the
            // player's UID.
            if (!AdvertisingUtils.CanShowAdvertising(_sceneModule.CurrentSceneId == 1 
                                                         ? AdvertisingType.AdvertisingCafe 
                                                         : AdvertisingType.AdvertisingIsland, _playerModule.UID))
            {
                return 0;
            }
            return 1;
        }

        protected override object GetCustomValue()
        {
            return null;
        }
    }
}

/*
 * Answers whether travel destinations are unlocked by asking the area, scene and activity modules.
 * OnActivate resolves those modules, so the checks work only after activation. IsTravelUnlock
 * dispatches on a lock type and a condition value. IsOpenParadiseBay reads a fixed deblocking
 * config record and compares a scene property against that record's Condition.
 */
using Game.Core.Configs;
using GameApp = Game.GameApp;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Scene;
using Hotfix.Engine.Module;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.SceneConf;
using XlsxConvert.Auto.Uideblocking;

namespace Hotfix.Game.Modules.Travel
{
    public class TravelModule : ModuleBase
    {
        private const int UnLockParadiseBayId = 113;

        private readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();
        private AreaModule _areaModule;
        private SceneModule _sceneModule;
        private ActivityModule _activityModule;

        protected override void OnActivate() {
            base.OnActivate();
            _areaModule = this.GetModule<AreaModule>();
            _sceneModule = this.GetModule<SceneModule>();
            _activityModule = this.GetModule<ActivityModule>();
        }

        public SceneConf_Scene_Record GetSceneConfig(int id) {
            return _reader.GetRecord<SceneConf_Scene_Record>("Scene", id);
        }

        public bool IsTravelUnlock(int lockType, int condition) {
            // Enum.TryParse accepts any numeric string, so an undefined lockType still parses. It
            // then matches no case and reaches the final return false.
            if (!System.Enum.TryParse(lockType.ToString(), out TravelLockType type)) {
                return false;
            }

            if (type == TravelLockType.DefUnlock) {
                return true;
            }

            // Every lock other than DefUnlock needs a positive condition, so AreaLock with 0 stays
            // locked.
            if (condition <= 0) {
                return false;
            }

            switch (type) {
                case TravelLockType.AreaLock: {
                    var area = _areaModule.GetArea(1, condition);
                    // A null area also fails this property pattern.
                    return area is {State: AreaState.Activated};
                }
                case TravelLockType.ActivityLock: {
                    if (System.Enum.TryParse(condition.ToString(), out ActivityType e)) {
                        return _activityModule.HasValidActivity(e, true);
                    }

                    break;
                }
                case TravelLockType.LevelLock: {
                    var sceneEntity = _sceneModule.GetScene(1);
                    // If the scene is missing, the lifted comparison null >= condition is false,
                    // so the lock stays closed.
                    return sceneEntity?.GetIntProperty(102) >= condition;
                }
            }

            return false;
        }

        public bool IsOpenParadiseBay() {
            var record = _reader.GetRecord<Uideblocking_Uideblocking_Record>("Id", UnLockParadiseBayId);
            var scene = _sceneModule.GetScene(record.Scene);
            if (scene == null) return false;
            return scene.GetIntProperty(102) >= record.Condition;
        }
    }
}

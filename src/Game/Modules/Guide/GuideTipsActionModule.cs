/*
 * Decides whether the arrow hint is shown for a resource type. The hint config for that type must
 * exist, belong to the current scene and have Type 1, and none of the areas listed in its Event
 * field may be in state 0. AreaModule and SceneModule are cached on activation, so queries are
 * valid only after activation.
 */
using System.Globalization;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Scene;

namespace Hotfix.Game.Modules.Guide
{
    public class GuideTipsActionModule:ModuleBase
    {
        private AreaModule _areaModule;
        private SceneModule _sceneModule;
        protected override void OnActivate()
        {
            base.OnActivate();
            _areaModule = GetModule<AreaModule>();
            _sceneModule = GetModule<SceneModule>();
        }
        
        /// <summary>
        /// Splits the list on '|'. For example "3|7" checks area 3, then area 7. It returns true at
        /// the first existing area whose state has numeric value 0. Unparseable ids and missing
        /// areas are skipped, and an empty list returns false.
        /// </summary>
        private bool AreaIsUnLocked(string stringArea)
        {
            var arears = stringArea.Split('|');
            foreach (var stringValue in arears)
            {
                if (!double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture,  out var value))
                {
                    continue;
                }

                // The id is parsed as a double and cast, so a fractional id is truncated.
                var area = _areaModule.GetArea((int)value);
                if(area == null) continue;
                if ((int) area.State == 0)
                {
                    return true;
                }
            }

            return false;
        }
        
        public bool IsShowArrowTips(ResourcesTypeDef type)
        {
            var record = GuideUtils.GetHintConf((int)type);
            if (record == null)
            {
                return false;
            } 
            if(record.Scene != _sceneModule.CurrentSceneId) 
            {
                return false;  
            }
            if (record.Type != 1)  // 1是解锁区域，需要箭头
            {
                return false;  
            }
            // Any listed area in state 0 hides the arrow.
            if (AreaIsUnLocked(record.Event))
            {
                return false;//解锁了就不显示箭头的
            }

            return true;
        }
    }
}

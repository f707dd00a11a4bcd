/*
 * Holds one scene area built from a fog config record. The fixed settings are copied once in the
 * constructor, while State and KeyView stay writable so other scene code can move the area through
 * its states.
 */
using Clientproto;


using XlsxConvert.Auto.FogConf;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 场景区域
    /// </summary>
    public class Area
    {
        public readonly int Id;

        public readonly int Keys;
        public readonly int LevelLimit;
        public readonly int UnlockNpc;
        public readonly string Prefab;
        public readonly int PayId;
        public readonly string AreaName;
        public AreaState State;

        /// <summary>
        /// 是否显示了钥匙解锁动画
        /// </summary>
        public bool KeyView;

        /// <summary>
        /// The fog names come from Id alone, so area 3 gives Fog-3 and Fog-3.png.
        /// </summary>
        public string FogName => $"Fog-{Id}";

        public string FogResourceName => $"Fog-{Id}.png";

        public readonly int AudioId;
        public readonly AreaType AreaType;
        public readonly int UnlockReward;

        public Area(FogConf_Fog_Record area)
        {
            Id = area.Area;
            Keys = area.Stars;
            LevelLimit = area.LevelLimit;
            UnlockNpc = area.UnlockNpc;
            Prefab = area.Resource;
            PayId = area.Pay;
            AreaName = area.AreaName;
            // Every area starts Locked whatever the config says; MainSceneAreas.LoadAreas then
            // overwrites this with the server state.
            State = AreaState.Locked;
            AreaType = (AreaType)area.AreaType;
            UnlockReward = area.Magic;
            AudioId = area.Audio;
        }
    }
}

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// 场景定义常量
    /// </summary>
    public static class SceneDef
    {
        /// <summary>
        /// 无场景（特殊值，用于表示该区域不跳转场景）
        /// </summary>
        public const int NoneSceneId = 0;

        /// <summary>
        /// 主场景（大地图）场景ID
        /// </summary>
        public const int MainSceneId = 1;

        /// <summary>
        /// Another name of the main scene id.
        /// </summary>
        public const int MainId = MainSceneId;

        /// <summary>
        /// 神秘小岛场景ID
        /// </summary>
        public const int MysterySceneId = 2;

        /// <summary>
        /// 天堂湾场景ID
        /// </summary>
        public const int ParadiseBaySceneId = 3;

        /// <summary>
        /// 活动列表最小ID起始
        /// </summary>
        public const int ActivitySceneIdMin = 4;
        
        /// <summary>
        /// 海盗船场景ID
        /// </summary>
        public const int PirateIslandId = 4;
        
        /// <summary>
        /// 梦幻岛屿场景ID
        /// </summary>
        public const int MythicalIsland = 5;

        /// <summary>
        /// 判断是否为活动场景
        /// </summary>
        /// <param name="sceneId">场景ID</param>
        /// <returns>是否为活动场景</returns>
        public static bool IsActivityScene(int sceneId)
        {
            // Every id at or above 4 counts as an activity scene. A new non-activity scene must
            // therefore use an id below 4, or this check must change.
            return sceneId >= ActivitySceneIdMin;
        }
    }
}

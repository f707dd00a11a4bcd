/*
 * Scene area contract: LoadAreas fills the areas for a scene id from Clientproto.Area data, and
 * RemoveAllAreas clears them. Lookups go by id, by AreaType or by the next area to unlock, and the
 * On methods take notice of scene, NPC and goods changes.
 */
using System.Collections.Generic;
using Clientproto;

namespace Hotfix.Game.Modules.Scene
{
    public interface ISceneAreas
    {
        void LoadAreas(int sceneId, IEnumerable<Clientproto.Area> data);

        void RemoveAllAreas();

        Area GetArea(int areaId);

        IEnumerable<Area> GetAreas(AreaType areaType);

        bool IsAboutToUnlockArea(int areaId);

        Area GetNextUnlockArea(AreaType areaType);


        void OnSceneKeyChange();
        void OnSceneLevelChange();
        void OnAfterEnterScene();
        void OnNpcAdd();
        
        void OnNewGoods(int goodsId);
        void OnAddGoods(int goodsId);
        
        bool ActiveArea(int areaId);
        
        bool SceneAlreadyInitialized(out List<Area> areas);
        List<Area> GetUnactivatedAreas();
    }
}

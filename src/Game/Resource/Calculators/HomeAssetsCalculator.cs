using System.Collections.Generic;
using Hotfix.Engine.Resource;
using Object = UnityEngine.Object;

namespace Hotfix.Game.Resource.Calculators
{
    /// <summary>
    /// Collects the assets the home screen preloads; each call rebuilds the list from empty.
    /// </summary>
    public class HomeAssetsCalculator : PreloadAssetsCalculator
    {
        public override IEnumerable<PreloadInfo> CalculatePreloadAssets(object context = null)
        {
            // The same list instance is reused, so an earlier result is emptied by the next call.
            Assets.Clear();
            AddGoodsAsset();
            AddLevelUpAsset();
            AddPlotAsset();
            AddTaskAsset();
            AddPhotoAlbumAsset();
            return Assets;
        }

        private void AddGoodsAsset()
        {
            Assets.Add(new PreloadInfo("Assets/Bundles/Objects/Goods/Prefabs/Goods.prefab", typeof(Object)));
        }

        private void AddLevelUpAsset()
        {
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/LevelUp/Prefabs/LevelUpDialog.prefab", typeof(Object)));
        }
        
        private void AddPlotAsset()
        {
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotPanel.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_1.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_2.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_3.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_4.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_5.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_6.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_7.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/PlotNPC_8.prefab", typeof(Object)));
        }
        
        private void AddTaskAsset()
        {
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Task/Prefabs/NewTaskDialog.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Task/Prefabs/TaskCompletedDialog.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Task/Prefabs/TaskCompletedItem.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskGoodsItem.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskItem.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskRewardItem.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskDialog.prefab", typeof(Object)));
        }
        
        private void AddPhotoAlbumAsset()
        {
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/CharacterCollectingGoods.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/CharacterCollection.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/CharacterItem.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoAlbumDialog.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsInfoDialog.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsInSceneItem.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsItem.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsList.prefab", typeof(Object)));
            Assets.Add(new PreloadInfo("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/TabButtonItem.prefab", typeof(Object)));
        }
    }
}

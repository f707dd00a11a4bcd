/*
 * Dialog that lists the castle's reward sets per level in up to five slots. Each refresh reads the
 * castle's config id and its construct level (1 if unset), then parses the rewards for all levels.
 * It shows one slot per reward level and hides the rest, and refreshes each shown slot with that
 * level's rewards and the current level. The close button plays the close animation once and then
 * recycles.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Utils;
using vFrame.UI;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleGodBeastDialog.prefab")]
    [UIView(ViewLayer.Dialog)]
    public class CastleGodBeastDialog : UIPanel
    {
        private GoodsEntity _castleEntity;

        private bool _isClickClose = false;

        /// <summary>
        /// The item views and their GameObjects are bound to the same five paths, so both lists
        /// share indexes.
        /// </summary>
        [SubView("SafeArea/ImageBG/GodBeastItem${range}", 1, 5)]
        public System.Collections.Generic.List<GodBeastItem> GodBeastItems;
        
        [GameObject("SafeArea/ImageBG/GodBeastItem${range}", 1, 5)]
        public System.Collections.Generic.List<UnityEngine.GameObject> GodBeastTransItems;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);

            _castleEntity = context as GoodsEntity;
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {

            await UpdateView();
            return await base.OnRefresh(context);
        }

        private async UniTask UpdateView()
        {
            int castleId = _castleEntity.GetIntProperty((int) GoodsPropertyKeyDef.GoodsConfigIDKey);
            int level = _castleEntity.GetIntProperty((int) GoodsPropertyKeyDef.ConstructLevelKey, 1);
            var dict = CastleUtils.ParseCastleAllLevelRewardItems(castleId);
            // The slot at index i reads key i + 1, so the parsed rewards are expected to be keyed
            // by level starting at 1. With three levels, slots 0 to 2 show levels 1 to 3, and
            // slots 3 and 4 are hidden.
            int rewardCount = dict.Keys.Count;
            for (int i = 0; i < GodBeastItems.Count; i++)
            {
                GodBeastTransItems[i].gameObject.SetActive(i < rewardCount);
                if (i < rewardCount)
                {
                    BeastItemContext context = new BeastItemContext(dict[i + 1], level);
                    await GodBeastItems[i].Refresh(context);                    
                }
            }
        }
        
        #region View event

        [ComponentEvent("SafeArea/ImageBG/ImageTitleContent/ImageCloseBg/ButtonClose")]
        public async UniTaskVoid OnBtnCloseClick()
        {
            if(_isClickClose || GameObject == null)
                return;
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
        #endregion
    }
}

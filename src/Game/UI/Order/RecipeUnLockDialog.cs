/*
 * A dialog that lists the recipes newly unlocked by a level change. Its context is a trigger whose
 * result is either a scene level-up or a hero cooking property level-up. The old and new levels
 * are passed to OrderUtils to get the new recipe ids, which fill the layout group. Tapping
 * anywhere closes it, but taps are ignored during the first second after opening.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.Common.UILayoutGroup;

namespace Hotfix.Game.UI.Order
{
    [Asset(Path = "Assets/Bundles/UI/UIView/Order/Prefabs/RecipeUnLockDialog.prefab")]
    [UIView(viewLayer = "Dialog",useShieldLayer = false)]
    public class RecipeUnLockDialog:UIPanel
    {
        /// <summary>
        /// False during the first second after opening and again once closing has started.
        /// </summary>
        private bool _isClose;

        private List<int> _goodsIds = new List<int>();
        
        [SubView(Path = "SafeArea/ImageBG/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<NewRecipeItem> NewRecipeContent;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            
            NewRecipeContent.SetItemEnabledAction(OnItemEnabled);
            
            await Refresh(context);
            // Tied to the destroy token, so destroying the dialog cancels the wait.
            await UniTask.Delay(1000,cancellationToken:GetDestroyCancellationToken());
            _isClose = true;
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);

            RefreshData(context);
            
            // Clears earlier cells before the new count is set, so a refresh with a different
            // trigger doesn't leave stale items.
            NewRecipeContent.ClearItems();
            
            NewRecipeContent.ItemCount = _goodsIds.Count;
            
            NewRecipeContent.ForceRebuildItems();
            return true;
        }
        
        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="context"></param>
        public void RefreshData(object context)
        {
            //关卡等级刷新数据
            if (context is IUniversalTrigger trigger)
            {
                // A context that isn't a trigger, or a result of another type, leaves _goodsIds
                // unchanged, which is empty on the first open.
                var triggerResult = trigger.GetResult();

                var levelUpResult = triggerResult as UTRSceneLevelUp;
                if (levelUpResult != null)
                {
                    // Example: going from scene level 3 to 5 passes old level 3 and new level 5,
                    // so the ids cover recipes unlocked across that range.
                    _goodsIds = OrderUtils.ParseLevelChangedAddNewRecipes(RecipeConditionType.SceneLevel,
                        levelUpResult.OldLevel, levelUpResult.Level);
                }
                
                var propertyLevelUpResult = triggerResult as UTRHeroAttributePropertyLevelUp;
                if (propertyLevelUpResult != null)
                {
                    _goodsIds = OrderUtils.ParseLevelChangedAddNewRecipes(RecipeConditionType.CookingLevel,
                        propertyLevelUpResult.PropertyOldLevel, propertyLevelUpResult.PropertyLevel);
                }
            }
        }

        private async UniTaskVoid OnItemEnabled(NewRecipeItem item, int index)
        {
            // Each cell is opened with its goods id as the context.
            await item.Open(_goodsIds[index]);
        }

        [ComponentEvent(Path="/",EventType=ViewEventType.ButtonClick,SoundId = SoundIdDef.UIClick)]
        public async UniTaskVoid OnBackClick()
        {
            if (!_isClose)
            {
                return;
            }
            // Cleared before the animation so that taps during it do not start a second close.
            _isClose = false;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}

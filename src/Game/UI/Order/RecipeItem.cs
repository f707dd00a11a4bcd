/*
 * A list cell for one recipe id that shows its goods icon, whether it is locked, and the level it
 * needs, and passes qualifying taps to a callback. OnOpen stores the id and loads the recipe's
 * config record. OnRefresh draws the icon, the lock visuals, the requirement text and a background
 * that depends on lock state and recipe kind. A tap reaches the callback only when the record's
 * condition is met by the current scene level or by the hero's cooking level.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.OrderConf;

namespace Hotfix.Game.UI.Order
{
    public class RecipeItem : UIItem
    {
        private int _recipeId;

        private OrderConf_Recipe_Record _record;

        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        private readonly HeroModule _heroModule = GetModule<HeroModule>();

        /// <summary>
        /// Receives this item's Transform and recipe id, and is used to place a popup next to the
        /// item.
        /// </summary>
        private Func<Transform, int, UniTaskVoid> _callBack;

        [SubView(Path = "ItemIcon")]
        public ItemIcon ItemIcon;

        [GameObject(Path = "ItemIcon")]
        public GameObject ItemIconGameObject;
        
        [Component(Path = "TextLevel")]
        public UIText TextLevel;
        
        [Component(Path = "ItemIcon/ImageBG")]
        public UIImage ImageBG;

        [GameObject(Path = "ImageLock")]
        public GameObject ImageLock;

        [GameObject(Path = "ItemGray")]
        public GameObject ItemGray;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            
            SetData(context);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        public void SetData(object context)
        {
            // The context must be a boxed int recipe id.
            _recipeId = (int)context;
            var gameConfigReader = Singleton<GameApp>.Instance().GetConfigReader();
            // When no record matches, _record keeps its previous value, which is null for a newly
            // created item.
            if (!gameConfigReader.TryGetRecord<OrderConf_Recipe_Record>("Id", _recipeId, out var record))
            {
                return;
            }
            _record = record;
        }

        private async UniTask UpdateView()
        {
            var itemIconContext = ItemIconContext.FromConfig(ItemIconType.Goods, _recipeId);
            await ItemIcon.Refresh(itemIconContext);

            // A single lock flag drives every toggle below. A locked recipe hides and grays the
            // icon and shows the gray overlay, the level text and the lock image.
            var isUnLocked = OrderUtils.RecipeIsUnLocked(_recipeId);
            
            ItemIcon.SetGrayed(!isUnLocked);
            ItemIconGameObject.gameObject.SetActive(isUnLocked);
            ItemGray.gameObject.SetActive(!isUnLocked);
            TextLevel.transform.gameObject.SetActive(!isUnLocked);
            ImageLock.SetActive(!isUnLocked);
            
            //未解锁添加配方等级要求
            var textId = OrderUtils.IsAdvanceRecipe(_recipeId) ? "ID_LEVEL_LESS_COOK" : "ID_LEVEL_LESS_MAIN";
            // The required level passed to the text is the record's Condition. The text key
            // differs for advance and normal recipes.
            TextLevel.SetLocalizeId(textId,_record.Condition);
            
            var bgPath = GetItemBgPath();
            Sprite bgSprite = this.LoadAsset<Sprite>(bgPath);
            ImageBG.sprite = bgSprite;
        }

        /// <summary>
        /// Locked recipes use OrderItem1. Unlocked advance recipes use OrderItem2, and other
        /// unlocked recipes use OrderLabel4.
        /// </summary>
        private string GetItemBgPath()
        {
            string path = "Assets/Bundles/UI/UIView/Order/Textures/OrderItem1.png";
            if (!OrderUtils.RecipeIsUnLocked(_recipeId))
            {
                return path;
            }
           path = OrderUtils.IsAdvanceRecipe(_recipeId) 
                ? "Assets/Bundles/UI/UIView/Order/Textures/OrderItem2.png" 
                : "Assets/Bundles/UI/UIView/Order/Textures/OrderLabel4.png";
           return path;
        }


        /// <summary>
        /// 点击事件
        /// </summary>
        /// <param name="func"></param>
        public void SetClickCallBack(Func<Transform, int, UniTaskVoid> func)
        {
            _callBack = func;
        }

        [ComponentEvent(Path = "/", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public void ShowInfo()
        {
            //点击配方对应解锁条件不满足直接返回
            switch ((RecipeType)_record.ConditionTyps)
            {
                // Example: with Condition 5 and a current scene level of 4, the tap is ignored.
                case RecipeType.Normal:
                    if(_record.Condition > _sceneModule.CurrentLevel)
                        return;
                    break;
                case RecipeType.Advance:
                    // A missing cooking property count blocks the tap, like a level that is too
                    // low. Condition types other than the two listed always pass.
                    var propertyCount = _heroModule.GetPropertyCount(NpcPropertyType.Cooking);
                    if (propertyCount == null || _record.Condition > propertyCount.Level)
                        return;
                    break;
            }
            
            _callBack?.Invoke(Transform, _recipeId);
        }
    }
}

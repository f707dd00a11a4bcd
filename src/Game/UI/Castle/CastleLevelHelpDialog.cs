/*
 * Explains how a castle gains level experience: it shows the goods that add experience, the
 * castle's current stars, and a scrolling list of those same goods. OnOpen stores the castle
 * entity from the context, registers OnItemEnabled with the list, parses the experience goods in
 * SetData and then refreshes. UpdateView fills the images and rebuilds the list, whose items
 * OnItemEnabled opens with the id at their index. It then sets the star fills from the castle
 * level and score. OnClose drops the entity and the list.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.UI.Behaviours;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Utils;
using Hotfix.Game.UI.Common.UILayoutGroup;
using vFrame.UI;
using XlsxConvert.Auto.GoodsConf;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleLevelHelpDialog.prefab")]
    [UIView("Dialog")]
    public class CastleLevelHelpDialog : UIPanel
    {
        private GoodsEntity _castleEntity;
        private bool _isClickClose;
        /// <summary>
        /// Goods ids that add castle experience. SetData fills it before the first refresh;
        /// UpdateView and OnItemEnabled both index it, and OnClose clears it.
        /// </summary>
        private List<int> _addExpItems;

        [Component("SafeArea/ImageBG/ImageTopContent/ImageLeftContent/ImageLowGoods${range}", 1, 3)]
        public List<UIImage> ImageLowGoods;

        [Component("SafeArea/ImageBG/ImageTopContent/ImageMiddleContent/ImageMiddleGoods")]
        public UIImage ImageMiddleGoods;

        /// <summary>
        /// Five star fill images, whose fill amounts are driven by the castle level and stage
        /// score.
        /// </summary>
        [Component("SafeArea/ImageBG/ImageTopContent/ImageMiddleContent/Stars/ImageStar${range}/ImageFill${range}", 1, 5)]
        public List<UIImage> ImageStarFills;


        [Component("SafeArea/ImageBG/ImageTopContent/ImageRightContent/ImageRightGoods")]
        public UIImage ImageRightGoods;

        [SubView("SafeArea/ImageBG/ImageBottomContent/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<CastleAddExpItem> CastleAddExpItemContent;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _castleEntity = context as GoodsEntity;
            // Registered before SetData and Refresh, so the list rebuild in UpdateView opens its
            // items through OnItemEnabled with the parsed ids.
            CastleAddExpItemContent.SetItemEnabledAction(OnItemEnabled);
            SetData();
            await Refresh();
            return true;
        }

        private void SetData()
        {
            var foundationId = _castleEntity.GetIntProperty((int) GoodsProp.GoodsId);
            _addExpItems = CastleUtils.ParseCastleAddExpItems(foundationId);
            
            
        }
        
        
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }


        private void UpdateView()
        {
            // Only as many of the three top images as there are experience goods are shown; goods
            // beyond three appear only in the scroll list.
            for (int i = 0; i < ImageLowGoods.Count; i++)
            {
                ImageLowGoods[i].transform.gameObject.SetActive(i < _addExpItems.Count);
                if (i < _addExpItems.Count)
                {
                   var goodsPath = GoodsUtils.GetGoodsResourcesPath(_addExpItems[i]);
                   var goodsSprite = LoadAsset<UnityEngine.Sprite>(goodsPath);
                   ImageLowGoods[i].sprite = goodsSprite;
                }
            }
            
            // Clearing first, then setting ItemCount and forcing a rebuild, recreates every list
            // item from the current _addExpItems.
            CastleAddExpItemContent.ClearItems();
            CastleAddExpItemContent.ItemCount = _addExpItems.Count;
            CastleAddExpItemContent.ForceRebuildItems(false);

            var foundationId = _castleEntity.GetIntProperty((int) GoodsProp.GoodsId);
            var middlePath = GoodsUtils.GetGoodsResourcesPath(foundationId);
            ImageMiddleGoods.sprite = LoadAsset<UnityEngine.Sprite>(middlePath);

            
            var curLevel = _castleEntity.GetIntProperty((int) GoodsProp.CastleLevel, 1);
           
            var curStageBar = _castleEntity.GetIntProperty((int) GoodsProp.CastleLevelScore);
            var levelConfig = CastleUtils.GetCastleLevelConfig(foundationId, curLevel);
            // Without a level config the star fills are left as they were, even though the images
            // and list above are already updated.
            if (levelConfig == null)
            {
                return;
            }

            // Stars below the current level are full, the star at the level index shows score
            // divided by Stageexe, and later stars are empty. For example, level 2 with score 30
            // and Stageexe 60 gives fills 1, 1, 0.5, 0, 0.
            for (int i = 0; i < levelConfig.StageMax; i++)
            {
                var image = ImageStarFills[i];
                if (i < curLevel)
                {
                    image.fillAmount = 1;
                }
                else if (i == curLevel)
                {
                    image.fillAmount = (float)curStageBar / levelConfig.Stageexe;
                }
                else
                {
                    image.fillAmount = 0;
                }
            }

        }

        /// <summary>
        /// Opens each list item with the experience goods id at its index.
        /// </summary>
        private async UniTaskVoid OnItemEnabled(CastleAddExpItem item, int index)
        {
            await item.Open(_addExpItems[index]);
        }


        [ComponentEvent("SafeArea/ImageBG/ImageTitleContent/ImageCloseBg/ButtonClose", ViewEventType.ButtonClick, 0, 0,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        protected override bool OnClose()
        {
            _castleEntity = null;
            // The list is cleared and released together with the entity, so a reopen parses fresh
            // data in SetData.
            _addExpItems?.Clear();
            _addExpItems = null;
            return base.OnClose();
        }
    }
}

/*
 * Shows a help dialog for the foundation goods entity passed as the open context: which lower
 * goods merge into it, and which castle and rewards it leads to. OnOpen stores the entity and
 * calls Refresh, whose OnRefresh override runs UpdateView. UpdateView reads the foundation's goods
 * config, parses its underscore-separated ResourceHow and RewardDisplay strings into goods ids,
 * and loads a sprite into each image slot. The close button plays the panel close animation once
 * and then recycles the panel.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.UI.Behaviours;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.UI;
using XlsxConvert.Auto.GoodsConf;
using Object = UnityEngine.Object;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleHelpDialog.prefab")]
    [UIView("Dialog")]
    public class CastleHelpDialog : UIPanel
    {
        /// <summary>
        /// The foundation being explained. OnOpen sets it from the context and every refresh reads
        /// it; a context of another type leaves it null.
        /// </summary>
        private GoodsEntity _foundationEntity;
        /// <summary>
        /// Set on the first close tap, so taps during the close animation do not start a second
        /// animation and a second recycle.
        /// </summary>
        private bool _isClickClose;

        [Component("SafeArea/ImageBG/ImageTitle/TextTitle")]
        public UIText TextTile;

        [Component("SafeArea/ImageBG/MiddleArea/ImageContentLeft/Images/ImageLeftGoods")]
        public UIImage ImageLeftGoods;

        [Component("SafeArea/ImageBG/MiddleArea/ImageContentLeft/Images/ImageLeftGoods${range}", 1, 3)]
        public List<UIImage> ImageLeftMergeGoods;

        [Component("SafeArea/ImageBG/MiddleArea/ImageContentMiddle/Images/ImageMiddleTopGoods")]
        public UIImage ImageMiddleTopGoods;

        [Component("SafeArea/ImageBG/MiddleArea/ImageContentMiddle/Images/ImageMiddleFoundation")]
        public UIImage ImageMiddleFoundation;

        [Component("SafeArea/ImageBG/MiddleArea/ImageContentMiddle/Images/ImageMiddleGoods${range}",1,3)]
        public List<UIImage> ImageMiddleGoods;

        [Component("SafeArea/ImageBG/MiddleArea/ImageContentRight/Images/ImageCastle")]
        public UIImage ImageCastle;

        
        /// <summary>
        /// Four reward slots. UpdateView indexes 0 to 3 directly, so this list must hold at least
        /// four images.
        /// </summary>
        [Component("SafeArea/ImageBG/MiddleArea/ImageContentRight/Images/ImageRewardGoods${range}",1,4)]
        public List<UIImage> ImageRewardGoods;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _foundationEntity = context as GoodsEntity;
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            int foundationId = _foundationEntity.GetIntProperty((int) GoodsProp.GoodsId);
            var goodsConfig = GoodsUtils.GetGoodsConfig(foundationId);
            var resourcesList = ParseGoodsString(goodsConfig.ResourceHow);
            // ResourceHow must yield exactly three ids, in the order low goods, middle goods,
            // castle. Otherwise the error is logged and no image or title is changed, so the
            // dialog keeps whatever it showed before.
            if (resourcesList.Count != 3)
            {
                Logger.Error(global::Game.Constant.LogTagDef.Config, "Foundation How To Resources Config Error,foundationId:{0}",
                    foundationId);
                return;
            }
            var lowGoodsPath = GoodsUtils.GetGoodsResourcesPath(resourcesList[0]);
            var lowGoodsSprite = LoadAsset<Sprite>(lowGoodsPath);
            // The low goods sprite is loaded once and shared by every left merge image.
            foreach (var lowImage in ImageLeftMergeGoods)
            {
                lowImage.sprite = lowGoodsSprite;
            }

            // The middle goods appear both as the merge result on the left and as the inputs in
            // the middle column.
            var middleGoodsPath = GoodsUtils.GetGoodsResourcesPath(resourcesList[1]);
            var middleGoodsSprite = LoadAsset<Sprite>(middleGoodsPath);
            ImageLeftGoods.sprite = middleGoodsSprite;
            ImageMiddleTopGoods.sprite = middleGoodsSprite;
            foreach (var middleImage in ImageMiddleGoods)
            {
                middleImage.sprite = middleGoodsSprite;
            }

            // The foundation's own sprite comes from its goods id, not from ResourceHow.
            var foundationPath = GoodsUtils.GetGoodsResourcesPath(foundationId);
            var foundationSprite = LoadAsset<Sprite>(foundationPath);
            ImageMiddleFoundation.sprite = foundationSprite;

            var castlePath = GoodsUtils.GetGoodsResourcesPath(resourcesList[2]);
            var castleSprite = LoadAsset<Sprite>(castlePath);
            ImageCastle.sprite = castleSprite;

            // The dialog title is the castle's goods name, taken from the third ResourceHow entry.
            var castleName = GoodsUtils.GetGoodsName(resourcesList[2]);
            TextTile.text = castleName;

            // Slots beyond the parsed reward count are hidden, and reward ids past the fourth are
            // ignored. For example, "201_202" fills slots 0 and 1 and hides slots 2 and 3.
            var rewardGoods = ParseGoodsString(goodsConfig.RewardDisplay);
            for (int i = 0; i < 4; i++)
            {
                var active = i < rewardGoods.Count;
                ImageRewardGoods[i].gameObject.SetActive(active);
                if (active)
                {
                    var goodsPath = GoodsUtils.GetGoodsResourcesPath(rewardGoods[i]);
                    var goodsSprite = LoadAsset<Sprite>(goodsPath);
                    ImageRewardGoods[i].sprite = goodsSprite;
                }
            }
            
        }

         /// <summary>
         /// Splits on '_' and keeps only the parts that parse as int, so "101__abc_102" gives [101,
         /// 102]. An empty string gives an empty list.
         /// </summary>
         private List<int> ParseGoodsString(string howGoodsString)
         {
             var howGoodsArray = howGoodsString.Split('_');
             //拆分后跳过空白元素
             var resultList = new List<int>();
             foreach (var howGoods in howGoodsArray)
             {
                 if (int.TryParse(howGoods, out var value))
                 {
                     resultList.Add(value);
                 }
             }
 
             return resultList;
         }



        /// <summary>
        /// 关闭按钮
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG/ImageCloseBg/ButtonClose", ViewEventType.ButtonClick, 0, 0,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Ignores repeat taps and taps that arrive after the panel's GameObject is gone.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            // Recycle runs only after the close animation finishes; the animation is awaited with
            // the panel's destroy cancellation token.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}

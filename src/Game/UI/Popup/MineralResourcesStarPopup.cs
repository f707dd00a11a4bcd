/*
 * Draws a row of star fill images for an ore goods entity. Every star below the entity's current
 * stage-need value is full, the star at that index is filled in part by the current step, and
 * later stars are empty. OnOpen stores the GoodsEntity passed as context and then calls Refresh,
 * which leads through OnRefresh to UpdateView. The entity must therefore be set before any refresh
 * runs.
 */
using System.Collections.Generic;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.ThemeIsland;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.ResourcesConf;
using UnityEngine;
using UnityEngine.UI;
using GoodsModule = Hotfix.Game.Modules.Goods.GoodsModule;
using Image = vFrame.UI.UIImage;
using Text = vFrame.UI.UIText;
using Toggle = vFrame.UI.UIToggle;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/MineralResourcesStarPopup.prefab")]
    public class MineralResourcesStarPopup : UIObject
    {
        private GoodsEntity _goodsEntity;
        /// <summary>
        /// The range arguments 0 and 2 expand the ${range} placeholders into one image per index.
        /// UpdateView skips any star past the list's count.
        /// </summary>
        [Component("PanelBG/ImageStart${range}/ImageFill${range}", 0, 2)]
        public List<Image> ImageFills;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _goodsEntity = context as GoodsEntity;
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
            var curStageType = _goodsEntity.GetIntProperty(GoodsProto.GOODS_ORE_CURSTAGENEED, 1);
            var curStageValue = _goodsEntity.GetIntProperty(GoodsProto.GOODS_ORE_CURSTAGESTEP, 1);
            var mineType = _goodsEntity.GetIntProperty(201);

            var mineMaxLevel = GoodsUtils.GetMineralMaxLevel(mineType);
            // cfg.Starstage is the step count of the current level and is the divisor for the
            // partly filled star.
            var cfg = GoodsUtils.GetMineralCurrentLevelMaxStage(mineType, curStageType);

            for (var i = 0; i < mineMaxLevel; i++)
            {
                // GetFillAmountValue compares the zero-based loop index with the stage-need value,
                // so each star's fill depends only on its position relative to that value.
                var fillAmountValue = GetFillAmountValue(i, curStageType, curStageValue, cfg.Starstage);
                if (ImageFills.Count > i)
                {
                    ImageFills[i].fillAmount = fillAmountValue;
                }
            }
        }

        /// <summary>
        /// For example, with curLevel 2, stars 0 and 1 return 1, star 2 takes the partial fill, and
        /// stars 3 and up return 0.
        /// </summary>
        private float GetFillAmountValue(int index, int curLevel, int curStage, int maxStage)
        {
            if (index < curLevel)
            {
                return 1.0f;
            }
            else if (index == curLevel)
            {
                // A step of 1 gives an empty star. For example, curStage 3 with maxStage 4 gives
                // (3 - 1) / 4 = 0.5.
                return (float)(curStage - 1) / maxStage;
            }
            else
            {
                return 0.0f;
            }
        }
    }
}

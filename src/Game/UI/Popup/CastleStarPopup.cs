/*
 * Draws a castle's star progress for a goods entity. Stars below the current level are full, the
 * star at the level shows progress within its stage, and the rest are empty.
 * PlayCastleScaleAnimation enlarges the star at the current level, and RestPlayAnimation returns
 * every star to normal size.
 */
namespace Hotfix.Game.UI.Popup
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Engine.Views.Attributes;
    using Game.UI.Castle;
    using Cysharp.Threading.Tasks;
    using Engine.Views;
    using Entities;
    using Modules.Utils;
    using vFrame.UI;
    using XlsxConvert.Auto.ResourcesConf;
    using Hotfix.Common.Constant;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CastleStarPopup.prefab")]
    public class CastleStarPopup : UIObject
    {
        private GoodsEntity _goodsEntity;

        /// <summary>
        /// Bound through the ${range} placeholder with bounds 0 and 4; UpdateView indexes
        /// ImageFills up to StageMax, so StageMax must stay within the bound list's count.
        /// </summary>
        [Component("PanelBG/ImageStart${range}", 0, 4)]
        public List<Transform> ImageStars;

        [Component("PanelBG/ImageStart${range}/ImageFill${range}", 0, 4)]
        public List<UIImage> ImageFills;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _goodsEntity = context as GoodsEntity;
            await Refresh();
            return true;
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            UpdateView();
            return base.OnRefresh(context);
        }

        /// <summary>
        /// The level is compared with zero-based indexes, so the star whose index equals the level
        /// is the one in progress. For example, level 2, progress 30, Stageexe 100 and StageMax 5
        /// gives fills of 1, 1, 0.3, 0 and 0.
        /// </summary>
        private void UpdateView()
        {
            int castleLevel = _goodsEntity.GetIntProperty((int)GoodsProperty.CastleLevel, 1);
            int configId = _goodsEntity.GetIntProperty((int)GoodsProperty.ConfigId);
            int curProgress = _goodsEntity.GetIntProperty((int)GoodsProperty.TotalProgress);
            ResourcesConf_Castleproduce_Record config = CastleUtils.GetCastleLevelConfig(configId, castleLevel);
            if (config == null)
            {
                return;
            }
            for (int i = 0; i < config.StageMax; i++)
            {
                if (i < castleLevel)
                {
                    ImageFills[i].fillAmount = 1f;
                }
                else if (i == castleLevel)
                {
                    ImageFills[i].fillAmount = (float)curProgress / config.Stageexe;
                }
                else
                {
                    ImageFills[i].fillAmount = 0f;
                }
            }
        }

        /// <summary>
        /// Scales the star at index castleLevel to 1.6 and resets the others to 1. A level above
        /// the fill count leaves the scales untouched, and a level equal to the star count matches
        /// no star, so all of them end at normal size.
        /// </summary>
        public void PlayCastleScaleAnimation()
        {
            int castleLevel = _goodsEntity.GetIntProperty((int)GoodsProperty.CastleLevel, 1);
            if (castleLevel > ImageFills.Count)
            {
                return;
            }
            for (int i = 0; i < ImageStars.Count; i++)
            {
                if (castleLevel == i)
                {
                    ImageStars[i].localScale = new Vector3(1.6f, 1.6f, 1.6f);
                }
                else
                {
                    ImageStars[i].localScale = new Vector3(1f, 1f, 1f);
                }
            }
        }
        public void RestPlayAnimation()
        {
            foreach (Transform star in ImageStars)
            {
                star.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }
}

using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Common.Utils;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Exhibition
{
    /// <summary>
    /// 展览大厅道具升级弹窗
    /// </summary>
    [Asset(Path.ExhibitionUITable + "ExhibitionHelpLevelUpDialog.prefab")]
    [UIView(UILayer.Dialog)]
    public class ExhibitionHelpLevelUpDialog : UIPanel
    {
        //产品信息
        private GoodsEntity _entity;
        /// <summary>
        /// Binds ImageGoods1 to ImageGoods3 in order, so at most three chain items can be shown.
        /// </summary>
        [Component(Path.SafeArea + "ImageBG/ImageInfoContent/ImageGoods${range}", 1, 3)]
        public List<UIImage> ImageMiddleGoods;
        [Component(Path.SafeArea + "ImageBG/ImageInfoContent/ImageTarget")]
        public UIImage TargetGoods;
        [Component(Path.SafeArea + "ImageBG/TextMergeTips")]
        public UIText TextMergeTips;
        private bool _isClose = false;
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Any context that is not a GoodsEntity leaves _entity null, and UpdateView would then
            // throw when it reads the entity.
            _entity = context as GoodsEntity;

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
            int goodId = _entity.GetIntProperty((int)GoodsPropertyType.PiD);
            var goNames = ExhibitionHallUtils.GetMergeExhibitionGoodsItems(goodId);
            // Slots beyond the merge chain's length are hidden, and a chain longer than the slots
            // is cut off at the third item.
            for(int i = 0; i < ImageMiddleGoods.Count; i++)
            {
                var image = ImageMiddleGoods[i];
                ImageMiddleGoods[i].transform.gameObject.SetActive(i < goNames.Count);
                if (i < goNames.Count)
                {
                    var resPath = GoodsUtils.GetGoodsResourcesPath(goNames[i]);
                    var sprite = LoadAsset<Sprite>(resPath);
                    image.sprite = sprite;
                }
            }

            var targetPath = GoodsUtils.GetGoodsResourcesPath(goodId);
            Sprite spriteTarget = LoadAsset<Sprite>(targetPath);
            TargetGoods.sprite = spriteTarget;
            // Takes the last chain entry as the merge result for the tips text, so an empty chain
            // list throws here.
            var targetGoodsName = GoodsUtils.GetGoodsName(goNames[goNames.Count-1]);
            TextMergeTips.SetLocalizeId("ID_EXHIBITION_TIPS_DESC", targetGoodsName);
        }

        [ComponentEvent(Path.SafeArea + "ImageBG/ButtonOk")]
        [ComponentEvent(Path.SafeArea + "ImageBG/ButtonClose")]
        [ComponentEvent(Path.Instance,eventType:ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            // Close can be triggered by three bindings, and the flag keeps the close animation and
            // Recycle from running twice.
            if (_isClose) return;
            _isClose = true;
            //流程
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(), 0);
            Recycle();
        }
    }
}

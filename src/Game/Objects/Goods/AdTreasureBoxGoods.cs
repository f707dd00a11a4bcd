/*
 * Treasure box goods that the player collects with a click, optionally after a confirmation popup.
 * Because the class extends AutoTreasureBoxGoods, a click first runs that class's drop claim and
 * then the collect path here. Whether to confirm depends on the goods-collect setting and on
 * whether the config record has a next id. Confirming reenters CollectClick without the check, and
 * a collect result of true sets _isCollected, which blocks later clicks.
 */
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Setting;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GoodsConf;

namespace Hotfix.Game.Objects.Goods
{
    public class AdTreasureBoxGoods : AutoTreasureBoxGoods
    {
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();
        private readonly SettingModule _settingModule = View.GetModule<SettingModule>();
        /// <summary>
        /// Set from the module's collect result; once it is true, OnClick returns at once.
        /// </summary>
        private bool _isCollected;
        private GoodsCollectConfirmPopup _collectConfirmPopup;

        public override async UniTask OnClick()
        {
            if (_isCollected)
            {
                return;
            }

            await base.OnClick();
            var isConfirm = _settingModule.IsGoodsCollectOn();
            var myGoodsId = Entity.GetIntProperty(GoodsDef.CessenId);
            var goodsReader = Singleton<GameApp>.Instance().GetConfigReader().GetRecord<GoodsConf_Goods_Record>("Id", myGoodsId);
            if (goodsReader == null)
            {
                return;
            }

            // A record whose Nextid is 0 is collected without asking, whatever the setting says.
            if (goodsReader.Nextid == 0)
            {
                isConfirm = false;
            }

            await CollectClick(isConfirm);
        }

        /// <summary>
        /// A needCheck of true only opens the confirmation popup, while false performs the collect;
        /// goods whose type has no entry in GoodsTypeToResourceType are skipped either way.
        /// </summary>
        public async UniTask CollectClick(bool needCheck)
        {
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            var goodsType = Entity.GetIntProperty(GoodsDef.Type);
            if (!GoodsDef.GoodsTypeToResourceType.TryGetValue((GoodsTypeDef)goodsType, out _))
            {
                return;
            }

            //某些组界面弹窗需要特殊处理
            if (needCheck)
            {
                await OpenGoodsCollectConfirmPopup();
                return;
            }

            _isCollected = _goodsModule.CollectionResourcesGoods(Entity);
            // The sound and the Disappear animation play whatever the collect result was.
            PlaySoundById(SoundIdDef.GoodsHarvest_2);
            GoodsContent.PlayAnimation("Disappear");
        }

        private async UniTask OpenGoodsCollectConfirmPopup()
        {
            if (_collectConfirmPopup == null)
            {
                _collectConfirmPopup = await CreateSubView<GoodsCollectConfirmPopup>(UIObject, Entity);
                // The callback is bound only once, at creation, because the popup instance is
                // reused.
                _collectConfirmPopup.SetCollectCallBack(OnCollectConfirmCallBack);
            }

            _collectConfirmPopup.SetVisible(true);
            var goodsPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            var diff = new Vector2(138.5f, 115f);
            _collectConfirmPopup.SetPanelPosition(goodsPos, diff);
        }

        /// <summary>
        /// Collects without the check, then Refresh rebuilds the view.
        /// </summary>
        private async UniTask OnCollectConfirmCallBack()
        {
            await CollectClick(false);
            await Refresh();
        }

        /// <summary>
        /// Recycles the confirm popup before the base close recycles the drop popup.
        /// </summary>
        protected override bool OnClose()
        {
            _collectConfirmPopup?.Recycle();
            return base.OnClose();
        }

        protected override int GetBindingDepth()
        {
            return 3;
        }
    }
}

/*
 * Keeps the goods entity passed in on open and, when its image is clicked, opens a castle help
 * dialog on top with that entity.
 */
namespace Hotfix.Game.UI.Popup
{
    using Cysharp.Threading.Tasks;
    using Engine.Views;
    using Engine.Views.Attributes;
    using Entities;
    using Game.UI.Castle;
    using Hotfix.Common.Constant;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CastleFoundationQuestionPopup.prefab")]
    public class CastleFoundationQuestionPopup : UIObject
    {
        private GoodsEntity _entity;
        protected override UniTask<bool> OnOpen(object context)
        {
            _entity = context as GoodsEntity;
            return base.OnOpen(context);
        }

        /// <summary>
        /// The entity is forwarded as the dialog's context and is null if the open context was not
        /// a GoodsEntity.
        /// </summary>
        [ComponentEvent("Image")]
        public async UniTaskVoid OnBtnViewClick()
        {
            await CreateTopView<CastleHelpDialog>(GetDestroyCancellationToken(), _entity);
        }


    }
}

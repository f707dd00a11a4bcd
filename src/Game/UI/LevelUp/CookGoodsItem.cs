/*
 * A reusable list item that shows an item icon and a name text. Opening only runs the base open
 * and reports success. A click on its "Image" component recycles the item.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.UI.Common.ItemIcon;
using Game;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.LevelUp
{
    [Asset("Assets/Bundles/UI/UIView/LevelUp/Prefabs/CookGoodsItem.prefab")]
    [UIView("Object")]
    public class CookGoodsItem : UIItem
    {
        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;

        [Component("TextName")]
        public UIText TextName;

        #region 构造/析构/Override

        /// <summary>
        /// Returning true lets the open go ahead; the context is passed to the base open and not
        /// read here.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }
        #endregion
        #region 事件响应/处理函数

        [ComponentEvent("Image", ViewDef.ViewEventType.ButtonClick)]
        public void OnCloseClick()
        {
            Recycle();
        }
        
        #endregion
    }
}

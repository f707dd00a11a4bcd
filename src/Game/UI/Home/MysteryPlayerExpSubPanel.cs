/*
 * Extends the home experience panel with the player's worn title icon. On open, the icon is loaded
 * synchronously before the base opening runs. A ViceIslandTitleChange event reloads it
 * asynchronously, and tapping the icon opens TitlePanel as a top view.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.ViceIsland;
using Hotfix.Game.UI.Title;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Home
{
    /// <summary>
    /// 首页的玩家经验值面板
    /// </summary>
    public class MysteryPlayerExpSubPanel : PlayerExpSubPanel
    {
        [Component("ImageIslandNameBG/TextName")] public UIText TextName;
        [Component("Progress/Icon")] public UIImage ImageTitle;

        private readonly TitleModule _titleModule = View.GetModule<TitleModule>();

        protected override UniTask<bool> OnOpen(object context)
        {
            ImageTitle.sprite = this.LoadAsset<Sprite>(_titleModule.GetWearTitleIconPath());
            return base.OnOpen(context);
        }

        [Event(EventIdDef.ViceIslandTitleChange)]
        public async UniTaskVoid OnTitleChange(IEvent e)
        {
            // Reloads from TitleModule on every change event, so the icon follows the currently
            // worn title.
            ImageTitle.sprite = await this.LoadAssetAsync<Sprite>(_titleModule.GetWearTitleIconPath());
        }

        [ComponentEvent("Progress/Icon")]
        public async UniTaskVoid OnBtnTitleClick()
        {
            await View.CreateTopView<TitlePanel>(GetDestroyCancellationToken());
        }
    }
}

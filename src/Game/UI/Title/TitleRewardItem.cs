/*
 * Displays one reward of a title and, on activation, grants that reward from its own position.
 * OnOpen takes the TitleContext, and ResetUI takes the reward index. PlayEffect then parses that
 * single reward and either flies a hero icon to the bubble or adds a resource. It adjusts the
 * panel's running totals through its ref parameters, so the panel does not grant the same amount
 * again.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.ViceIsland;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Setting;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using Game.Constant;
using GameApp = Game.GameApp;

namespace Hotfix.Game.UI.Title
{
    public class TitleRewardItem : UIItem
    {
        #region ParseContext

        [SubView("/")]
        public Game.UI.Common.ItemIcon.ItemIcon Item;

        [GameObject("ImageReceive")]
        public GameObject ReceiveObj;

        #endregion

        #region Modules

        private static readonly PlayerModule PlayerModule = GetModule<PlayerModule>();
        private static readonly TitleModule TitleModule = GetModule<TitleModule>();

        #endregion

        private TitleContext _titleContext;
        /// <summary>
        /// Stays -1 until ResetUI runs, and PlayEffect does nothing while it is -1.
        /// </summary>
        private int _rewardIndex = -1;

        protected override UniTask<bool> OnOpen(object context)
        {
            // A context that is not a TitleContext leaves this null, and ResetUI and PlayEffect
            // then return early.
            _titleContext = context as TitleContext;
            return base.OnOpen(context);
        }

        public async UniTask ResetUI(int rewardIndex)
        {
            // The index is stored even when no context is set.
            _rewardIndex = rewardIndex;
            if (_titleContext == null)
            {
                return;
            }

            await Item.Refresh(_titleContext.ItemContexts[_rewardIndex]);
            // The received state follows the title's activation, so every reward of an activated
            // title shows grayed with the received mark.
            bool isReceived = TitleModule.IsTitleActivate(_titleContext.Number);
            Item.SetGrayed(isReceived);
            ReceiveObj.SetActive(isReceived);
        }

        public void PlayEffect(UnityEngine.Vector3 bubblePos, ref bool needFlyGoods, ref int gold, ref int power,
            ref int diamond)
        {
            if (_titleContext == null || _rewardIndex == -1)
            {
                return;
            }

            // 接收英雄奖励
            List<int> heros = TitleModule.ParseReward(_titleContext.Rewards[_rewardIndex], out var type, out int value);
            // A non-null list marks a hero reward, and the method ends here even if that list is
            // empty. A non-empty list flies its first hero from this item to the bubble and clears
            // needFlyGoods, so the panel flies no goods icon.
            if (heros != null)
            {
                if (heros.Count > 0)
                {
                    needFlyGoods = false;
                    var goodsContext = new UIMaterialAddEventContext(Transform.position, bubblePos,
                        GoodsUtils.GetGoodsResourcesPath(heros[0]), BubbleFromPart.Common);
                    GameApp.Instance().GetEventDispatcher()
                        .DispatchEvent(EventIdDef.UIMaterialAdd, goodsContext);
                }

                return;
            }

            // 接收资源奖励
            if (value <= 0)
            {
                return;
            }

            // Only the Gold, Wood, Power and Diamond types reach this point. Each of Gold, Power and
            // Diamond is taken out of its own total.
            if (type is ResourceType.Gold or ResourceType.Wood or ResourceType.Power or ResourceType.Diamond)
            {
                // Wood is shown and added to the player but subtracted from nothing, since the
                // panel keeps no wood total.
                if (type == ResourceType.Gold)
                {
                    gold -= value;
                }
                else if (type == ResourceType.Power)
                {
                    power -= value;
                }
                else if (type == ResourceType.Diamond)
                {
                    diamond -= value;
                }

                var resContext = new UIPlayEffectEventContext(Transform.position);
                resContext.ResourcesContexts.Add(new ResourcesContext(type, value));
                PlayerModule.AddPlayerResources(type, value, 800);
                GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, resContext);
            }
        }
    }
}

/*
 * Shows one mail attachment as an item icon and, when the mail is claimed, plays that attachment's
 * reward feedback. SetAttach picks an icon context from the attachment type and reapplies the
 * material that SetMaterial stored, so SetMaterial has to run first for the icon to receive it.
 * PlayEffect acts on the attachment that SetAttach stored. ChangeState switches between the
 * claimable look and the received look.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.ItemIcon;
using vFrame.Core.Singletons;
using Game;
using Hotfix.Game.Modules.Player;
using UnityEngine;

namespace Hotfix.Game.UI.Mail
{
    [Asset(AssetPath.UIViewPath + "Mail/Prefabs/ItemGoods.prefab")]
    public class MailAttachItem : UIItem
    {
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;
        [GameObject("ImageReceive")]
        public GameObject ImageReceive;

        /// <summary>
        /// Last attachment given to SetAttach; while it is null, PlayEffect does nothing.
        /// </summary>
        private MailAttach _attach;
        /// <summary>
        /// Receive material shared with the owning content panel, kept so each SetAttach can
        /// reapply it to the fresh icon.
        /// </summary>
        private Material _receiveMaterial;

        public async UniTask SetAttach(MailAttach attach)
        {
            _attach = attach;
            // A null attachment still clears _attach but leaves the icon showing whatever it last
            // displayed.
            if (attach != null)
            {
                // Gold, Diamond, NoAds and Worker types become resource icons carrying Num; any
                // other Type is treated as configured goods looked up by attach.Id.
                await ItemIcon.Refresh(attach.Type == (int)ResourceType.Gold
                    ? ItemIconContext.FromResource(ResourceType.Gold, attach.Num)
                    : attach.Type == (int)ResourceType.Diamond
                        ? ItemIconContext.FromResource(ResourceType.Diamond, attach.Num)
                        : attach.Type == (int)ResourceType.NoAds
                            ? ItemIconContext.FromResource(ResourceType.NoAds, attach.Num)
                            : attach.Type == (int)ResourceType.Worker
                                ? ItemIconContext.FromResource(ResourceType.Worker, attach.Num)
                                : ItemIconContext.FromConfig(ItemIconType.Goods, attach.Id, attach.Num));
                ItemIcon.SetItemMaterial(_receiveMaterial);
            }
        }

        /// <summary>
        /// needFlyBubble is passed by ref through every slot in turn, so only the first
        /// non-resource attachment dispatches the bubble-fly event; it then clears the flag for the
        /// slots after it.
        /// </summary>
        public void PlayEffect(ref bool needFlyBubble, Vector3 bubblePosition, int delay = 0)
        {
            if(_attach == null)
            {
                return;
            }
            switch (_attach.Type)
            {
                case (int)ResourceType.Gold:
                case (int)ResourceType.Diamond:
                    var context = new UIPlayEffectEventContext(Transform, delay);
                    // Only Gold or Diamond can reach this line, so the int is mapped back to one
                    // of those two enum values.
                    var type = _attach.Type == (int)ResourceType.Gold ? ResourceType.Gold : ResourceType.Diamond;
                    // The drop effect starts at this item's own transform, after the optional
                    // delay in the context.
                    context.ResourcesContexts.Add(new ResourcesContext(type, _attach.Num));
                    Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.PlayUIDropEffect, context);
                    if (type == ResourceType.Gold)
                    {
                        _playerModule.AddPlayerResources(ResourceType.Gold, _attach.Num, 1000);
                    }
                    else
                    {
                        _playerModule.AddPlayerResources(ResourceType.Diamond, _attach.Num, 1000);
                    }
                    break;
                // NoAds and Worker attachments play no effect and add nothing here.
                case (int)ResourceType.NoAds:
                case (int)ResourceType.Worker:
                    break;
                default:
                    if (needFlyBubble)
                    {
                        var eventContext = new UIMaterialAddEventContext(Transform.position, bubblePosition, GoodsUtils.GetGoodsResourcesPath(_attach.Id), BubbleFromPart.Common);
                        Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.BoardUIMaterialAdd, eventContext);
                        needFlyBubble = false;
                    }
                    break;
            }
        }

        public void SetMaterial(Material material)
        {
            _receiveMaterial = material;
            ItemIcon.SetBgMaterial(material);
        }

        /// <summary>
        /// A received item stops accepting clicks on its icon and shows the received marker;
        /// passing false reverses both.
        /// </summary>
        public void ChangeState(bool isReceive)
        {
            ItemIcon.SetClickEnabled(!isReceive);
            ImageReceive.SetActive(isReceive);
        }
    }
}

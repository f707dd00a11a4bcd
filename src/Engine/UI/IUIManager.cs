/*
 * UI manager contract: switches the layer to a panel type with an optional context, registers
 * canvases under a view-level string key, and shows or hides the loading and waiting panels. Text
 * notifications take either a message or a localize id with optional format arguments, and
 * AddNotification can be awaited.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base;
using Hotfix.Engine.Manager;
using Hotfix.Game.UI.Notification;
using UnityEngine;

namespace Hotfix.Engine.UI
{
    public interface IUIManager : IClientManager, IBaseObject
    {
        UniTask<bool> ChangeLayer(Type type, object context = null);
        UniTask<bool> ChangeLayer<T>(object context = null);
        int GetInLayerUICount();

        RectTransform GetCanvasByViewLevel(string viewLevel);
        void AddCanvas(string uiLevel, RectTransform canvas);
        void RemoveCanvas(string uiLevel);

        void ShowLoadingPanel(bool isLogin = true);
        void HideLoadingPanel();

        void ShowWaitingPanel();
        void SetWaitingEnable(bool enable);
        void HideWaitingPanel();

        void AddTextNotification(string msg);
        
        void AddTextNotificationId(string localizeId);
        
        void AddTextNotificationId(string localizeId, params object[] args);

        UniTask AddNotification(NotificationContext context);
    }
}

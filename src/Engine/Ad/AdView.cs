/*
 * Keeps a persistent top-level GameObject alive for the ad manager and calls its retry countdown
 * every 0.3 seconds.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Engine.Ad
{

    [Asset("Assets/Bundles/Objects/Ad/AdManager.prefab", true)]
    [ViewLevel(ViewDef.ViewLevel.TopView)]
    public class AdView : GameObjectView
    {
        private Timer _timer;
        protected override UniTask<bool> OnOpen(object context)
        {
            // Repeating 0.3 second timer that drives the retry countdowns in
            // MaxAdManager.CountDownLoadDelays.
            _timer = AttachTimer(0.3f, TimeComplateFunc, null, true, false);
            GameObject.name = "AdManager";
            // Survives scene loads, so the retry timer keeps running.
            Object.DontDestroyOnLoad(GameObject);
            return UniTask.FromResult(true);
        }

        private void TimeComplateFunc()
        {
            Singleton<HotfixApp>.Instance().GetAdManager().CountDownLoadDelays();
        }

        /// <summary>
        /// With no parent the object sits at the scene root, which DontDestroyOnLoad requires.
        /// </summary>
        protected override Transform GetTopViewInitialParent()
        {
            return null;
        }
    }
}

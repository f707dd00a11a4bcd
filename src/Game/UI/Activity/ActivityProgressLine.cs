/*
 * Connector between activity progress nodes: its active overlay shows when the boolean context is
 * true, and a non-bool context makes the unboxing cast throw.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Activity
{
    public class ActivityProgressLine : UIItem
    {
        [GameObject("ActiveLine")]
        public GameObject ActiveLine;

        protected override async UniTask<bool> OnOpen(object context)
        {
            var isActive = (bool)context;
            ActiveLine.SetActive(isActive);
            return await base.OnOpen(context);
        }
    }
}

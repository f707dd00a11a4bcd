/*
 * Shows the remaining minutes of unlimited energy, followed by the localized minute text. OnOpen
 * accepts only a positive int context, subscribes to localization changes and writes the text;
 * OnClose removes the subscription. Its SetPanelPosition moves only the inner panel within the
 * popup's own rect and skips the base sibling sort.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Singletons;
using vFrame.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = vFrame.UI.UIImage;
using Text = vFrame.UI.UIText;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/UnlimitedEnergyPopup.prefab")]
    public class UnlimitedEnergyPopup : UIObject
    {
        [Component("PanelBG")]
        public Transform PanelBg;

        [Component("PanelBG/TextTime")]
        public Text TextTime;

        private int _minute;

        protected override UniTask<bool> OnOpen(object context)
        {
            // A context that is not an int, or is not positive, logs an error and returns false
            // without subscribing or calling base.OnOpen.
            if (!(context is int time) || time <= 0)
            {
                Debug.LogError("UnlimitedEnergy invalid time!");
                return UniTask.FromResult(false);
            }

            _minute = time;
            // Paired with the removal in OnClose, so a closed popup stops rewriting its text.
            GameApp.Instance().GetLocalization().OnLocalize += OnLanguageChange;
            // Called once directly so the text is set before any language change; the string
            // argument is not used.
            OnLanguageChange(string.Empty);
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            GameApp.Instance().GetLocalization().OnLocalize -= OnLanguageChange;
            return base.OnClose();
        }

        private void OnLanguageChange(string str)
        {
            // For example, _minute 30 gives "30" followed directly by the localized ID_TIME_MINUTE
            // text, with no separator.
            TextTime.text = $"{_minute}{LocalizationUtils.GetLocalizedText("ID_TIME_MINUTE")}";
        }

        public override void SetPanelPosition(Vector3 wp, Vector2 offset)
        {
            var gameApp = GameApp.Instance();
            var sp = gameApp.SceneCamera.WorldToScreenPoint(wp);
            // The point is converted into this popup's own rect rather than the Object canvas, and
            // the offset is applied to PanelBg inside it.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Transform as RectTransform, sp, gameApp.SceneCamera,
                out var lp);
            PanelBg.localPosition = lp + offset;
        }
    }
}

/*
 * Shows one activation condition of a title: an icon with a glow copy, a description, and an
 * activation animation with an effect object. The panel calls ResetCondition each time it shows a
 * title, which clears any earlier activation animation and effect. It calls PlayActivateAni
 * afterwards when the title gets activated.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.ViceIsland;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Dialog;
using Hotfix.Game.UI.Setting;
using UnityEngine;
using UnityEngine.UI;
using Hotfix.Common.Constant;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using vFrame.UI;
using Vector3 = UnityEngine.Vector3;

namespace Hotfix.Game.UI.Title
{
    public class TitleConditionItem : UIItem
    {
        #region ConstString

        private const string TitleActivateAni = "TouXianJiHuo";

        #endregion

        #region ParseContext

        [Component("ImageIcon")]
        public UIImage ImageIcon;

        [Component("ImageIcon/ImageIconGlow")]
        public UIImage ImageIconGlow;

        [Component("TextDesc")]
        public UIText TextDesc;

        [Component("ImageIcon")]
        public Animation IconAni;

        [GameObject("EFF_JIHuoJianZhu")]
        public GameObject ActivateEffObj;

        #endregion

        /// <summary>
        /// A non-null material goes on the icon and wraps the description in a colour tag; a null
        /// material leaves the text plain.
        /// </summary>
        public async UniTask ResetCondition(string iconPath, string desc, Material material)
        {
            ImageIcon.material = material;
            TextDesc.text = material == null ? desc : "<color=#A09882>" + desc + "</color>";
            IconAni.Reset();
            ActivateEffObj.SetActive(false);
            // A blank path or description skips the load, so the icon keeps its previous sprite,
            // but the reset above has already run.
            if (string.IsNullOrWhiteSpace(iconPath) || string.IsNullOrWhiteSpace(desc))
            {
                return;
            }

            var sprite = await this.LoadAssetAsync<Sprite>(iconPath);
            // One loaded sprite is shared by the icon and its glow.
            ImageIcon.sprite = sprite;
            ImageIconGlow.sprite = sprite;
        }

        public void PlayActivateAni()
        {
            IconAni.Play(TitleActivateAni);
            ActivateEffObj.SetActive(true);
        }
    }
}

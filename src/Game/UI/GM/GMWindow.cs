/*
 * Provides a GM console window with a text log fed by typed commands, help and clear buttons, and
 * three tabbed pages of 1000 command buttons, each page using a different layout group. Commands
 * and button lookups go through GMModule, whose CustomCmdButtons map an index to a label and an
 * action. Opening shows the log, wires the tabs and configures each layout group with enable and
 * disable callbacks before forcing a rebuild. Enabled items are opened through SetCmdItem, which
 * attaches OnGroupItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.GM;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.GM
{
    [UIView(UIDialogGroupName.Window, false, true)]
    [Asset("Assets/Bundles/UI/UIView/GM/Prefabs/GMWindow.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    public class GMWindow : UIPanel
    {
        /// <summary>
        /// Holds the whole console log shown in TextContent, starting with the welcome line. The
        /// static Welcome is initialised before any instance field, so declaring it below this line
        /// still gives a filled builder.
        /// </summary>
        private readonly StringBuilder _stringBuilder = new StringBuilder(Welcome);
        
        /// <summary>
        /// Resolved once, when the window object is constructed.
        /// </summary>
        private readonly GMModule _gmModule = View.GetModule<GMModule>();
        
        private static readonly string Welcome = $"Welcome to Game Manager System{Environment.NewLine}";
        [Component("SafeArea/PanelLeft/PanelText/TextContent")]
        public UIText TextContent;

        [Component("SafeArea/PanelLeft/InputField")]
        public UIInputField InputField;

        [Component("SafeArea/PanelRight/TabUIButtonGroup")]
        public UIButtonGroup TabButtons;

        [GameObject("SafeArea/PanelRight/Pages/ScrollView${range}",startIndex: 1, endIndex: 3)]
        public List<GameObject> ScrollViews;

        [SubView("SafeArea/PanelRight/Pages/ScrollView1/Viewport/Content")]
        public UILayoutGroup<GMButton> LayoutGroup1;

        [SubView("SafeArea/PanelRight/Pages/ScrollView2/Viewport/Content")]
        public UIGridLayoutGroupWithBanner<GMButton, GMButtonBanner> LayoutGroup2;

        [SubView("SafeArea/PanelRight/Pages/ScrollView3/Viewport/Content")]
        public UILayoutGroupV2<GMButton> LayoutGroup3;

        [GameObject("SafeArea/PanelRight/Pages/ScrollView3/Viewport/Content/Loading")]
        public GameObject LG3LoadingPrototype;

        [GameObject("SafeArea/PanelRight/Pages/ScrollView3/Viewport/Content/Prototype")]
        public GameObject LG3ItemPrototype;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            
            UpdateContext();

            InitTabGroup();

            InitLayoutGroup1();
            
            InitLayoutGroup2();
            
            InitLayoutGroup3();

            return true;
        }

        private void UpdateContext()
        {
            // Every log change calls this, and it replaces the whole text with the builder
            // contents.
            TextContent.text = _stringBuilder.ToString();
        }

        private void InitTabGroup()
        {
            TabButtons.onSelectedChanged.AddListener(v =>
            {
                // Only the scroll view whose list position matches the selected tab index stays
                // active; the others are hidden.
                for (var i = 0; i < ScrollViews.Count; i++)
                {
                    ScrollViews[i].SetActive(i == v);
                }
            });
            
            // 默认选择Cmd Group2
            TabButtons.SelectIndex(2);
        }
        
        [ComponentEvent("SafeArea/PanelLeft/InputField/ButtonSend")]
        public void OnSendClick()
        {
            // The command is echoed into the log before it runs and is followed by the module's
            // message, so each exchange adds two entries.
            var cmd = InputField.text;
            _stringBuilder.AppendLine(cmd);

            var execResult = _gmModule.ExecCommand(cmd);

            _stringBuilder.AppendLine(_gmModule.GetMessage());

            InputField.text = "";
            
            UpdateContext();
            
            // The window closes only when the command succeeded and the module asks for it.
            // Otherwise the log stays open for reading.
            if(execResult && _gmModule.NeedToClose)
                Recycle();
        }
        
        [ComponentEvent("SafeArea/PanelLeft/ButtonHelp")]
        public void OnHelpClick()
        {
            _stringBuilder.AppendLine(_gmModule.GetHelpMessage());
            UpdateContext();
        }
        
        [ComponentEvent("SafeArea/PanelLeft/ButtonClear")]
        public void OnClearClick()
        {
            _stringBuilder.Clear();
            // Clearing resets the log to the welcome line, not to empty text.
            _stringBuilder.Append(Welcome);
            UpdateContext();
        }
        
        [ComponentEvent("SafeArea/PanelLeft/ButtonBack")]
        public void OnBackClick()
        {
            Recycle();
        }

        private void OnGroupItemClicked(object tuple)
        {
            // Only the index part of the tuple is used. An index with no registered custom command
            // does nothing, and the window stays open.
            var (i,_) = ((int,string)) tuple;
            if (!_gmModule.CustomCmdButtons.TryGetValue(i,out var pair))
            {
                return;
            }
            // The window is recycled right after the action is called, without waiting on anything
            // the action returns.
            pair.Item2();
            Recycle();
        }
        
        // UILayoutGroup
        private void InitLayoutGroup1()
        {
            LayoutGroup1.SetItemEnabledAction(OnGroup1ItemEnabled);
            LayoutGroup1.SetItemDisabledAction(OnGroup1ItemDisabled);
            // The item count is set and the rebuild is forced last, after both callbacks are in
            // place.
            LayoutGroup1.ItemCount = 1000;
            LayoutGroup1.ForceRebuildItems();
        }
        
        // UILayoutGroup
        private async UniTaskVoid OnGroup1ItemEnabled(GMButton item, int index)
        {
            await SetCmdItem(item, index);
        }

        // UILayoutGroup
        private void OnGroup1ItemDisabled(GMButton item, int index)
        {
            // A disabled item is relabelled with its bare index, which drops any custom
            // description.
            item.SetText(index.ToString());
        }

        // UILayoutGroupWithBanner
        private void InitLayoutGroup2()
        {
            LayoutGroup2.SetItemEnabledAction(OnGroup2ItemEnabled);
            LayoutGroup2.SetItemDisabledAction(OnGroup2ItemDisabled);
            LayoutGroup2.SetBannerEnabledAction(OnGroup2BannerEnabled);
            LayoutGroup2.SetBannerDisabledAction(OnGroup2BannerDisabled);

            // These are the banner positions handed to the grid. Banner items are opened with the
            // index passed to OnGroup2BannerEnabled, and GMButtonBanner shows that index as its
            // label.
            var bannerIndexList = new List<int>{0,3,13,20,33,60,82,134,221,333,412,555,666,717,892,999,1000};
            LayoutGroup2.SetBannerIndex(bannerIndexList);

            LayoutGroup2.ItemCount = 1000;
            LayoutGroup2.ForceRebuildItems();
        }

        // UILayoutGroupWithBanner
        private async UniTaskVoid OnGroup2ItemEnabled(GMButton item, int index)
        {
            await SetCmdItem(item, index);
        }

        // UILayoutGroupWithBanner
        private static void OnGroup2ItemDisabled(GMButton item, int index)
        {
            item.SetText(index.ToString());
        }
        
        // UILayoutGroupWithBanner
        private async UniTaskVoid OnGroup2BannerEnabled(GMButtonBanner item, int index)
        {
            await item.Open(index);
        }
        
        // UILayoutGroupWithBanner
        private void OnGroup2BannerDisabled(GMButtonBanner item, int index)
        {
            
        }

        // UILayoutGroupV2
        private void InitLayoutGroup3()
        {
            LayoutGroup3.SetItemEnabledAction(OnGroup3ItemEnabled);
            LayoutGroup3.SetItemDisabledAction(OnGroup3ItemDisabled);
            // This page uses separate prototypes for a loading placeholder and for a real item.
            LayoutGroup3.SetLoadingItemPrototype(LG3LoadingPrototype);
            LayoutGroup3.SetItemPrototype(LG3ItemPrototype);
            LayoutGroup3.ItemCount = 1000;
            LayoutGroup3.ForceRebuildItems();
        }

        /// <summary>
        /// Only its Count is read. It tracks how many entries page three has loaded so far and
        /// grows in blocks of 50.
        /// </summary>
        private readonly List<int> _layoutGroup3Data = new List<int>();
        // UILayoutGroupV2
        private async UniTask<bool> OnGroup3ItemEnabled(GMButton item, int index)
        {
            // Indices of 1000 and above return false without opening the item.
            if(index >= 1000)
                return false;

            // The first request adds the block 0 to 49 at once, with no delay.
            if (_layoutGroup3Data.Count <= 0)
            {
                var newData = Enumerable.Range(_layoutGroup3Data.Count, 50);
                _layoutGroup3Data.AddRange(newData);
            }
            else if (_layoutGroup3Data.Count <= index)
            {
                // When the requested index is past the loaded count, one more block of 50 is
                // added, followed by a 2-second wait that is cancelled if the window is destroyed.
                // For index 50 with 50 loaded, values 50 to 99 are added.
                var newData = Enumerable.Range(_layoutGroup3Data.Count, 50);
                _layoutGroup3Data.AddRange(newData);
                await UniTask.Delay(2000, cancellationToken: GetDestroyCancellationToken());
            }

            return await SetCmdItem(item, index);
        }

        // UILayoutGroupV2
        private void OnGroup3ItemDisabled(GMButton item, int index)
        {
            item.SetText(index.ToString());
        }

        private async UniTask<bool> SetCmdItem(GMButton item, int index)
        {
            // An index without a custom command still gets a button. It receives an empty
            // description, so GMButton shows the number, and a no-op action.
            if (!_gmModule.CustomCmdButtons.TryGetValue(index,out var pair))
            {
                pair = (string.Empty, () => UniTask.CompletedTask);
            }

            // If opening fails, the click handler is not attached and false is returned to the
            // caller.
            if (!await item.Open((index, pair.Item1)))
            {
                return false;
            }

            item.SetClickHandler(OnGroupItemClicked);

            return true;
        }
    }
}

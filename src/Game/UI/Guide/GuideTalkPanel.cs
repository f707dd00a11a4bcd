/*
 * Displays a guide talk bubble whose localized text and screen position come from a guide step
 * record. SetData loads the record and must come before Refresh, because OnRefresh calls
 * UpdateView, which reads it. UpdateView fills the text with an optional goods-name parameter,
 * then positions the background and sizes it to fit the text.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Loggers;
using vFrame.UI;
using XlsxConvert.Auto.GuideConf;
using Game.Constant;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Guide
{
    [UIView(UIDialogGroupName.Guide)]
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideTalkPanel.prefab")]
    public class GuideTalkPanel : UIPanel
    {
        [Component("SafeArea/ImageBG/TextContent")]
        public UIText TextContent;

        [Component("SafeArea/ImageBG")]
        public UIImage ImageBg;

        private int _guideGroupId;
        private int _guideStepId;
        private GuideConf_GuideStep_Record _record;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        } 

        public void SetData(int groupId, int stepId)
        {
            _guideGroupId = groupId;
            _guideStepId = stepId;
            _record = GuideUtils.GetGuideStep(groupId, stepId);
        }
        
        public void UpdateView()
        {
            var param =  ParseTalkParam();
            // The parsed parameter, which may be empty, is passed with the record's TalkContent to
            // the localization lookup.
            var localText = LocalizationUtils.GetLocalizedText(_record.TalkContent, param);
            Debug.Log(_record.TalkContent);
            TextContent.text = localText;
            SetTalkPosition();
        }
        public void SetTalkPosition()
        {
            // If the background has no RectTransform, nothing is positioned or resized.
            if (!(ImageBg.transform is RectTransform imgRect))
            {
                return;
            }
            switch ((TalkPos)_record.TalkPosition)
            {
                // Anchored and pivoted at the bottom centre of the parent, 20 units up.
                case TalkPos.BottomMiddle:

                    imgRect.anchorMin = new Vector2(0.5f,0f);
                    imgRect.anchorMax = new Vector2(0.5f,0f);
                    imgRect.pivot=new Vector2(0.5f,0f);
                    imgRect.anchoredPosition = new Vector2(0, 20);
                break;
                case TalkPos.RightBottom:
                    // Anchored and pivoted at the bottom-right corner, 20 units in from the right
                    // and 20 units up.
                    imgRect.anchorMin = new Vector2(1, 0);
                    imgRect.anchorMax = new Vector2(1, 0);
                    imgRect.pivot = new Vector2(1, 0);
                    imgRect.anchoredPosition = new Vector2(-20,20);
                    break;
                default:
                    // Any other TalkPosition value throws, so the text set earlier stays but the
                    // size is not updated.
                    throw new ArgumentOutOfRangeException();
            }

            var tRect = TextContent.transform as RectTransform;
            
            // Rebuilding the layout now makes the text rect reflect the newly set text before its
            // height is read.
            LayoutRebuilder.ForceRebuildLayoutImmediate(tRect);
            
            if(tRect == null)
                return;
            // The width is fixed at 440 and the height is the text height plus 40, so a 100-unit
            // text gives a 140-unit background.
            imgRect.sizeDelta = new Vector2(440,tRect.rect.height + 40);
        }

        private string ParseTalkParam()
        {
            if (string.IsNullOrEmpty(_record.TalkParam))
            {
                return "";
            }
            else
            {
                // Uses the same format as the guide panel's parser: the type comes before the
                // first underscore, and for type 1 the goods id comes after it. The log messages
                // use the step fields stored by SetData.
                var paramStrs = _record.TalkParam.Split('_');
                if (!int.TryParse(paramStrs[0], out var v))
                {
                    Logger.Error(LogTagDef.Config,"引导对话参数配置错误，引导GroupId:{0},StepId:{1}", _guideGroupId, _guideStepId);
                    return "";
                }

                if (v == 1)//物品参数:物品Id
                {
                    //Goods
                    if (!int.TryParse(paramStrs[1], out var goodsId))
                    {
                        Logger.Error(LogTagDef.Config,"引导对话参数 物品参数配置错误，引导GroupId:{0},StepId:{1}", _guideGroupId, _guideStepId);
                    }

                    return GoodsUtils.GetGoodsName(goodsId);

                }

                // Unknown types are logged and yield an empty parameter.
                Logger.Error(LogTagDef.Config,"引导对话参数类型未处理，引导GroupId:{0},StepId:{1}", _guideGroupId, _guideStepId);
                return "";
            }
        }
    }
}

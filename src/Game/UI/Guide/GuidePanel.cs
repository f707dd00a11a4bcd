/*
 * Serves as a base panel for guide steps. It stores the group, step, finish action and config
 * record taken from a GuideParameterContext, and it can open auxiliary views on top.
 * OpenAuxiliaryView opens a talk panel and then a goods tip item when the step record asks for
 * them, and OnClose recycles whichever of them were created. SetData must run before these,
 * because they read GuideStepRecord.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Guide.Step.Imps;
using System;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.GuideConf;
using Game.Constant;

namespace Hotfix.Game.UI.Guide
{
    public class GuidePanel : UIPanel
    { 
        protected int GuideGroupId;
        
        protected int GuideGroupStepId;
        
        protected Action Action;
        
        protected GuideConf_GuideStep_Record GuideStepRecord;
        
        protected GuideTalkPanel _guideTalkPanel;
        
        protected GuideNotificationGoodsTipsItem _guideNotificationGoodsTips;

        protected GuideParameterContext ParameterContext;

        protected void SetData(object context)
        {
            // A context of any other type leaves every field as it was.
            if (!(context is GuideParameterContext v))
            {
                return;
            }
            ParameterContext = v;
            GuideGroupId = v.GuideGroupId;
            GuideGroupStepId = v.GuideStepId;
            Action = v.FinishGuideAction;
            GuideStepRecord = GuideUtils.GetGuideStep(GuideGroupId, GuideGroupStepId);
        }

        public override string ToString()
        {
            return $"GuideGroupId:{GuideGroupId},GuideStepId:{GuideGroupStepId}";
        }

        private async UniTask OpenTalkView() 
        {
			// Only talk type 1 opens a talk panel. Its data is set before the refresh because the
			// refresh reads the step record.
			if (GuideStepRecord.TalkType != 1)
				return;
			_guideTalkPanel = await View.CreateTopView<GuideTalkPanel>(GetDestroyCancellationToken());
			_guideTalkPanel.SetData(GuideGroupId, GuideGroupStepId);
			await _guideTalkPanel.Refresh();
        }

        private async UniTask OpenNotificationTips() 
        {
            // Tips appear only when MergeTips is positive.
            if(GuideStepRecord.MergeTips <= 0) return;
            _guideNotificationGoodsTips = await View.CreateTopView<GuideNotificationGoodsTipsItem>(GetDestroyCancellationToken());
            await _guideNotificationGoodsTips.Refresh(GuideStepRecord);
        }

        protected async UniTask OpenAuxiliaryView()
        {
            // These run in sequence, so the tips view is created after the talk panel has
            // refreshed.
            await OpenTalkView();
            await OpenNotificationTips();
        }

        protected override bool OnClose()
        {
            base.OnClose();
            // Either view may be null when the step did not need it.
            _guideTalkPanel?.Recycle();
            _guideNotificationGoodsTips?.Recycle();
            return true;
        }

        protected string ParseTalkParam()
        {
            if (string.IsNullOrEmpty(GuideStepRecord.TalkParam))
            {
                return "";
            }
            else
            {
                // TalkParam is split on underscores: the first part is a parameter type, and for
                // type 1 the second part is a goods id. For example, "1_2001" yields the name of
                // goods 2001.
                var paramStrs = GuideStepRecord.TalkParam.Split('_');
                if (!int.TryParse(paramStrs[0], out var v))
                {
                    Logger.Error(LogTagDef.Config,"引导对话参数配置错误，引导GroupId:{0},StepId:{1}", GuideGroupId, GuideGroupStepId);
                    return "";
                }

                if (v == 1)//物品参数:物品Id
                {
                    //Goods
                    if (!int.TryParse(paramStrs[1], out var goodsId))
                    {
                        Logger.Error(LogTagDef.Config,"引导对话参数 物品参数配置错误，引导GroupId:{0},StepId:{1}", GuideGroupId, GuideGroupStepId);
                    }
                    return GoodsUtils.GetGoodsName(goodsId);

                }

                // Types other than 1 are logged as unhandled and give an empty parameter.
                Logger.Error(LogTagDef.Config,"引导对话参数类型未处理，引导GroupId:{0},StepId:{1}", GuideGroupId, GuideGroupStepId);
                return "";
            }
        }

        protected void OnGuideContinueClick()
        {
            Recycle();
        }
    }
}

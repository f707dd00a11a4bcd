/*
 * Builds the step object for a group/step pair by casting the record's StepType to GuideTypeDef
 * and picking the matching step class. A missing record or an unmapped type yields null; an
 * unmapped type is also logged as a game error.
 */
using Game.Constant;
using Hotfix.Game.Modules.Common.Utils;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    public class GuideStepFactory
    {
        public static GuideStep CreateGuideStep(int groupId, int stepId)
        {
            var record = GuideUtils.GetGuideStep(groupId, stepId);
            if (record == null)
            {
                return null;
            }

            var type = (GuideTypeDef)record.StepType;
            switch (type)
            {
                // 拖动合成
                case GuideTypeDef.DragGoodsToMerge:
                    return new DragGoodsMergeStep(groupId, stepId);
                // 对话引导
                case GuideTypeDef.DialogueGuide:
                    return new DialogueStep(groupId, stepId);
                // 进入剧情
                case GuideTypeDef.EnterPlot:
                    return new EnterPlotStep(groupId, stepId);
                // 按钮点击
                case GuideTypeDef.ButtonClick:
                    return new ButtonClickStep(groupId, stepId);
                // 解锁格子
                case GuideTypeDef.LockGrid:
                    return new LockGridStep(groupId, stepId);
                // 收集物品
                case GuideTypeDef.CollectGoods:
                    return new CollectionGoodsStep(groupId, stepId);
                // 点击任意
                case GuideTypeDef.ClickAny:
                    return new ClickAnyStep(groupId, stepId);
                // 点击物品（点击放大物品完成指引）
                case GuideTypeDef.ClickGoods:
                    return new ClickGoodsStep(groupId, stepId);
                default:
                    // Falls through to return null, and GuideGroup still stores that null under
                    // the step id.
                    Logger.Error(LogTagDef.Game, "引导类型未处理,引导类型：{0},groupId:{1},StepId:{2}", record.StepType, groupId, stepId);
                    break;
            }

            return null;
        }
    }
}

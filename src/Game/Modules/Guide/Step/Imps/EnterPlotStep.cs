/*
 * Guide step that reads a plot id from the step record, awaits PlotModule's EnterPlotAsync with
 * it, then runs the base finish hook.
 */
using System.Globalization;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Plot;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    /// <summary>
    /// 进入剧情并完成剧情
    /// </summary>
    public class EnterPlotStep : GuideStep
    {
        public EnterPlotStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            GuidePrepare();

            var plotId = ParsePlotId();
            await GetModule<PlotModule>().EnterPlotAsync(plotId, 1);

            FinishGuideStep();
        }

        public override void FinishGuideStep()
        {
            GuideStepFinish();
        }
        
        private int ParsePlotId()
        {
            var stepRecord = GuideUtils.GetGuideStep(GuideGroupId, GuideStepId);
            var plotId = 0;
            // CommonParams is parsed as a floating-point number in invariant culture, so '.' is
            // the decimal point, and the result is truncated toward zero: "1001" gives 1001 and
            // "12.7" gives 12. Text that does not parse leaves plotId at 0.
            if (double.TryParse(stepRecord.CommonParams, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue))
            {
                plotId = (int)doubleValue;
            }
            
            return plotId;
        }
    }
}

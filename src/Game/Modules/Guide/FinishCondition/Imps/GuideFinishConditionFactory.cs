/*
 * Maps a guide step's config record to its finish condition. It returns null when the record is
 * missing or when its StepFinishConditionType has no mapped condition, so callers have to handle
 * null.
 */
using System.Threading;
using Hotfix.Game.Modules.Common.Utils;

namespace Hotfix.Game.Modules.Guide.FinishCondition.Imps
{
    /// <summary>
    /// 引导结束触发器工厂类
    /// </summary>
    public class GuideFinishConditionFactory
    {
        /// <summary>
        /// 创建引导结束触发器
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="stepId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static GuideFinish CreateGuideFinishCondition(int groupId, int stepId, CancellationToken token)
        {
            var record = GuideUtils.GetGuideStep(groupId, stepId);
            if (record == null)
            {
                return null;
            }

            // Value 1 is the only mapped type; it builds a universal-trigger condition for the
            // same ids.
            if (record.StepFinishConditionType == 1)
            {
                return new GuideFinishUniversalTrigger(token, groupId, stepId);
            }

            return null;
        }
    }
}

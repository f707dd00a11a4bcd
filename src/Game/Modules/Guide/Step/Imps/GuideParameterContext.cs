/*
 * Carries a step's ids and a finish callback to guide views.
 */
using System;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    public class GuideParameterContext
    {
        public Action FinishGuideAction;
        
        public int GuideGroupId;
        
        public int GuideStepId;
    }
}

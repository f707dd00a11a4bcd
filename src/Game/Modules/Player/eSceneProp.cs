using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Player
{
    /// <summary>
    /// Scene property keys under the server's field names, for the snapshot sent to the server: the
    /// same keys as SceneKeyTypeDef's (Expression is the exp, Action the power).
    /// </summary>
    public static class eSceneProp
    {
        public const int SceneId = SceneKeyTypeDef.SceneId;
        public const int Level = SceneKeyTypeDef.Level;
        public const int Expression = SceneKeyTypeDef.Exp;
        public const int Star = SceneKeyTypeDef.Star;
        public const int Action = SceneKeyTypeDef.Power;
        public const int TicketLow = SceneKeyTypeDef.ReTicketLow;
        public const int TicketMiddle = SceneKeyTypeDef.ReTicketMiddle;
        public const int TicketHigh = SceneKeyTypeDef.ReTicketHigh;
        public const int LastRecoverTime = SceneKeyTypeDef.PowerStartTime;
        public const int UnlimitActionStartTime = SceneKeyTypeDef.UnlimitActionStartTime;
        public const int UnlimitActionDuration = SceneKeyTypeDef.UnlimitActionConitnueTime;
    }
}

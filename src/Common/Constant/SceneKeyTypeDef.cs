namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Property keys a scene entity stores its server data under: the numbers of
    /// EntityDef.ScenePropertyType (and EntityProperty.SceneDef), so what the scene entity writes
    /// the scene module reads. Star has no member there and takes the next number.
    /// </summary>
    public static class SceneKeyTypeDef
    {
        public const int SceneId = (int)EntityDef.ScenePropertyType.SceneId;
        public const int Level = (int)EntityDef.ScenePropertyType.Level;
        public const int Exp = (int)EntityDef.ScenePropertyType.Exp;
        public const int WorkerCount = (int)EntityDef.ScenePropertyType.Worker;
        public const int Power = (int)EntityDef.ScenePropertyType.Power;
        public const int PowerStartTime = (int)EntityDef.ScenePropertyType.LastPowerRecoverTime;
        public const int ActivityId = (int)EntityDef.ScenePropertyType.ActivityId;
        public const int UnlimitActionStartTime = (int)EntityDef.ScenePropertyType.UnlimitedPowerStartTime;
        public const int UnlimitActionConitnueTime = (int)EntityDef.ScenePropertyType.UnlimitedPowerDuration;
        public const int ReTicketLow = (int)EntityDef.ScenePropertyType.TicketLow;
        public const int ReTicketMiddle = (int)EntityDef.ScenePropertyType.TicketMiddle;
        public const int ReTicketHigh = (int)EntityDef.ScenePropertyType.TicketHigh;
        public const int Star = (int)EntityDef.ScenePropertyType.TicketHigh + 1;
    }
}

namespace Hotfix.Common.Constant
{
    public static partial class EntityDef
    {
        /// <summary>
        /// Property keys by entity kind, as ints for Get/Set...Property.
        /// </summary>
        public static class EntityProperty
        {
            /// <summary>
            /// Keys of a scene entity: the numbers of ScenePropertyType, under the names the scene
            /// module reads them by.
            /// </summary>
            public static class SceneDef
            {
                public const int SceneId = (int)ScenePropertyType.SceneId;
                public const int CurrentLevel = (int)ScenePropertyType.Level;
                public const int Exp = (int)ScenePropertyType.Exp;
                public const int WorkerCount = (int)ScenePropertyType.Worker;
                public const int Power = (int)ScenePropertyType.Power;
                public const int LastRecoverTime = (int)ScenePropertyType.LastPowerRecoverTime;
                public const int Key = (int)ScenePropertyType.Key;
                public const int ActId = (int)ScenePropertyType.ActivityId;
                public const int UnlimitedPowerStartTime = (int)ScenePropertyType.UnlimitedPowerStartTime;
                public const int UnlimitedPowerSec = (int)ScenePropertyType.UnlimitedPowerDuration;
                public const int TicketLow = (int)ScenePropertyType.TicketLow;
                public const int TicketMiddle = (int)ScenePropertyType.TicketMiddle;
                public const int TicketHigh = (int)ScenePropertyType.TicketHigh;
            }
        }
    }
}

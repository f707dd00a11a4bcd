namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Property keys of a hero entity: the numbers of NpcPropertyType, so a hero's level read by
    /// NpcPropertyType.Level is the one its entity stores.
    /// </summary>
    public static class HeroVariableKeys
    {
        public const int NpcId = (int)NpcPropertyType.Id;
        public const int Exp = (int)NpcPropertyType.Exp;
        public const int Level = (int)NpcPropertyType.Level;
        public const int Build = (int)NpcPropertyType.Build;
        public const int Cooking = (int)NpcPropertyType.Cooking;
        public const int Felling = (int)NpcPropertyType.Felling;
        public const int Plant = (int)NpcPropertyType.Plant;
        public const int Combat = (int)NpcPropertyType.Combat;
        public const int Friend = (int)NpcPropertyType.Friend;
    }
}

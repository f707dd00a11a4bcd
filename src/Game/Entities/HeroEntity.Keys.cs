using Hotfix.Common.Constant;

namespace Hotfix.Game.Entities
{
    public partial class HeroEntity
    {
        /// <summary>
        /// Hero property keys under the names the exp-book module reads them by.
        /// </summary>
        public static class PropertyDef
        {
            public const int HeroNpcId = HeroVariableKeys.NpcId;
            public const int HeroExp = HeroVariableKeys.Exp;
            public const int HeroLevel = HeroVariableKeys.Level;
        }
    }
}

/*
 * Holds a hero's level and experience plus three attribute bonuses, each turning an integer bonus
 * into a percentage cut on countdowns.
 */
using UnityEngine;

namespace Hotfix.Game.Modules.Npc
{
    public class HeroPropertyCount
    {
        public int Level;
        public int Exp;
        public int NextLevelExp;

        public void SetProperty(int level, int exp, int nextLevelExp)
        {
            Level = level;
            Exp = exp;
            NextLevelExp = nextLevelExp;
        }

        public readonly HeroAttributeCount HeroAttribute = new HeroAttributeCount();

        public readonly HeroAttributeCount HeroAttributeB = new HeroAttributeCount();

        public readonly HeroAttributeCount HeroAttributeC = new HeroAttributeCount();
    }

    public class HeroAttributeCount
    {
        public int AttributeType;
        public int AttributeUp;
        public float AttributeUpFloat;
        
        public void SetAttribute(int type, int up)
        {
            AttributeType = type;
            AttributeUp = up;
            // One unit of up is a tenth of a percent, so up 50 gives 5.0.
            AttributeUpFloat = up * 0.1f;
        }
        
        public int GetSubTime(long countdownTime)
        {
            // With AttributeUpFloat 5.0, a countdown of 1000 becomes round(1000 × 0.95) = 950. A
            // bonus above 1000 units makes the factor negative, and the clamp below turns that
            // into 0.
            var time = Mathf.RoundToInt(countdownTime * (1f - AttributeUpFloat * 0.01f));
            if (time < 0)
            {
                time = 0;
            }

            return time;
        }
    }
}

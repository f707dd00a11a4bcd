/*
 * Carries an area together with a key index as one payload. Both fields are readonly and are set
 * once by the constructor.
 */
namespace Hotfix.Game.Scenes
{
    using Hotfix.Game.Modules.Scene;

    public class KeyUnlockAreaEventContext
    {
        public readonly Area Area;

        public readonly ulong KeyIndex;

        public KeyUnlockAreaEventContext(ulong keyIndex,Area area)
        {
            KeyIndex = keyIndex;
            Area = area;
        }
    }
}

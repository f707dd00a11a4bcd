/*
 * Carries an ActivityElfContext together with a tile origin, an integer size and an integer delay,
 * all readonly and set by the constructor.
 */
using UnityEngine;

namespace Hotfix.Game.Modules.Activity
{
    public class CreateActivityElfContext
    {
        public readonly ActivityElfContext ElfContext;
        public readonly Vector2 EntityTileOrigin;
        public readonly int EntitySize;
        public readonly int Delay;

        public CreateActivityElfContext(ActivityElfContext ctx, Vector2 tileOrigin, int size, int delay)
        {
            ElfContext = ctx;
            EntityTileOrigin = tileOrigin;
            EntitySize = size;
            Delay = delay;
        }
    }
}

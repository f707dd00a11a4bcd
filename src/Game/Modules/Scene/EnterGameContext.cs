/*
 * Wraps the server's enter-scene reply so it can be passed on as a context object.
 */
using Clientproto;

namespace Hotfix.Game.Modules.Scene
{
    public class EnterGameContext
    {
        public readonly S2C_EnterScene Data;

        public EnterGameContext(S2C_EnterScene data)
        {
            Data = data;
        }
    }
}

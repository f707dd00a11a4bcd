/*
 * Carries a scene's data together with flags saying whether this is the scene's first load and
 * whether it is part of entering the game.
 */
using Clientproto;

namespace Hotfix.Game.Modules.Scene
{
    public class LoadSceneContext
    {
        public readonly bool FirstLoad;
        public readonly bool EnterGame;
        public readonly Clientproto.Scene Data;

        public LoadSceneContext(bool firstLoad, bool enterGame, Clientproto.Scene data)
        {
            FirstLoad = firstLoad;
            EnterGame = enterGame;
            Data = data;
        }
    }
}

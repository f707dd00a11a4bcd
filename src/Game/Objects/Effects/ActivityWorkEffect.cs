/*
 * View for an effect prefab; Start turns it off and then on, so it is activated again even when
 * already shown, and Stop hides it.
 */
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.Objects.Effects
{
    [Asset("Assets/Bundles/Effects/Prefabs/EFF_KanFaTeXiao.prefab")]
    public class ActivityWorkEffect : GameObjectView
    {
        public void Start()
        {
            SetActive(false);
            SetActive(true);
        }

        public void Stop()
        {
            SetActive(false);
        }
    }
}

/*
 * Bubble kinds: UIBubble 0, SceneBubble 1, Bag 2, Room 3.
 */
namespace Hotfix.Game.Modules.Bubble
{
    public enum BubbleType
    {
        UIBubble = 0,
        SceneBubble,
        Bag = 2,
        Room = 3,
    }
}

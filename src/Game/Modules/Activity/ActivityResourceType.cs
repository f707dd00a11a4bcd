/*
 * Activity resource layouts: image with text, image only, or text only.
 */
namespace Hotfix.Game.Modules.Activity
{
    public enum ActivityResourceType
    {
        ImageAndText = 1,
        Image = 2,
        Text = 3
    }
}

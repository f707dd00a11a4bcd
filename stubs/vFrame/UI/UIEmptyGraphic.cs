// Replacement for vFrame's vFrame.UI.UIEmptyGraphic: a graphic that draws nothing and only takes pointer input.
using UnityEngine.UI;

namespace vFrame.UI
{
    public class UIEmptyGraphic : Graphic
    {
    }
}

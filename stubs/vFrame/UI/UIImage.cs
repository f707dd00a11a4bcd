// Replacement for vFrame's vFrame.UI.UIImage: a uGUI Image.
using UnityEngine.UI;

namespace vFrame.UI
{
    public class UIImage : Image
    {
    }
}

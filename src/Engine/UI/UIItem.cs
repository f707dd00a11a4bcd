/*
 * A UI view at sub-view level that can move itself under another transform.
 */
using Hotfix.Common.Constant;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Engine.UI
{
    [ViewLevel(ViewDef.ViewLevel.SubView)]
    public class UIItem : UIView, IUIItem
    {
        public void PlaceToParent(Transform parent)
        {
            if(Transform == null)
            {
                return;
            }
            // SetParent is called only when the view has a transform and the parent actually
            // changes.
            if (parent == Transform.parent)
            {
                return;
            }
            SetParent(parent);
        }
    }
}

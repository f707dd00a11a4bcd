/*
 * An immutable pair of a bound sub-view and the binding attribute whose context is passed to that
 * sub-view's Open.
 */
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Engine.Views
{
	public struct SubViewInfo
	{
		public readonly View SubView;
		public readonly BindingAttribute Attribute;

		public SubViewInfo(View subView, BindingAttribute attribute)
		{
			SubView = subView;
			Attribute = attribute;
		}
	}
}

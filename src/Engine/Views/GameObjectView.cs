/*
 * Reparents the view's Transform under a given parent and does nothing when the view has no
 * Transform.
 */
using UnityEngine;

namespace Hotfix.Engine.Views
{
	public class GameObjectView : ObjectView,IGameObjectView
	{
		public void PlaceToParent(Transform parent, bool worldPositionStays = false)
		{
			if (null == Transform)
			{
				return;
			}

			Transform.SetParent(parent, worldPositionStays);
		}
	}
}

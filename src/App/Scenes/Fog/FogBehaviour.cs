using Game.Constant;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Scenes.Fog
{
    /// <summary>
    /// The fog over a locked area. Pressing it raises MouseDown and tapping it OnFogClick, both
    /// with the area's id, so the board opens that area's popup and the other fogs stop their
    /// click animation.
    /// </summary>
    public class FogBehaviour : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
    {
        public int areaId;

        public void OnPointerDown(PointerEventData eventData)
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)SysEventIdDef.MouseDown, areaId);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)SysEventIdDef.OnFogClick, areaId);
        }
    }
}

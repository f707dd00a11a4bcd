using Game.Constant;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Scenes.Board
{
    /// <summary>
    /// An artwork of the side island: tapping it raises ArtworkClickEvent with the theme task it
    /// belongs to.
    /// </summary>
    public class ArtworkBehaviour : MonoBehaviour, IPointerClickHandler
    {
        public int taskId;

        public void OnPointerClick(PointerEventData eventData)
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)SysEventIdDef.ArtworkClickEvent, taskId);
        }
    }
}

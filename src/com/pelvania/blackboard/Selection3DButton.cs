using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace com.pelvania.blackboard
{
    /// @class Selection3DButton
    /// Button to select different 3D media types.
    
	public class Selection3DButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
        /// Event fired when button is down.
        [HideInInspector]
        public UnityEvent onButtonDown = new UnityEvent();
        /// Event fired when button is up.
        [HideInInspector]
        public UnityEvent onButtonUp = new UnityEvent();


        /// @fn void OnPointerDown(PointerEventData eventData)
        /// Fires button down event.

        public void OnPointerDown(PointerEventData eventData)
        {
            // Listeners are added in code, since both events are hidden from the inspector.
            onButtonDown.Invoke();
        }

        /// @fn void OnPointerUp(PointerEventData eventData)
        /// Fires button up event.
        /// param eventData Event data
        
        public void OnPointerUp(PointerEventData eventData)
        {
			onButtonUp.Invoke();
		}
	}
}

/*
 * Raises onClick as soon as the pointer goes down, not when it is released; pointer enter is
 * handled but does nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class NewButton : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
{
    public UnityEvent onClick = new UnityEvent();

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onClick.Invoke();
    }
}

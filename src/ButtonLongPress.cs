using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Project button of the viewer's grid; the viewer selects a project by invoking its onClick.
/// </summary>
public class ButtonLongPress : MonoBehaviour
{
    public UnityEvent onClick = new UnityEvent();
}

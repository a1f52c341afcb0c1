using com.pelvania.blackboard;
using UnityEngine;

/// <summary>
/// Rotate and scale handles of the selected 3D element: Rotating and Scaling hold while their
/// button is pressed, so the camera leaves the drag to them.
/// </summary>
public class Selection3DHandler : MonoBehaviour
{
    public Selection3DButton rotateButton, scaleButton;

    public bool Rotating { get; private set; }
    public bool Scaling { get; private set; }

    void Start()
    {
        rotateButton.onButtonDown.AddListener(() => Rotating = true);
        rotateButton.onButtonUp.AddListener(() => Rotating = false);
        scaleButton.onButtonDown.AddListener(() => Scaling = true);
        scaleButton.onButtonUp.AddListener(() => Scaling = false);
    }
}

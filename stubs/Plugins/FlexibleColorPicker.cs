// Stand-in for the Flexible Color Picker plug-in: keeps the colour it is given; no picker is drawn.
using UnityEngine;

public class FlexibleColorPicker : MonoBehaviour
{
    public Color color = Color.white;
}

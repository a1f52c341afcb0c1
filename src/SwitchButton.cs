/*
 * Two buttons act as a two-way switch. SwitchPressed gives the pressed button the enabled colors
 * and the other the disabled colors, then raises the matching event. Any button other than button1
 * counts as the second. Reset restores the first button's look without raising either event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SwitchButton : MonoBehaviour
{
    public Button button1;
    public Button button2;
    public Color enabledColor;
    public Color enabledTextColor;
    public Color disabledColor;
    public Color disabledTextColor;
    public UnityEngine.Events.UnityEvent onFirstPressed;
    public UnityEngine.Events.UnityEvent onSecondPressed;

    private void Awake()
    {
    }

    public void SwitchPressed(Button p_button)
    {
        // Any button that is not button1 is treated as button2, including one from outside the
        // pair.
        if(p_button == button1)
        {
            button1.targetGraphic.color = enabledColor;
            // Only the first TextMeshProUGUI found under each button is recolored.
            button1.GetComponentInChildren<TextMeshProUGUI>().color = enabledTextColor;
            button2.targetGraphic.color = disabledColor;
            button2.GetComponentInChildren<TextMeshProUGUI>().color = disabledTextColor;

            onFirstPressed.Invoke();
        }
        else
        {
            button2.targetGraphic.color = enabledColor;
            button2.GetComponentInChildren<TextMeshProUGUI>().color = enabledTextColor;
            button1.targetGraphic.color = disabledColor;
            button1.GetComponentInChildren<TextMeshProUGUI>().color = disabledTextColor;

            onSecondPressed.Invoke();
        }
    }

    /// <summary>
    /// Unity also calls a method named Reset in the editor when the component is added or reset, so
    /// this runs there too and needs both buttons assigned.
    /// </summary>
    public void Reset()
    {
        button1.targetGraphic.color = enabledColor;
        button1.GetComponentInChildren<TextMeshProUGUI>().color = enabledTextColor;
        button2.targetGraphic.color = disabledColor;
        button2.GetComponentInChildren<TextMeshProUGUI>().color = disabledTextColor;
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using com.pelvania.common.utils;


namespace com.pelvania.blackboard
{
    /// @class OptionsHandler
    /// Shows action buttons panel.

    public class OptionsHandler : ViewHandler
    {
        /// options buttons
        public List<GameObject> buttons;
        /// special options buttons
        public List<Button> keepButtons;
        /// mirror options panel
        public GameObject mirrorPanel;

        private Button previousButton;
        private bool scaleActive = true;


        /// @property bool ActionsButton
        /// Sets delete and modify options button state.

        public bool ActionsButton
        {
            // buttons[0] and buttons[4] always change together; the getter reads only the first.
            get { return buttons[0].activeSelf; }
            set
            {
                buttons[0].SetActive(value);
                buttons[4].SetActive(value);
            }
        }

        /// @fn void OnSelected(Button _button)
        /// Hides previous options buttons and shows new associated options buttons.
        /// @param _button The options button

        public void OnSelected(Button _button)
        {
            // A second press on the same keep button toggles it off; a press on another one
            // releases the previous button before highlighting the new one.
            if (keepButtons.Contains(previousButton))
            {
                if (previousButton == _button)
                {
                    OnUnselected();

                    return;
                }
                else
                {
                    OnUnselected();

                    GetComponentInParent<ButtonsHandler>().OnButtonPressed(_button);
                }
            }
            else
            {
                GetComponentInParent<ButtonsHandler>().OnButtonPressed(_button);
            }

            previousButton = _button;
        }
        /// @fn void OnUnselected()
        /// When currently selected button is clicked, hides associated options buttons.

        public void OnUnselected()
        {
            // Non-strict, so the colours are restored even when the handler no longer lists the
            // button as active.
            GetComponentInParent<ButtonsHandler>().OnButtonReleased(previousButton, false);

            previousButton = null;
        }


        public void ResetButtons()
        {
            // deselect current button
            if (previousButton != null && keepButtons.Contains(previousButton))
                OnUnselected();

            // show/hide options and mirror panel
            foreach (var button in buttons)
            {
                button.SetActive(false);
            }
            mirrorPanel.SetActive(false);

            // buttons[0] stays visible after a reset even when every other option is hidden.
            buttons[0].SetActive(true);
        }
        public void ShowButtons()
        {
            ResetButtons();

            // image / audio / video selection
            if (Data.CurrentContentType == Data.ContentType.concept)
                return;
            
            buttons[0].SetActive(true);
            buttons[1].SetActive(true);

            // Audio content gets no buttons[2].
            if (Data.CurrentContentType != Data.ContentType.audio)
                buttons[2].SetActive(true);
            buttons[3].SetActive(true);
            buttons[4].SetActive(true);
        }
        public void OpenCloseMirrorPanel()
        {
            mirrorPanel.SetActive(!mirrorPanel.activeSelf);
        }

        public void SwitchMoveScale()
        {
            // The icon rotation tracks the mode: 0 degrees when switching away from scale, 45 when
            // switching back.
            if (scaleActive)
            {
                buttons[4].transform.Find("icon").GetComponent<RectTransform>().rotation = Quaternion.Euler(0.0f, 0.0f, 0f);
            }
            else
            {
                buttons[4].transform.Find("icon").GetComponent<RectTransform>().rotation = Quaternion.Euler(0.0f, 0.0f, 45f);
            }

            scaleActive = !scaleActive;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.pelvania.blackboard
{
    /// @class ButtonsHandler
    /// Shows selection buttons panel.
    
	public class ButtonsHandler : MonoBehaviour
    {
        // exclusive selection buttons
        public List<Button> onlyOnceButtons;
        // non exclusive selection buttons
        public List<Button> keepButtons;
        // active/inactive selection buttons
        public List<Button> selectionButtons;
        // active/inactive manipulabtion buttons
        public List<Button> manipulateButtons;
        // active/inactive media buttons
        public List<Button> imageButtons, audioButtons, videoButtons, modelButtons, textButtons;
        // active/inactive additional text buttons
        public List<Button> textButtons2, textButtons3, textButtons4, textButtons5, textButtons6, textButtons7;
        // active/inactive effect buttons
        public List<Button> effectButtons;

        // state for each selection button
        private Dictionary<Button, bool> buttonsState;
        /// <summary>
        /// Active buttons, at most one per family; OnButtonPressed swaps out the previous member of
        /// the same family.
        /// </summary>
        private List<Button> activeButtons;


        /// @fn void Awake()
        /// Sets selection buttons default state.

        void Awake()
        {
            // custom structure to locate each type of selection buttons easier
            buttonsState = new Dictionary<Button, bool>();
            // Dictionary.Add throws on a duplicate key, so a button listed twice across
            // onlyOnceButtons and keepButtons fails here.
            foreach (Button button in onlyOnceButtons)
            {
                buttonsState.Add(button, false);
            }
            foreach (Button button in keepButtons)
            {
                buttonsState.Add(button, false);
            }

            // selected buttons stack
            activeButtons = new List<Button>();
        }


        /// <summary>
        /// Marks a keep button as active and restores any other active button of its family, so
        /// each family highlights one button at most.
        /// </summary>
        public void OnButtonPressed(Button _button)
        {
            // Only keep buttons carry a persistent highlight; others keep their default
            // transitions.
            if (!keepButtons.Contains(_button))
                return;

            List<Button> family = FindFamily(_button);

            // Break right after Remove: changing the list while the foreach goes on would throw,
            // and only one family member can be active anyway.
            foreach (Button btn in activeButtons)
            {
                if (family.Contains(btn))
                {
                    ColorBlock colors;

                    // Restores the unselected look: the stored normal colour goes back into
                    // pressedColor, and normal and selected take the highlighted colour.
                    colors = btn.colors;
                    colors.pressedColor = colors.normalColor;
                    colors.normalColor = colors.selectedColor = colors.highlightedColor;
                    btn.colors = colors;

                    activeButtons.Remove(btn);

                    break;
                }
            }

            
            ColorBlock activeColors;

            // Inverse of the restore above: pressedColor holds the original normal colour while
            // the button is active, so releasing can put it back.
            activeColors = _button.colors;
            activeColors.normalColor = activeColors.selectedColor = activeColors.pressedColor;
            activeColors.pressedColor = activeColors.highlightedColor;
            _button.colors = activeColors;

            activeButtons.Add(_button);
        }
        
        /// @fn bool OnButtonReleased(Button _button)
        /// If selection button is clicked, makes sure only one section button is active.
        /// @param _button The selection button
        /// @return False if not selected, true if unselected
        
        public bool OnButtonReleased(Button _button, bool _strict = false)
        {
            // With _strict false the release goes ahead even if this button is not in the active
            // list, and the colour swap still runs.
            if (!keepButtons.Contains(_button))
                return false;

            if (_strict)
            {
                // Strict mode only releases a button that is itself active, so colours are not
                // swapped on a button that was never pressed.
                bool found = false;

                foreach (Button btn in activeButtons)
                {
                    if (btn == _button)
                    {
                        found = true;

                        break;
                    }
                }

                if (!found)
                    return false;
            }

            ColorBlock colors;

            colors = _button.colors;
            colors.pressedColor = colors.normalColor;
            colors.normalColor = colors.selectedColor = colors.highlightedColor;
            _button.colors = colors;

            activeButtons.Remove(_button);

            return true;
        }

        /// <summary>
        /// Returns the last listed group holding the button, or an empty list when it is in none,
        /// so no other button is restored.
        /// </summary>
        private List<Button> FindFamily(Button _button)
        {
            List<Button> family = new List<Button>();

            if (selectionButtons.Contains(_button))
                family = selectionButtons;
            if (manipulateButtons.Contains(_button))
                family = manipulateButtons;

            if (imageButtons.Contains(_button))
                family = imageButtons;
            if (audioButtons.Contains(_button))
                family = audioButtons;
            if (videoButtons.Contains(_button))
                family = videoButtons;
            if (modelButtons.Contains(_button))
                family = modelButtons;
            if (textButtons.Contains(_button))
                family = textButtons;
            if (textButtons2.Contains(_button))
                family = textButtons2;
            if (textButtons3.Contains(_button))
                family = textButtons3;
            if (textButtons4.Contains(_button))
                family = textButtons4;
            if (textButtons5.Contains(_button))
                family = textButtons5;
            if (textButtons6.Contains(_button))
                family = textButtons6;
            if (textButtons7.Contains(_button))
                family = textButtons7;
            if (effectButtons.Contains(_button))
                family = effectButtons;

            return family;
        }
	}
}

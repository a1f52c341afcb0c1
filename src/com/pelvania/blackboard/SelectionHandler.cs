/*
 * Drives a column of media-type selection buttons that open a thumbnail panel. A frame after start
 * it reads the project type, and Initialize shows the first page. For markerless projects (type 1)
 * it hides selections[0]; for other projects it auto-selects selections[0] and locks the rest.
 * Selecting a button sets Data.CurrentContentType, recolours it through ButtonsHandler, fills and
 * fades in the SelectionPanelHandler panel, and schedules OnUnselected. OnSelected and
 * OnSVTouching cancel or restart that Invoke timer, and OnUnselected releases the button and fades
 * the panel out. Next and Previous flip between the first page and the remaining buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using com.pelvania.common.utils;


namespace com.pelvania.blackboard
{
    /// @class SelectionHandler
    /// Shows selection buttons for each media type.

    public class SelectionHandler : ViewHandler
    {
        /// selection buttons panel
        public GameObject selectionPanel;
        /// selection buttons
        public List<GameObject> selections;
        /// next buttons
        public GameObject next, previous;
        // buttons handler
        public ButtonsHandler buttonsHandler;
        // max number of visible selection buttons
        public int maxButtons = 6;

        private Button previousButton;
        private SelectionPanelHandler selectionPHandler;
        
        /// markerless flag
        public bool IsMarkerless { get; set; }
        
        /// panel hide time
        public int PanelHideTime { get; set; }

        /// event to call to other view handler
        public UnityEvent onSelected;


		private IEnumerator Start ()
        {
            // Waits one frame before reading Data.CurrentProject and the panel handler, and
            // Initialize needs IsMarkerless to be set first.
            yield return null;

            // The number of seconds the thumbnail panel stays open without interaction.
            PanelHideTime = 5;

            if (Data.CurrentProject.type == 1)
            {
                IsMarkerless = true;
            }
            else
            {
                IsMarkerless = false;
            }

            selectionPHandler = selectionPanel.GetComponent<SelectionPanelHandler>();

            Initialize();
        }

		/// @fn void Next()
		/// Displays next page of selection buttons.
		
		public void Next()
		{
            int firstButton = 0;
            if (IsMarkerless)
            {
                firstButton = 1;
            }

			// Hides the maxButtons - 1 buttons of the first page. Example: maxButtons 6 and no
			// markerless offset hide indices 0 to 4 and show 5 onward.
			for (int i = firstButton; i < firstButton + (maxButtons - 1); i++)
			{
				selections[i].SetActive(false);
			}
		
			for(int i = firstButton + (maxButtons - 1); i < selections.Count; i++)
			{
				selections[i].SetActive(true);
			}
						
			next.SetActive(false);
			previous.SetActive(true);
		}
		
		/// @fn void Previous()
		/// Displays previous page of selection buttons.
		
		public void Previous()
		{
            int firstButton = 0;
            if (IsMarkerless)
            {
                firstButton = 1;
            }

            for (int i = firstButton; i < firstButton + (maxButtons - 1); i++)
            {
                selections[i].SetActive(true);
			}
			
            for(int i = firstButton + (maxButtons - 1); i < selections.Count; i++)
			{
				selections[i].SetActive(false);
			}

			next.SetActive(true);
			previous.SetActive(false);
		}
		
		/// @fn void OnSelected(Button _button)
		/// Displays thumbnails for selected button.
		/// @param _button The media selected

        public void OnSelected(Button _button)
		{
            // Stops any pending auto-hide so that it cannot close the panel that is about to open.
            CancelInvoke("OnUnselected");

            if (previousButton == _button)
            {
                // Clicking the active button again closes it. The close is deferred through Invoke
                // instead of being called directly.
                Invoke("OnUnselected", 0f);
                return;
            }

            // ButtonsHandler recolours this button and returns any active button of the same
            // family to its normal colours.
            buttonsHandler.OnButtonPressed(_button);
            
            previousButton = _button;

            // The selections order must follow Data.ContentType offset by one: selections[0] gives
            // (ContentType)1, selections[1] gives (ContentType)2.
            Data.CurrentContentType = (Data.ContentType)(selections.IndexOf(_button.gameObject) + 1);
            // The thumbnails take their background colour from this button's bg child.
            selectionPHandler.BgColor = _button.transform.Find("bg").GetComponent<Image>().color;
            selectionPHandler.FillThumbnailGrid();
            StartCoroutine(selectionPHandler.ShowPanel());

            // Closes the panel automatically after PanelHideTime seconds unless OnSVTouching
            // restarts the timer.
            Invoke("OnUnselected", PanelHideTime);

            onSelected.Invoke();
		}

        public void UpdateSelectionSV()
        {
            selectionPHandler.FillThumbnailGrid();
        }
        
        /// @fn void OnUnselected()
		/// When currently selected button is clicked, hides new associated thumbnails.
		
		public void OnUnselected()
		{
            // wait for new ar selection panel
            if(!transform.parent.parent.gameObject.activeSelf)
            {
                // While the grandparent object is inactive, the close is retried every
                // PanelHideTime seconds instead of running now.
                Invoke("OnUnselected", PanelHideTime);
                return;
            }

            // Releases the button in non-strict mode. ButtonsHandler returns without change when
            // previousButton is null or is not a keep button.
            buttonsHandler.OnButtonReleased(previousButton);
            
            previousButton = null;

            selectionPHandler.HidePanel();
		}

        public void OnSVTouching()
        {
            // The countdown restarts only when the panel is more than half faded in, so touches
            // during the early fade-in or after hiding do not keep it alive.
            if (selectionPanel.GetComponent<CanvasGroup>().alpha > 0.5f)
            {
                CancelInvoke("OnUnselected");
                Invoke("OnUnselected", PanelHideTime);
            }
        }

        public void AllMarkersSelected()
        {
            for (int i = 1; i < selections.Count; i++)
            {
                // Unlocks every button after selections[0], then fires selections[1]'s onClick
                // listeners as if it had been clicked.
                selections[i].GetComponent<Button>().interactable = true;
            }

            selections[1].GetComponent<Button>().onClick.Invoke();
        }

        public void Initialize()
        {
            previous.SetActive(false);
            next.SetActive(false);

            for (int i = 0; i < selections.Count; i++)
            {
                selections[i].gameObject.SetActive(false);
            }

            int firstButton = 0;
            if (IsMarkerless)
            {
                firstButton = 1;
            }

            // Example: maxButtons 6, not markerless, 9 selections gives lastButton 6, which is
            // less than 9, so it becomes 5. Buttons 0 to 4 show and the next arrow takes the sixth
            // slot, as Next expects.
            int lastButton = firstButton + maxButtons;

            if (lastButton > selections.Count)
            {
                lastButton = selections.Count;

                // When there are fewer buttons than a page, the last index is clamped and the
                // column is aligned middle-left.
                GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
            }

            if (lastButton < selections.Count)
            {
                lastButton--;

                next.SetActive(true);
            }

            for (int i = firstButton; i < lastButton; i++)
            {
                selections[i].gameObject.SetActive(true);
            }

            // Select OBJ selection button by default

            if (!IsMarkerless)
            {
                // Fires selections[0]'s onClick listeners. The cancel that follows removes the
                // auto-hide, so the default panel stays open.
                selections[0].GetComponent<Button>().onClick.Invoke();

                CancelInvoke("OnUnselected");

                // Disable plane markers buttons
                
                for (int i = 1; i < selections.Count; i++)
                {
                    // Locks the remaining buttons until AllMarkersSelected unlocks them.
                    selections[i].GetComponent<Button>().interactable = false;
                }
            }
            else
            {
                selections[0].SetActive(false);
                selectionPHandler.HidePanel();
            }
        }

        private void OnDestroy()
        {
            // Drops every listener added to onSelected when this object is destroyed.
            onSelected.RemoveAllListeners();
        }
    }
}

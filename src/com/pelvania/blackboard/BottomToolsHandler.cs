/*
 * Builds the paged bottom toolbar for the selected scene object. ShowToolButtons chooses a slice
 * of buttons by file type into currentButtons, and Show activates up to six of them. When there
 * are more, the last slot becomes a next arrow, and Next and Previous page in windows of five plus
 * an arrow, with ResizePanel widening the panel to fit. OnSelected and OnUnselected track held
 * buttons in previousButtons and forward presses and releases to the ButtonsHandler found in a
 * parent. ResetButtons releases every held button and hides the whole bar, so each Show* method
 * starts from it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Video;
using com.pelvania.common.data;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using TMPro;

using Button = UnityEngine.UI.Button;

namespace com.pelvania.blackboard
{
    public class BottomToolsHandler : ViewHandler
    {
        /// <summary>
        /// Slots 0 and 1 become currentButtons[0] and [1] for audio and video, used by ShowPlayStop
        /// and ShowLoop; slots 2 to 11 are text tools, with 4 to 6 for style and 7 to 10 for
        /// alignment.
        /// </summary>
        public List<GameObject> buttons;
        public GameObject next, previous;
        /// <summary>
        /// Buttons in keepButtons stay held independently. Among keepButtons2 only one is held at a
        /// time. Buttons in neither list are pressed but not tracked.
        /// </summary>
        public List<Button> keepButtons, keepButtons2;
        public GameObject textPanel, fontSizePanel, colorPickerPanel;

        /// <summary>
        /// Buttons currently held selected, in the order they were pressed.
        /// </summary>
        private List<Button> previousButtons;
        private List<GameObject> currentButtons;

        void Start()
        {
            currentButtons = new List<GameObject>();
            previousButtons = new List<Button>();
        }

        /*** COMMON METHODS ***/
        public void OnSelected(Button _button)
        {
            // Pressing a held button releases it unless it belongs to keepButtons2; a member of
            // that group is only released when another member replaces it.
            if (previousButtons.Contains(_button))
            {
                if (!keepButtons2.Contains(_button))
                {
                    OnUnselected(_button);
                }
            }
            else
            {
                GetComponentInParent<ButtonsHandler>().OnButtonPressed(_button);

                if (keepButtons.Contains(_button))
                {
                    previousButtons.Add(_button);
                }
                else if (keepButtons2.Contains(_button))
                {
                    // Releases the earlier group member before the new one is added; only one is
                    // released, because at most one is held. The strict release leaves its colours
                    // alone when the handler has already restored them.
                    for (int x = previousButtons.Count - 1; x >= 0; x--)
                    {
                        if (keepButtons2.Contains(previousButtons[x]))
                        {
                            GetComponentInParent<ButtonsHandler>().OnButtonReleased(previousButtons[x], true);
                            previousButtons.Remove(previousButtons[x]);
                            break;
                        }
                    }
                    previousButtons.Add(_button);
                }
            }
        }

        public void OnUnselected(Button _button)
        {
            // Uses the non-strict release; List.Remove ignores a button that is not held.
            GetComponentInParent<ButtonsHandler>().OnButtonReleased(_button, false);
            previousButtons.Remove(_button);
        }

        public void ShowToolButtons(GameObject _go)
        {
            // The type comes from the object's name. An unrecognised type falls to default, which
            // leaves the toolbar as it was.
            switch (FilesHelper.GetType(_go.name))
            {
                case "image":
                    ShowImageButtons();
                    break;
                case "gif":
                    ShowGifButtons();
                    break;
                case "audio":
                    ShowAudioButtons();

                    // Must run after ShowAudioButtons, so that currentButtons[0] is the play/stop
                    // button. A playing source gets the stop icon; an idle one gets play.
                    if (_go.GetComponent<AudioSource>().isPlaying)
                    {
                        ShowPlayStop(false);
                    }
                    else
                    {
                        ShowPlayStop(true);
                    }

                    ShowLoop(_go.GetComponent<AudioDataHandler>().Loop);
                    break;
                case "video":
                    ShowVideoButtons();

                    if (_go.GetComponent<VideoPlayer>().isPlaying)
                    {
                        ShowPlayStop(false);
                    }
                    else
                    {
                        ShowPlayStop(true);
                    }

                    ShowLoop(_go.GetComponent<VideoDataHandler>().Loop);
                    break;
                case "model":
                    ShowModelButtons();
                    break;
                case "text":
                    ShowTextButtons();

                    TextMeshPro textMesh = _go.GetComponentInChildren<TextMeshPro>();
                    // Marks the style and alignment buttons that match the text. ResetButtons has
                    // just cleared previousButtons, so each call takes the press path and notifies
                    // ButtonsHandler. Alignments other than these four select no button.
                    if (textMesh.fontStyle.Has(FontStyles.Bold)) OnSelected(buttons[4].GetComponent<Button>());
                    if(textMesh.fontStyle.Has(FontStyles.Italic)) OnSelected(buttons[5].GetComponent<Button>());
                    if (textMesh.fontStyle.Has(FontStyles.Underline)) OnSelected(buttons[6].GetComponent<Button>());

                    if(textMesh.alignment == TextAlignmentOptions.Left) OnSelected(buttons[7].GetComponent<Button>());
                    else if (textMesh.alignment == TextAlignmentOptions.Center) OnSelected(buttons[8].GetComponent<Button>());
                    else if (textMesh.alignment == TextAlignmentOptions.Right) OnSelected(buttons[9].GetComponent<Button>());
                    else if (textMesh.alignment == TextAlignmentOptions.Justified) OnSelected(buttons[10].GetComponent<Button>());

                    ShowText(_go);
                    ShowFontSize(_go);
                    ShowColor(_go);
                    break;
                default:
                    break;
            }
        }

        /*** IMAGE METHODS ***/
        public void ShowImageButtons()
        {
            ResetButtons();
        }


        /*** GIF METHODS ***/
        public void ShowGifButtons()
        {
            ResetButtons();
        }


        /*** AUDIO METHODS ***/
        public void ShowAudioButtons()
        {
            ResetButtons();

            // Audio takes buttons 0 and 1: start 0 with length 2.
            int start = 0, len = 2;
            for (int x = start; x < start + len; x++)
            {
                currentButtons.Add(buttons[x]);
            }

            Show();
        }


        /*** VIDEO METHODS ***/
        public void ShowVideoButtons()
        {
            ResetButtons();

            int start = 0, len = 2;
            for (int x = start; x < start + len; x++)
            {
                currentButtons.Add(buttons[x]);
            }

            Show();
        }


        /*** MODEL METHODS ***/
        public void ShowModelButtons()
        {
            ResetButtons();
        }


        /*** TEXT METHODS ***/
        public void ShowTextButtons()
        {
            ResetButtons();

            // Text takes buttons 2 to 11, which is more than one page, so Show adds the next
            // arrow.
            int start = 2, len = 10;
            for (int x = start; x < start + len; x++)
            {
                currentButtons.Add(buttons[x]);
            }

            Show();
        }


        /*** COMMON METHODS ***/
        public void ResetButtons()
        {
            // Iterates backwards because OnUnselected removes entries from previousButtons.
            for (int x = previousButtons.Count-1; x >= 0; x--)
            {
                OnUnselected(previousButtons[x]);
            }

            foreach (GameObject go in buttons)
            {
                go.SetActive(false);
            }

            next.SetActive(false);
            previous.SetActive(false);
            currentButtons = new List<GameObject>();
            // Hides the bar through alpha and raycast blocking rather than SetActive, so this
            // object stays active.
            GetComponent<CanvasGroup>().alpha = 0;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            textPanel.SetActive(false);
            fontSizePanel.SetActive(false);
            colorPickerPanel.SetActive(false);
        }

        public void Show()
        {
            // Example: 10 text buttons exceed 6, so hasNext is set. Slots 0 to 4 show buttons,
            // slot 5 shows the next arrow, and ResizePanel(6) runs. With 2 buttons, both show and
            // no arrow appears.
            int start = 0, len = 6;
            bool hasNext = false;

            if (currentButtons.Count < len)
            {
                len = currentButtons.Count;
            }
            else if (currentButtons.Count > len)
            {
                hasNext = true;
            }

            for (int x = start; x < start + len; x++)
            {
                if (x == start + len - 1 && hasNext)
                {
                    next.SetActive(true);
                }
                else
                {
                    currentButtons[x].SetActive(true);
                }
            }

            ResizePanel(len);
            GetComponent<CanvasGroup>().alpha = 1;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void Next()
        {
            next.SetActive(false);

            // When the previous arrow is visible, this first skips the hidden buttons before the
            // page, then hides the visible run and advances start past it. Example: 10 buttons
            // with 0 to 4 visible gives start 5. Five remain, which fits in len 5, so buttons 5 to
            // 9 show without a next arrow.
            int start = 0, len = 5;
            bool hasNext = false;

            if (previous.activeSelf)
            {
                for (int x = start; x < currentButtons.Count; x++)
                {
                    if (currentButtons[x].activeSelf) break;
                    else start++;
                }
            }

            for (int x = start; x < currentButtons.Count; x++)
            {
                if (!currentButtons[x].activeSelf) break;
                else
                {
                    currentButtons[x].SetActive(false);
                    start++;
                }
            }

            if (currentButtons.Count - start <= len)
            {
                len = currentButtons.Count - start;
            }
            else if (currentButtons.Count - start > len)
            {
                hasNext = true;
            }

            for (int x = start; x < start + len; x++)
            {
                if (x == start + len - 1 && hasNext)
                {
                    next.SetActive(true);
                }
                else
                {
                    currentButtons[x].SetActive(true);
                }
            }

            previous.SetActive(true);
            // The extra slot counts the previous arrow; when hasNext holds, the next arrow already
            // uses the last of len.
            ResizePanel(len + 1);
        }

        public void Previous()
        {
            previous.SetActive(false);

            int start = 0, len = 5;
            bool hasPrevious = false;

            // Finds the first visible button, hides it and everything after it, then shows the
            // five before it. This requires at least five buttons before the first visible one.
            for (int x = start; x < currentButtons.Count; x++)
            {
                if (currentButtons[x].activeSelf) break;
                else start++;
            }

            for (int x = start; x < currentButtons.Count; x++)
            {
                currentButtons[x].SetActive(false);
            }

            if (start - len > 0)
            {
                hasPrevious = true;
            }

            // Example: with 5 to 9 visible, start is 5 and start minus len is 0, so there is no
            // previous arrow and buttons 0 to 4 return, followed by the next arrow.
            for (int x = start - len; x < start; x++)
            {
                if (x == start - len && hasPrevious)
                {
                    previous.SetActive(true);
                }
                else
                {
                    currentButtons[x].SetActive(true);
                }
            }

            next.SetActive(true);
            ResizePanel(len + 1);
        }

        public void ShowPlayStop(bool _play)
        {
            if (_play)
            {
                // Child 0 is the play icon and child 1 the stop icon; the label is localised to
                // match.
                currentButtons[0].transform.GetChild(0).gameObject.SetActive(true);
                currentButtons[0].transform.GetChild(1).gameObject.SetActive(false);
                currentButtons[0].GetComponentInChildren<TextMeshProUGUI>().text = LanguageHandler.Instance.GetString("play");
            }
            else
            {
                currentButtons[0].transform.GetChild(1).gameObject.SetActive(true);
                currentButtons[0].transform.GetChild(0).gameObject.SetActive(false);
                currentButtons[0].GetComponentInChildren<TextMeshProUGUI>().text = LanguageHandler.Instance.GetString("stop");
            }
        }

        public void ShowLoop(bool _isLoop)
        {
            if (_isLoop)
            {
                // Child 1 is shown while looping and child 0 otherwise.
                currentButtons[1].transform.GetChild(0).gameObject.SetActive(false);
                currentButtons[1].transform.GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                currentButtons[1].transform.GetChild(1).gameObject.SetActive(false);
                currentButtons[1].transform.GetChild(0).gameObject.SetActive(true);
            }
        }

        public void ShowHideTextPanel(string _text)
        {
            // Toggles the panel; the text is only written when it opens.
            textPanel.SetActive(!textPanel.activeSelf);
            if (textPanel.activeSelf)
            {
                textPanel.GetComponentInChildren<TextMeshProUGUI>().text = _text;
            }
        }

        public void ShowHideTextSizePanel(string _text)
        {
            fontSizePanel.SetActive(!fontSizePanel.activeSelf);
            if (fontSizePanel.activeSelf)
            {
                fontSizePanel.GetComponentInChildren<TextMeshProUGUI>().text = _text;
            }
        }

        public void ShowHideColorPicker(Color _color)
        {
            colorPickerPanel.SetActive(!colorPickerPanel.activeSelf);
            if (colorPickerPanel.activeSelf)
            {
                colorPickerPanel.GetComponent<FlexibleColorPicker>().color = _color;
            }
        }

        public void ShowText(GameObject _go)
        {
            // Fills the panel without changing whether it is visible; ResetButtons has already
            // hidden it.
            textPanel.GetComponentInChildren<TextMeshProUGUI>().text = _go.GetComponent<TextDataHandler>().Text;
        }

        public void ShowFontSize(GameObject _go)
        {
            fontSizePanel.GetComponentInChildren<TMP_InputField>().text = _go.GetComponent<TextDataHandler>().FontSize.ToString();
        }

        public void ShowColor(GameObject _go)
        {
            colorPickerPanel.GetComponent<FlexibleColorPicker>().color = _go.GetComponent<TextDataHandler>().FontColor;
        }

        private void ResizePanel(int _activeButtons)
        {
            RectTransform rt = GetComponent<RectTransform>();
            // Each active slot widens the panel by 0.04 of its parent on each side, so 6 slots
            // give anchors 0.26 to 0.74, about 48% of the width.
            rt.anchorMin = new Vector2(0.5f - (0.04f * _activeButtons), 0);
            rt.anchorMax = new Vector2(0.5f + (0.04f * _activeButtons), 1);
        }
    }
}

/*
 * Runs a projects screen: it fills a scroll view with one button per project, newest first, and
 * sets the toolbar buttons from how many projects are selected. Start waits one frame, builds the
 * grid, may show a one-time beta notice, then finds the selection toggle that Update watches.
 * Clicks and toggles record a selection count in selectedProjCount, and ShowToolBarButtons turns
 * that count into button states. A tap that lands on no UI element outside multiple mode clears
 * the selection after a short delay. A reload stops any grid or thumbnail load still running
 * before starting a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.pelvania.inventor
{
    public class IViewHandler : ViewHandler
    {
        public bool IsMultiple { get; set; }
        public GameObject mainPanel;
        public GameObject qrPanel;
        public GameObject projectsSV;
        public GameObject projectButton;
        public Button editButton;
        public Button printButton;
        public Button deleteButton;
        public Button sendButton;
        public Button importButton;
        public Button cancelButton;

        /// <summary>
        /// Drives ShowToolBarButtons: 0 allows only import, 1 allows edit, print, delete and send,
        /// and more than 1 allows only delete and send.
        /// </summary>
        int selectedProjCount = 0;
        Toggle toggle;
        // The grid load running and the thumbnail load it waits for, stopped by a reload.
        IEnumerator gridLoad, thumbnailLoad;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            yield return null;
            IsMultiple = false;
            LoadProjectGrid();
            // startMessage helper
            if (PlayerPrefs.GetInt(Prefs.PPrefs_betaMaxProjects, 0) == 0
                && Utils.inapp_maxProjects == 2)
            {
                // Once the user ticks "don't show", the pref becomes 1 and this window is skipped
                // on later starts.
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(
                    LanguageHandler.Instance.GetString("hello"),
                     LanguageHandler.Instance.GetString("message_beta_max"),
                    delegate (bool dontShow)
                    {
                        if (dontShow)
                            PlayerPrefs.SetInt(Prefs.PPrefs_betaMaxProjects, 1);
                    });
            }

            // Passing true also finds a Toggle whose object is inactive.
            toggle = projectsSV.GetComponentInChildren<Toggle>(true);
        }

        // Update is called once per frame
        void Update()
        {
            // The touch test holds on every frame a single finger stays down, not only on the
            // first frame.
            if (Input.touchCount == 1 || Input.GetMouseButtonDown(0))
            {
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null
                    && !IsMultiple)
                {
                    // Because of the 0.2 s wait, a selection made in that time is cleared as well.
                    StartCoroutine(ResetButtons());
                }
            }
            if (toggle != null)
            {
                // Only the end values 0 and 1 change the cancel button, so during a fade between
                // them it keeps its current state.
                if (toggle.GetComponent<CanvasGroup>().alpha == 0 && cancelButton.interactable)
                {
                    cancelButton.interactable = false;
                }
                else if (toggle.GetComponent<CanvasGroup>().alpha == 1 && cancelButton.interactable == false)
                {
                    cancelButton.interactable = true;
                }
            }
        }

        public void LoadProjectGrid()
        {
            // A load still waiting for a thumbnail is stopped, so only one fills the grid.
            if (gridLoad != null)
                StopCoroutine(gridLoad);
            if (thumbnailLoad != null)
                StopCoroutine(thumbnailLoad);
            // The enumerator is kept in gridLoad so the next reload can stop it.
            StartCoroutine(gridLoad = LoadProjectGridCoroutine());
        }

        public void OnTogglePressed(Toggle _toggle, int _count)
        {
            selectedProjCount = _count;
            // The first toggle press only switches into multiple mode, and the toolbar is not
            // updated until the next toggle press.
            if (IsMultiple == false)
            {
                IsMultiple = true;
            }
            else
            {
                if (_toggle.isOn)
                {
                    OnProjectSelected();
                }
                else
                {
                    OnProjectDeselected();
                }
            }
        }

        public void OnButtonPressed(Button _button, int _count)
        {
            selectedProjCount = _count;
            // for toggle multiple selection
            if (IsMultiple)
            {
                // In multiple mode a button press flips its own toggle instead of selecting the
                // project.
                _button.GetComponentInChildren<Toggle>().isOn = !_button.GetComponentInChildren<Toggle>().isOn;
            }
            else
            {
                // Outside multiple mode, only a count of exactly 1 updates the toolbar.
                if (selectedProjCount == 1)
                    OnProjectSelected();
            }
        }

        public void ResetProjects()
        {
            IsMultiple = false;
            selectedProjCount = 0; // nothing selected
            ShowToolBarButtons();
        }

        public void ShowQRPanel()
        {
            mainPanel.SetActive(false);
            qrPanel.SetActive(true);
        }

        public void HideQRPanel()
        {
            mainPanel.SetActive(true);
            qrPanel.SetActive(false);
        }

        void EmptyGrid()
        {
            // Children at indices 0 to 2 are kept; with 10 children, indices 9 down to 3 are
            // destroyed, seven in all.
            for (int i = projectsSV.transform.childCount - 1; i > 2; --i)
                Destroy(projectsSV.transform.GetChild(i).gameObject);
        }

        void OnProjectSelected()
        {
            ShowToolBarButtons();
        }

        void OnProjectDeselected()
        {
            ShowToolBarButtons();
        }

        void ShowToolBarButtons()
        {
            // A negative count matches no branch, so the buttons keep their current state.
            if (selectedProjCount == 0) // nothing selected
            {
                editButton.interactable = false;
                printButton.interactable = false;
                deleteButton.interactable = false;
                sendButton.interactable = false;
                importButton.interactable = true;
            }
            else if (selectedProjCount == 1) // one project selected
            {
                editButton.interactable = true;
                printButton.interactable = true;
                deleteButton.interactable = true;
                sendButton.interactable = true;
                importButton.interactable = false;
            }
            else if (selectedProjCount > 1) // many project selected
            {
                editButton.interactable = false;
                printButton.interactable = false;
                deleteButton.interactable = true;
                sendButton.interactable = true;
                importButton.interactable = false;
            }
        }

        IEnumerator LoadProjectGridCoroutine()
        {
            // remove everything
            EmptyGrid();

            // If there is no project data or the list is empty, the grid is left empty after
            // clearing.
            if (Data.AllProjects == null || Data.AllProjects.projects == null || Data.AllProjects.projects.Length == 0)
                yield break;

            // from the newest to the elder    
            for (int i = Data.AllProjects.projects.Length - 1; i >= 0; i--)
            {
                // With 3 projects the loop visits indices 2, 1 and 0, so the last array entry is
                // shown first.
                Project currentProj = Data.AllProjects.projects[i];
                GameObject proj_button = Instantiate(projectButton);
                proj_button.SetActive(true);
                // Passing false keeps the clone's local layout values when it is placed under the
                // scroll view.
                proj_button.transform.SetParent(projectsSV.transform, false);
                proj_button.name = currentProj.id.ToString();
                // The image stays hidden until a texture is set, so no blank thumbnail frame shows
                // while it loads.
                proj_button.GetComponentInChildren<RawImage>().enabled = false;

                String projectName = currentProj.name;
                if (projectName == "")   // aavoid empty name on projects
                    projectName = LanguageHandler.Instance.GetString("new_project");
                proj_button.GetComponentInChildren<TextMeshProUGUI>().text = projectName;

                // set the thumbnail
                String url = FilesHelper.GetProjectURL(currentProj.thumbnail);
                if (url != "")
                {
                    // Each thumbnail is awaited before the next button is made, so buttons appear
                    // one at a time; the enumerator is kept so LoadProjectGrid can stop it.
                    yield return StartCoroutine(thumbnailLoad = Singleton<MultimediaHelper>.Instance.LoadImage(url, (texture) =>
                    {
                        // If loading returns no texture, the image stays hidden.
                        if (texture != null)
                        {
                            proj_button.GetComponentInChildren<RawImage>().texture = texture;

                            // Adjust the image to the scaling window
                            proj_button.GetComponentInChildren<RawImage>().GetComponent<RawImageFitter>().FitImage(true);

                            proj_button.GetComponentInChildren<RawImage>().enabled = true;
                        }
                    }));

                }
                else
                {
                    // With no thumbnail URL, the image is shown without setting a texture on it.
                    proj_button.GetComponentInChildren<RawImage>().enabled = true;
                }
            }
        }

        IEnumerator ResetButtons()
        {
            yield return new WaitForSeconds(0.2f);

            selectedProjCount = 0;
            ShowToolBarButtons();
        }
    }
}

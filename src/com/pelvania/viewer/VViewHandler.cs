/*
 * Drives the viewer screen's panels and its scroll list of project buttons. Start waits one frame
 * and builds the grid from Data.AllProjects, last array entry first. It then selects and clicks
 * the first built button; EnableLastProject does the same for the button named after
 * Data.CurrentProject's id. The AR and VR panel methods toggle overlay controls and, for projects
 * with several scenes, show a scene counter built from the localized markerless_scenes format,
 * which ShowNextScene and ShowPreviousScene advance by parsing the counter's own text. The main
 * action buttons start disabled and change only through SetMainButtons.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.pelvania.common.localization;
using com.pelvania.common.utils;

namespace com.pelvania.viewer
{
    public class VViewHandler : ViewHandler
    {
        public GameObject mainPanel, arPanel, screenshotPanel, videoPreviewPanel, qrPanel;
        public GameObject projectsSV, projectButton;
        public GameObject menuButton, vrButton, picButton, videoButton, stopButton, markerlessButtons;
        public GameObject logoPanel, cameraRotButton;
        public Button viewARButton, viewVRButton, importButton, printButton;

        // ---------------------------------------------------------------
        // Initialization
        // ---------------------------------------------------------------
        private IEnumerator Start()
        {
            //First wait for device size info and display it
            yield return null;
            //Then, Initialize stuff
            yield return Initialize();
            // With no projects only child 0 remains, so there is nothing to select.
            if (projectsSV.transform.childCount == 1)
                yield break;
            //Activates last created project
            EventSystem.current.SetSelectedGameObject(null);
            // Clearing the selection first makes the EventSystem treat the next call as a change
            // even if this button was already selected. Child 1 is the button for the last project
            // in the array.
            EventSystem.current.SetSelectedGameObject(projectsSV.transform.GetChild(1).gameObject);
            // Invoking onClick runs the button's own handler as if it had been pressed.
            projectsSV.transform.GetChild(1).GetComponent<ButtonLongPress>().onClick.Invoke();
        }

        // ---------------------------------------------------------------
        // Update is called once per frame
        // ---------------------------------------------------------------
        private void Update()
        {
            //if user clicks on an empty gameobject, focus visual effect is disabled
            if (Input.GetMouseButtonDown(0) && EventSystem.current.currentSelectedGameObject == null)
                SetMainButtons(false);
        }

        // ---------------------------------------------------------------
        // Enables or disables buttons from main panel
        // ---------------------------------------------------------------
        public void SetMainButtons(bool _isenabled)
        {
            // Only the AR, VR and print buttons change; importButton is left as it is.
            viewARButton.interactable = _isenabled;
            viewVRButton.interactable = _isenabled;
            printButton.interactable = _isenabled;
        }

        // ---------------------------------------------------------------
        // Main panel functions
        // ---------------------------------------------------------------
        public void HideMainPanel()
        {
            mainPanel.SetActive(false);
        }

        // ---------------------------------------------------------------
        // ARPanel functions
        // ---------------------------------------------------------------
        public void ShowARPanel(bool isAR)
        {
            menuButton.SetActive(true);
            vrButton.SetActive(false);
            picButton.SetActive(true);
            videoButton.SetActive(false);
            // The camera rotation button shows only for AR. The counter shows only for a
            // markerless (type 1) project with more than one scene, and it always starts at 1.
            cameraRotButton.SetActive(isAR);
            stopButton.SetActive(false);
            logoPanel.SetActive(true);

            if (Data.CurrentProject.type == 1 && Data.CurrentProject.scenes.Length > 1)
            {
                markerlessButtons.SetActive(true);
                markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text =
                    string.Format(LanguageHandler.Instance.GetString("markerless_scenes"), "1", Data.CurrentProject.scenes.Length.ToString());
            }
        }
        public void ShowVRPanel()
        {
            menuButton.SetActive(true);
            vrButton.SetActive(false);
            picButton.SetActive(false);
            videoButton.SetActive(false);
            stopButton.SetActive(false);

            // Unlike ShowARPanel, this shows the counter for any project type with more than one
            // scene and leaves the camera rotation button and logo panel as they were.
            if (Data.CurrentProject.scenes.Length > 1)
            {
                markerlessButtons.SetActive(true);
                markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text =
                    string.Format(LanguageHandler.Instance.GetString("markerless_scenes"), "1", Data.CurrentProject.scenes.Length.ToString());
            }
        }

        public void HideARPanel()
        {
            // Hides every overlay control that ShowARPanel or ShowVRPanel can turn on, then calls
            // ChangeAspectRatio with 0.
            menuButton.SetActive(false);
            vrButton.SetActive(false);
            picButton.SetActive(false);
            videoButton.SetActive(false);
            stopButton.SetActive(false);
            markerlessButtons.SetActive(false);
            cameraRotButton.SetActive(false);

            MultimediaHelper.Instance.ChangeAspectRatio(0);
        }

        public void ShowScreenshotPanel()
        {
            screenshotPanel.SetActive(true);
        }
        public void SetScreenshot(Texture2D _screenshot)
        {
            // Uses the first RawImage found under the screenshot panel.
            screenshotPanel.GetComponentInChildren<RawImage>().texture = _screenshot;
        }
        public void HideScreenshotPanel()
        {
            screenshotPanel.SetActive(false);
        }

        public void ShowVideoPreviewPanel()
        {
            videoPreviewPanel.SetActive(true);
        }
        public void HideVideoPreviewPanel()
        {
            videoPreviewPanel.SetActive(false);
        }

        public void ShowQRPanel()
        {
            // The QR panel replaces both the main and AR panels; HideQRPanel turns both back on.
            mainPanel.SetActive(false);
            arPanel.SetActive(false);
            qrPanel.SetActive(true);
        }

        public void HideQRPanel()
        {
            qrPanel.SetActive(false);
            arPanel.SetActive(true);
            mainPanel.SetActive(true);
        }

        public void EnableLastProject()
        {
            foreach (Transform transf in projectsSV.transform)
            {
                // Button names are project ids set in LoadProjectGrid; the first match is selected
                // and clicked the same way Start does it.
                if (transf.name == Data.CurrentProject.id.ToString())
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(transf.gameObject);
                    transf.GetComponent<ButtonLongPress>().onClick.Invoke();
                    break;
                }
            }
        }

        public void ShowNextScene()
        {
            // The current index is read back from the leading digits of the counter text, so this
            // assumes the localized format begins with the index. With 12 scenes, "10/12" reads as
            // 10. If parsing fails, index is 0 and moves to 1.
            int.TryParse(string.Concat(markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text.TakeWhile(char.IsDigit)), out int index);
            index++;
            // Wraps past the last scene back to 1: with 3 scenes, 3 becomes 4 and then 1.
            if (index == Data.CurrentProject.scenes.Length + 1)
                index = 1;
            markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text =
                string.Format(LanguageHandler.Instance.GetString("markerless_scenes"), index.ToString(), Data.CurrentProject.scenes.Length.ToString());
        }
        public void ShowPreviousScene()
        {
            int.TryParse(string.Concat(markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text.TakeWhile(char.IsDigit)), out int index);
            index--;
            // Wraps below 1 to the last scene: with 3 scenes, 1 becomes 0 and then 3.
            if (index == 0)
                index = Data.CurrentProject.scenes.Length;
            markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text =
                string.Format(LanguageHandler.Instance.GetString("markerless_scenes"), index.ToString(), Data.CurrentProject.scenes.Length.ToString());
        }

        public IEnumerator LoadProjectGrid()
        {
            // Old buttons are removed first, so calling this again rebuilds the list instead of
            // appending to it.
            EmptyGrid();
            // Walking the array backwards puts the last project at child 1, right after the kept
            // child 0.
            for (int i = Data.AllProjects.projects.Length - 1; i >= 0; i--)
            {
                var proj_button = Instantiate(projectButton);
                proj_button.SetActive(true);
                proj_button.transform.SetParent(projectsSV.transform, false);
                proj_button.name = Data.AllProjects.projects[i].id.ToString();
                // The image stays hidden until its thumbnail loads, and a null texture leaves it
                // hidden.
                proj_button.GetComponentInChildren<RawImage>().enabled = false;
                //Name
                string name = Data.AllProjects.projects[i].name;
                if (name == "")
                    name = LanguageHandler.Instance.GetString("new_project");
                proj_button.GetComponentInChildren<TextMeshProUGUI>().text = name;

                //Image
                var image_url = FilesHelper.GetProjectURL(Data.AllProjects.projects[i].thumbnail);
                // Each load is awaited before the next button is made, so buttons appear one at a
                // time. With no thumbnail URL the image is shown without a loaded texture.
                if(image_url != "")
                {
                    yield return StartCoroutine(MultimediaHelper.Instance.LoadImage(image_url, (texture) => { 
                        if(texture != null)
                        {
                            proj_button.GetComponentInChildren<RawImage>().texture = texture;
                            proj_button.GetComponentInChildren<RawImage>().GetComponent<RawImageFitter>().FitImage(true);
                            proj_button.GetComponentInChildren<RawImage>().enabled = true;
                        }
                    }));
                } else
                    proj_button.GetComponentInChildren<RawImage>().enabled = true;
            }
        }

        private IEnumerator Initialize()
        {
            // The main buttons start disabled until Start clicks a project button.
            SetMainButtons(false);
            yield return StartCoroutine(LoadProjectGrid());
        }
        private void EmptyGrid()
        {
            // Child 0 is kept. DestroyImmediate removes the rest at once, so childCount and
            // GetChild indices already reflect only the new buttons when Start reads GetChild(1).
            for (int i = projectsSV.transform.childCount - 1; i > 0; i--)
                DestroyImmediate(projectsSV.transform.GetChild(i).gameObject);
        }
    }
}

/*
 * Drives the project editing view: it sets up markers and the main camera for the current scene
 * type, switches between UI panels, and gates project saving. Awake fills the camera preset lists
 * before Start calls Initialize, which activates one to four marker backgrounds, places the pivot
 * and moves the main camera to the matching preset and orbit target. Start then records each child
 * CanvasGroup's interactable and ignoreParentGroups flags, so EnableUIElements can restore what
 * DisableUIElements overwrote. SwitchFarClose either changes the orbit distance or moves the
 * markers to preset x positions. ChangeProjectName and ChangeProjectTags share ProjName and Tags
 * to decide whether the save button is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using com.pelvania.common.utils;
using TMPro;

using com.pelvania.common.localization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace com.pelvania.blackboard
{
    public class BBViewHandler : ViewHandler
    {
        public GameObject mainPanel, cameraPanel, screenshotPanel, videoPreviewPanel, audioPanel, arvrPanel, gizmoPanel,
                          farClosePanel, selectMarkerPanel, projNamePanel;
        public Button projNameSaveB;
        public GameObject codePanel, cameraButton, videoButton, stopButton, cameraRotButton, aspectRatioPanel;

        public GameObject scene3D, pivotPoint;
        public List<GameObject> markerBgs;
        public TextMeshProUGUI markerArea;

        /// <summary>
        /// Anchored x positions for markers when spread ("far") and together ("close"), indexed by
        /// position in markerBgs; far spacing is 640 and close spacing 576. SwitchFarClose reads
        /// markersFar[x] for every marker, so markerBgs needs at most four entries.
        /// </summary>
        readonly List<float> markersFar = new List<float>() { 512, 1152, 1792, 2432 };
        readonly List<float> markersClose = new List<float>() { 512, 1088, 1664, 2240 };

        /// <summary>
        /// Camera presets chosen by marker count: index 0 for single-marker types, 1 to 3 for
        /// Interaction2 to Interaction4. cameraRot holds matching Euler angles at the same index.
        /// </summary>
        List<Vector3> cameraPos;
        List<Vector3> cameraRot;

        /// <summary>
        /// Records the preset that Initialize applied to the main camera.
        /// </summary>
        private Vector3 cameraDefaultPos;
        private Quaternion cameraDefaultRot;

        /// <summary>
        /// Keyed by CanvasGroup so EnableUIElements can put each group's original flags back after
        /// DisableUIElements has changed them.
        /// </summary>
        private Dictionary<CanvasGroup, bool> canvasInteractable;
        private Dictionary<CanvasGroup, bool> canvasIgnoreParent;
        private CameraPanZoomOrbit cameraZPO;

        public string ProjName { get; set; }
        public List<string> Tags { get; set; }
        
        /// <summary>
        /// Runs in Awake so the preset lists exist before Initialize reads them from Start.
        /// </summary>
        void Awake()
        {
            SetCameraVals();
        }

        void Start()
        {
            Initialize();
            ShowFarClose();

            // The snapshot is taken after Initialize and ShowFarClose have run; passing true
            // includes inactive children, so hidden groups are recorded too.
            canvasInteractable = new Dictionary<CanvasGroup, bool>();
            canvasIgnoreParent = new Dictionary<CanvasGroup, bool>();
            foreach (CanvasGroup c in GetComponentsInChildren<CanvasGroup>(true))
            {
                canvasInteractable.Add(c, c.interactable);
                canvasIgnoreParent.Add(c, c.ignoreParentGroups);
            }

            Singleton<MultimediaHelper>.Instance.ChangeSkybox();
        }

        private void SetCameraVals()
        {
            cameraPos = new List<Vector3> {
                new Vector3(-700f, 0.1f, -800f),
                new Vector3(-808, 0.898f, -1522),
                new Vector3(-69, 1.2676f, -2205),
                new Vector3(-555.3f, 1.7536f, -2590)
            };

            cameraRot = new List<Vector3>
            {
                new Vector3(20.6f, 341.3f, 0.0f),
                new Vector3(29.4f, 342.8f, 0.0f),
                new Vector3(29.1f, 345.5f, 0.0f),
                new Vector3(33.5f, 347.9f, 0.0f)
            };
        }

        /// <summary>
        /// Initializes desired scene type.
        /// </summary>
        private void Initialize()
        {
            ProjName = "";
            Tags = new List<string>();

            foreach (GameObject go in markerBgs)
            {
                go.SetActive(false);
            }

            // The first marker is the default pivot and index 0 the default preset; the
            // multi-marker cases below override both.
            pivotPoint.transform.position = markerBgs[0].transform.position;
            int index = 0;

            // The stored scene type is an int. Any value not listed keeps every marker hidden and
            // uses preset 0.
            switch ((Data.SceneType)Data.CurrentScene.type)
            {
                case Data.SceneType.Simple:
                    markerBgs[0].SetActive(true);
                    break;
                case Data.SceneType.Camera:
                    markerBgs[0].SetActive(true);
                    break;
                case Data.SceneType.Interaction2:
                    markerBgs[0].SetActive(true);
                    markerBgs[1].SetActive(true);
                    // The pivot is the midpoint of the two markers, e.g. x 0 and 640 give x 320.
                    pivotPoint.transform.position = (markerBgs[0].transform.position + markerBgs[1].transform.position) / 2;
                    index = 1;
                    break;
                case Data.SceneType.Interaction3:
                    markerBgs[0].SetActive(true);
                    markerBgs[1].SetActive(true);
                    markerBgs[2].SetActive(true);
                    // Three markers use the middle marker's position instead of an average.
                    pivotPoint.transform.position = markerBgs[1].transform.position;
                    index = 2;
                    break;
                case Data.SceneType.Interaction4:
                    markerBgs[0].SetActive(true);
                    markerBgs[1].SetActive(true);
                    markerBgs[2].SetActive(true);
                    markerBgs[3].SetActive(true);
                    // Four markers use the centroid; with x values 512, 1152, 1792 and 2432 the
                    // pivot lands at x 1472.
                    pivotPoint.transform.position = (markerBgs[0].transform.position + markerBgs[1].transform.position
                        + markerBgs[2].transform.position + markerBgs[3].transform.position) / 4;
                    index = 3;
                    break;
                case Data.SceneType.Surface:
                    markerBgs[0].SetActive(true);
                    markerArea.text = LanguageHandler.Instance.GetString("markerless_area");
                    break;
            }

            // The chained assignment applies the preset and records it as the default in one step.
            Camera.main.transform.position = cameraDefaultPos = cameraPos[index];
            Camera.main.transform.rotation = cameraDefaultRot = Quaternion.Euler(cameraRot[index]);
            cameraZPO = Camera.main.GetComponent<CameraPanZoomOrbit>();
            cameraZPO.target = pivotPoint.transform;
            cameraZPO.enabled = true;
            // Moves the pivot object 200 units along this handler's up axis in world space after
            // it became the orbit target, so the camera orbits a point above the markers.
            cameraZPO.target.Translate(transform.up * 200f, Space.World);

            Camera.main.GetComponent<cakeslice.OutlineEffect>().enabled = true;
            Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>().enabled = true;
        }

        /*** COMMON METHODS ***/
        public void LoadProjectsScene()
        {
            // Turns off the three camera components that Initialize enabled, before the projects
            // scene is loaded.
            Camera.main.gameObject.GetComponent<CameraPanZoomOrbit>().enabled = false;
            Camera.main.gameObject.GetComponent<cakeslice.OutlineEffect>().enabled = false;
            Camera.main.gameObject.GetComponent<RuntimeGizmos.TransformGizmo>().enabled = false;
            LoadScene(SCENES.Projects);
        }

        public void ShowPicturePanel()
        {
            mainPanel.SetActive(false);
            gizmoPanel.SetActive(false);
            cameraPanel.SetActive(true);
            screenshotPanel.SetActive(false);
            cameraButton.SetActive(true);
            videoButton.SetActive(false);
            stopButton.SetActive(false);
            aspectRatioPanel.SetActive(true);
        }

        public void SetScreenshot(Texture2D _screenshot)
        {
            screenshotPanel.GetComponentInChildren<RawImage>().texture = _screenshot;
            // Fits the preview between the black bars by subtracting them from both sides. For
            // example, on a 1920×1080 screen with bar width 0 and bar height 60, the image is
            // 1920×960.
            screenshotPanel.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().sizeDelta =
                new Vector2(Screen.width - Singleton<MultimediaHelper>.Instance.BlackPanelsWidth * 2,
                            Screen.height - Singleton<MultimediaHelper>.Instance.BlackPanelsHeight * 2);
        }

        public void ChangeAspectRatio()
        {
            // Each bar keeps its length and takes its thickness from MultimediaHelper: height for
            // top and bottom, width for left and right. Find looks the bars up by child name.
            cameraPanel.transform.Find("BlackTop").GetComponent<RectTransform>().sizeDelta = new Vector2(
                cameraPanel.transform.Find("BlackTop").GetComponent<RectTransform>().sizeDelta.x,
                Singleton<MultimediaHelper>.Instance.BlackPanelsHeight);
            cameraPanel.transform.Find("BlackBottom").GetComponent<RectTransform>().sizeDelta = new Vector2(
                cameraPanel.transform.Find("BlackBottom").GetComponent<RectTransform>().sizeDelta.x,
                Singleton<MultimediaHelper>.Instance.BlackPanelsHeight);
            cameraPanel.transform.Find("BlackRight").GetComponent<RectTransform>().sizeDelta = new Vector2(
                Singleton<MultimediaHelper>.Instance.BlackPanelsWidth,
                cameraPanel.transform.Find("BlackRight").GetComponent<RectTransform>().sizeDelta.y);
            cameraPanel.transform.Find("BlackLeft").GetComponent<RectTransform>().sizeDelta = new Vector2(
                Singleton<MultimediaHelper>.Instance.BlackPanelsWidth,
                cameraPanel.transform.Find("BlackLeft").GetComponent<RectTransform>().sizeDelta.y);
        }

        public void ShowVideoPanel()
        {
            mainPanel.SetActive(false);
            gizmoPanel.SetActive(false);
            cameraPanel.SetActive(true);
            cameraButton.SetActive(false);
            videoButton.SetActive(true);
            stopButton.SetActive(false);
            // Video forces aspect ratio option 0, draws its bars, then hides the aspect picker so
            // the ratio cannot be changed.
            Singleton<MultimediaHelper>.Instance.ChangeAspectRatio(0);
            ChangeAspectRatio();
            aspectRatioPanel.SetActive(false);
        }

        public void ShowMainPanel()
        {
            mainPanel.SetActive(true);
            gizmoPanel.SetActive(true);
            cameraPanel.SetActive(false);
            screenshotPanel.SetActive(false);
            arvrPanel.SetActive(false);
        }


        public void ShowARVRPanel(bool isAR)
        {
            mainPanel.SetActive(false);
            gizmoPanel.SetActive(false);
            arvrPanel.SetActive(true);
            // The camera rotation button appears only in AR mode.
            cameraRotButton.SetActive(isAR);
        }

        /// <summary>
        /// Shows far close buttons 
        /// </summary>
        public void ShowFarClose()
        {
            // The Camera type moves the camera nearer or farther; the Interaction types spread or
            // close the markers; any other type hides the panel.
            if (Data.CurrentScene.type == (int)Data.SceneType.Camera)
            {
                farClosePanel.SetActive(true);
                farClosePanel.GetComponentsInChildren<TextMeshProUGUI>()[0].text = LanguageHandler.Instance.GetString("far");
                farClosePanel.GetComponentsInChildren<TextMeshProUGUI>()[1].text = LanguageHandler.Instance.GetString("close");
            }
            else if (Data.CurrentScene.type == (int)Data.SceneType.Interaction2 || Data.CurrentScene.type == (int)Data.SceneType.Interaction3 || Data.CurrentScene.type == (int)Data.SceneType.Interaction4)
            {
                farClosePanel.SetActive(true);
                farClosePanel.GetComponentsInChildren<TextMeshProUGUI>()[0].text = LanguageHandler.Instance.GetString("separated");
                farClosePanel.GetComponentsInChildren<TextMeshProUGUI>()[1].text = LanguageHandler.Instance.GetString("together");
            }
            else
            {
                farClosePanel.SetActive(false);
            }
        }

        /// <summary>
        /// Sets the actives position of the 3D
        /// </summary>
        /// <param name="_isFar"> if the 3D object should be far or close </param>
        public void SwitchFarClose(bool _isFar)
        {
            // In Camera scenes each press changes the orbit distance by 500; this method applies
            // no limit.
            if (Data.CurrentScene.type == (int)Data.SceneType.Camera)
            {
                if (_isFar)
                {
                    cameraZPO.desiredDistance += 500;
                }
                else
                {
                    cameraZPO.desiredDistance -= 500;
                }
            }
            else
            {
                if (_isFar)
                {
                    // Every marker is moved, hidden ones included, and each keeps its current y.
                    for (int x = 0; x < markerBgs.Count; x++)
                    {
                        markerBgs[x].GetComponent<RectTransform>().anchoredPosition = new Vector2(
                            markersFar[x], markerBgs[x].GetComponent<RectTransform>().anchoredPosition.y);
                    }
                }
                else
                {
                    for (int x = 0; x < markerBgs.Count; x++)
                    {
                        markerBgs[x].GetComponent<RectTransform>().anchoredPosition = new Vector2(
                            markersClose[x], markerBgs[x].GetComponent<RectTransform>().anchoredPosition.y);
                    }
                }
            }
        }

        public void DisableUIElements()
        {
            // Only the subtree of the second child is locked. Setting ignoreParentGroups stops
            // parent groups from overriding the flag, and the marker selection panel's group is
            // then made interactable again.
            foreach (CanvasGroup cg in transform.GetChild(1).GetComponentsInChildren<CanvasGroup>(true))
            {
                cg.interactable = false;
                cg.ignoreParentGroups = true;
            }

            selectMarkerPanel.SetActive(true);
            selectMarkerPanel.GetComponentInChildren<CanvasGroup>().interactable = true;
        }

        public void EnableUIElements()
        {
            // Restores from the Start snapshot; CanvasGroups created after Start are not in it and
            // are left unchanged.
            foreach (KeyValuePair<CanvasGroup, bool> kvp in canvasInteractable)
            {
                kvp.Key.interactable = kvp.Value;
                kvp.Key.ignoreParentGroups = canvasIgnoreParent[kvp.Key];
            }

            selectMarkerPanel.SetActive(false);
        }

        public void ResetCameraView()
        {
            // After the orbit component's Reset, the target is shifted 50 units up and 50 units
            // back along this handler's axes.
            cameraZPO.Reset();
            cameraZPO.target.Translate(transform.up * 50f, Space.World);
            cameraZPO.target.Translate(-transform.forward * 50f, Space.World);
        }

        public void ChangeProjectName(TMP_InputField _if)
        {
            // ProjName is always updated; saving needs both a non-empty name and at least one tag.
            ProjName = _if.text;

            if (_if.text == "" || Tags.Count == 0)
            {
                projNameSaveB.interactable = false;
            }
            else
            {
                projNameSaveB.interactable = true;
            }
        }

        public void ChangeProjectTags(Toggle _tag)
        {
            if (_tag.isOn)
            {
                // The tag is the toggle's name without its first four characters. Turning a toggle
                // on adds the tag again even if it is already present, and Remove drops only one
                // copy.
                Tags.Add(_tag.name.Remove(0, 4));
            }
            else
            {
                Tags.Remove(_tag.name.Remove(0, 4));
            }

            // Uses the same save rule as ChangeProjectName, with the stored ProjName instead of
            // the input field.
            if (ProjName == "" || Tags.Count == 0)
            {
                projNameSaveB.interactable = false;
            }
            else
            {
                projNameSaveB.interactable = true;
            }
        }
    }
}

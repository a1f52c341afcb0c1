/*
 * Fills the project editing screen from Data.CurrentProject: title, thumbnail, a grid of scene
 * thumbnails and the tag toggles. It also hides the add-scene buttons of the other project type
 * once scenes exist. Initialize sets Initialized to false and InitializeTagsPanel sets it back to
 * true when done, so callers can wait on that flag. If the project has no thumbnail but does have
 * scenes, onSetProjImage is raised so listeners can provide an image.
 */
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using System;
using System.IO;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace com.pelvania.projects
{
    public class PViewHandler : ViewHandler
    {
        public bool Initialized { get; set; }

        public void Initialize(bool _editing)
        {
            Initialized = false;

            // Buttons are restricted only for a saved project with at least one scene. Type 1
            // hides the marker buttons; any other type hides the markerless ones. ShowAllButtons
            // undoes this.
            if (Data.CurrentProject.id != -1 && Data.CurrentProject.scenes != null && Data.CurrentProject.scenes.Length > 0)
            {
                if (Data.CurrentProject.type == 1)
                    foreach (var lButton in markerButtons)
                        lButton.gameObject.SetActive(false);
                else
                    foreach (var lButton in markerlessButtons)
                        lButton.gameObject.SetActive(false);
            }

            // When not editing, the no-scenes message is shown and neither project info nor the
            // grid is loaded.
            if (!_editing)
            {
                noScenesMessage.SetActive(true);
            }
            else
            {
                LoadProjectInfo();
                // This check guards LoadScenesGrid, which iterates scenes without a null test.
                if (Data.CurrentProject.scenes == null || Data.CurrentProject.scenes.Length == 0)
                {
                    noScenesMessage.SetActive(true);
                }
                else
                {
                    LoadScenesGrid();
                }
            }

            string lName = Data.CurrentProject.name;
            // A project with an empty name is shown under the localized "new_project" title.
            if (lName == "")
                projTitle.text = LanguageHandler.Instance.GetString("new_project");
            else
                projTitle.text = lName;

            InitializeTagsPanel();
        }

        public void ShowAllButtons()
        {
            foreach (var lButton in markerButtons)
                lButton.gameObject.SetActive(true);
            foreach (var lButton in markerlessButtons)
                lButton.gameObject.SetActive(true);
        }

        public void ShowHideTags()
        {
            // blocksRaycasts serves as the visibility state. Alpha, raycast blocking and
            // interactivity always change together.
            if (!tagsPanel.GetComponent<CanvasGroup>().blocksRaycasts)
            {
                tagsPanel.GetComponent<CanvasGroup>().alpha = 1;
                tagsPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
                tagsPanel.GetComponent<CanvasGroup>().interactable = true;
            }
            else
            {
                tagsPanel.GetComponent<CanvasGroup>().alpha = 0;
                tagsPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
                tagsPanel.GetComponent<CanvasGroup>().interactable = false;
            }
        }

        public void InitializeTagsPanel()
        {
            // Starts from a clear panel, so labels and toggles of an earlier call don't stay.
            tagsText.text = "";
            foreach (var lToggle in tagsPanel.GetComponentsInChildren<Toggle>())
                lToggle.isOn = false;

            // A project with no tags switches no toggle on, so it is ready at once.
            if (Data.CurrentProject.tags == null || Data.CurrentProject.tags.Length == 0)
            {
                Initialized = true;
                return;
            }

            List<string> lTags = new List<string>(Data.CurrentProject.tags);

            List<Toggle> lToggles = new List<Toggle>(tagsPanel.GetComponentsInChildren<Toggle>());
            foreach (var lToggle in lToggles)
            {
                // A tag matches when it equals the toggle's name without its first four
                // characters; for example, a toggle named "Tog_art" matches "art". A name shorter
                // than four characters throws.
                if (lTags.Contains(lToggle.name.Remove(0, 4)))
                {
                    lToggle.isOn = true;
                    // Labels of matched toggles are appended to the summary, each followed by a
                    // space.
                    tagsText.text += lToggle.GetComponentInChildren<TextMeshProUGUI>().text + " ";
                }
            }

            // The summary's button is enabled only when at least one toggle matched.
            if (tagsText.text != "")
                tagsText.GetComponentInParent<Button>().interactable = true;

            Initialized = true;
        }

        private void LoadProjectInfo()
        {
            string lFilePath = FilesHelper.GetProjectURL(Data.CurrentProject.thumbnail);

            if (lFilePath != "")
            {
                // The image loads asynchronously; a null texture leaves the current image
                // unchanged.
                StartCoroutine(MultimediaHelper.Instance.LoadImage(lFilePath, (texture) => {
                    if (texture != null)
                    {
                        projImage.texture = texture;
                        projImage.GetComponent<RawImageFitter> ().FitImage(true);
                    }
                }));
            }
            else
                if (Data.CurrentProject.scenes != null && Data.CurrentProject.scenes.Length > 0)
                    onSetProjImage.Invoke();
        }

        public void LoadScenesGrid()
        {
            // The grid is emptied first, so repeated calls don't duplicate items or keep old
            // textures.
            EmptyGrid();
            foreach (Scene lScene in Data.CurrentProject.scenes)
            {
                string lURL = FilesHelper.GetSceneURL(lScene);

                // A scene without an image path shows an error dialog and is skipped, while the
                // other scenes still load.
                if (lURL == "")
                {
                    Debug.LogError("no image url");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_scene_corrupted"),
                delegate () {
                });
                    continue;
                }

                byte[] lBytes = File.ReadAllBytes(lURL);
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the file's
                // image.
                Texture2D lTexture = new Texture2D(2, 2);
                lTexture.LoadImage(lBytes);

                GameObject lItem = Instantiate(sceneButton);
                // Naming items by scene id lets handlers tell which scene a button belongs to.
                lItem.name = lScene.id.ToString();
                lItem.transform.SetParent(scenesSV.transform, false);
                // Each item is inserted at index 1, right after the kept first child. As a result,
                // the last scene in the array ends up first.
                lItem.transform.SetSiblingIndex(1);
                lItem.GetComponentInChildren<RawImage>().texture = lTexture;
                lItem.SetActive(true);
            }
        }

        public UnityEvent onSetProjImage = new UnityEvent();

        public TMP_InputField projTitle;
        public RawImage projImage;
        public GameObject noScenesMessage;
        public GameObject scenesSV;
        public GameObject sceneButton;
        public GameObject tagsPanel;
        public TextMeshProUGUI tagsText;
        public List<Button> markerButtons;
        public List<Button> markerlessButtons;

        private void EmptyGrid()
        {
            // Stops at index 1 so child 0 is kept; only scene buttons are destroyed, with the
            // textures made for them.
            for (int i = scenesSV.transform.childCount - 1; i > 0; i--)
            {
                Destroy(scenesSV.transform.GetChild(i).GetComponentInChildren<RawImage>().texture);
                Destroy(scenesSV.transform.GetChild(i).gameObject);
            }
        }

        private void OnDestroy()
        {
            // Listeners are removed so none are left attached after this object is destroyed.
            onSetProjImage.RemoveAllListeners();
        }
    }
}

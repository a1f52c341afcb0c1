/*
 * Drives a content browser with one row of type buttons and one grid. Picking a type recolours the
 * type buttons and resets the grid. The grid's first defaultButtons children are fixed buttons:
 * they are hidden and all later children destroyed. The grid is then refilled from the matching
 * archive list, and thumbnails load asynchronously. SelectedItems and isMultiple hold the
 * selection. They are updated by element clicks and checkboxes, cleared by cancel, a type change
 * or a click on nothing, and buttonsP is visible only while the list is non-empty. Elements can
 * also be renamed on disk, and demo model buttons are shown or hidden through a PlayerPrefs flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace com.pelvania.multimedia
{
    public class SelectionHandler : MonoBehaviour 
    {
        /// <summary>
        /// Count of fixed children at the start of selectionSV; generated elements are always
        /// placed at or after this sibling index.
        /// </summary>
        private readonly int defaultButtons = 11;

        public MViewHandler viewHandler;
        public MultipleSelection multipleSel;
        public List<GameObject> selectionButtons;
        public GameObject previousButton, nextButton;
        public Transform selectionSV;
        public ScrollRect selectionSVRect;
        public GameObject elementGO;
        public GameObject buttonsP, deleteButton, cancelButton;
        public Button starterKitButton;
        public GameObject modelDemoElementGO;
        public Sprite showDemos, hideDemos;

        /// <summary>
        /// Grid elements currently selected; in single mode it holds at most one entry, replaced
        /// rather than appended.
        /// </summary>
        public List<GameObject> SelectedItems { get; set; }

        /// <summary>
        /// Type button whose category fills the grid; null until the first OnSelection.
        /// </summary>
        private GameObject currentType;

        /// <summary>
        /// Number of demo model buttons sitting right after the fixed children, used to compute
        /// where new children go.
        /// </summary>
        private int demoModelButtons;
        private bool isMultiple;
        public bool IsModalWindow { get; set; }

        private IEnumerator Start()
        {
            // Initialisation runs one frame late; invoking the first type button then fills the
            // grid with the first category.
            yield return null;
            SelectedItems = new List<GameObject>();
            IsModalWindow = false;
            isMultiple = false;
            selectionButtons[0].GetComponent<Button>().onClick.Invoke();
        }

        void Update()
        {
            // touchCount == 1 holds on every frame a single finger stays down, not only on the
            // first touch.
            if (Input.touchCount == 1 || Input.GetMouseButtonDown(0))
            {
                // A press while no UI object is selected clears a single selection and hides the
                // action panel; multiple mode and modal windows keep it.
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null
                     && !isMultiple && !IsModalWindow)
                {
                    SelectedItems = new List<GameObject>();
                    ShowHideButtons();
                }
            }
        }

        #region Public Methods
        public void OnSelection(GameObject _selection)
        {
            // Any pending selection is cleared first, even when the same type is pressed again and
            // the method returns early without refilling.
            OnCancelPressed();
            if(currentType != null)
            {
                if(_selection == currentType)
                {
                    return;
                }
                else
                {
                    // Traced on an untouched button with normal N, highlighted H and pressed P:
                    // selecting sets normal and selected to P and pressed to H. Leaving it then
                    // sets pressed back to P and normal and selected to H.
                    ColorBlock btnColor = currentType.GetComponent<Button>().colors;
                    btnColor.pressedColor = btnColor.normalColor;
                    btnColor.normalColor = btnColor.selectedColor = btnColor.highlightedColor;
                    currentType.GetComponent<Button>().colors = btnColor;
                }
            }
            ColorBlock color = _selection.GetComponent<Button>().colors;
            color.normalColor = color.selectedColor = color.pressedColor;
            color.pressedColor = color.highlightedColor;
            _selection.GetComponent<Button>().colors = color;
            currentType = _selection;
            starterKitButton.gameObject.SetActive(false);
            FillThumbnailGrid();
        }

        public void FillThumbnailGrid()
        {
            ResetGrid();

            List<common.server.ArchiveContent> archive = new List<common.server.ArchiveContent>();

            // Includes inactive buttons, in hierarchy order, so indices 0 to 8 address buttons
            // inside the fixed children; each case activates only those that suit its type.
            Button[] buttonList = selectionSV.GetComponentsInChildren<Button>(true);
            int selectedIndex = selectionButtons.IndexOf(currentType);
            switch(selectedIndex)
            {
                case 0:
                    // CurrentContentType is shared state set here. An index outside 0 to 4 leaves
                    // the archive empty, so the grid only gets reset.
                    common.utils.Data.CurrentContentType = common.utils.Data.ContentType.concept;
                    buttonList[0].gameObject.SetActive(true);
                    buttonList[1].gameObject.SetActive(true);
                    archive = common.utils.Data.ArchiveConcepts;
                    break;
                case 1:
                    common.utils.Data.CurrentContentType = common.utils.Data.ContentType.image;
                    buttonList[2].gameObject.SetActive(true);
                    buttonList[3].gameObject.SetActive(true);
                    archive = common.utils.Data.ArchiveImages;
                    break;
                case 2:
                    common.utils.Data.CurrentContentType = common.utils.Data.ContentType.audio;
                    buttonList[4].gameObject.SetActive(true);
                    buttonList[5].gameObject.SetActive(true);
                    archive = common.utils.Data.ArchiveAudios;
                    break;
                case 3:
                    common.utils.Data.CurrentContentType = common.utils.Data.ContentType.video;
                    buttonList[7].gameObject.SetActive(true);
                    archive = common.utils.Data.ArchiveVideos;
                    break;
                case 4:
                    common.utils.Data.CurrentContentType = common.utils.Data.ContentType.model;
                    buttonList[8].gameObject.SetActive(true);
                    archive = common.utils.Data.ArchiveModels;
                    break;
                default:
                    break;
            }
            
            foreach(common.server.ArchiveContent content in archive)
            {       
                GameObject elementButton = Instantiate(elementGO);
                elementButton.SetActive(true);
                elementButton.transform.SetParent(selectionSV, false);
                // Every element is inserted at the same index, pushing earlier ones down. With no
                // demo buttons, archive items A, B, C end up in the order C, B, A.
                elementButton.transform.SetSiblingIndex(defaultButtons + demoModelButtons);
                elementButton.name = content.id.ToString();
                // The element takes the background colour of the active type button's "bg" child.
                elementButton.GetComponent<Image>().color = currentType.transform.Find("bg").GetComponent<Image>().color;
                // Image and label stay blank until the thumbnail arrives.
                elementButton.transform.Find("image").GetComponent<RawImage>().enabled = false;
                elementButton.GetComponentInChildren<TMP_InputField>().text = "";
                StartCoroutine(common.utils.Singleton<common.utils.MultimediaHelper>.Instance.LoadImage(common.utils.FilesHelper.GetThumbnailURL(content),
                (texture) => 
                {
                    // If the grid was refilled and this element destroyed before the load
                    // finished, accessing it throws; the error is only logged.
                    try
                    {
                        Transform image = elementButton.transform.Find("image");
                        image.GetComponent<RawImage>().texture = texture;
                        image.GetComponent<RawImageFitter>().FitImage(true);
                        image.GetComponent<RawImage>().enabled = true;
                        elementButton.GetComponentInChildren<TMP_InputField>().text = content.name;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                }));
            }
            // 1 scrolls the grid back to its top.
            selectionSVRect.verticalNormalizedPosition = 1;
        }

        public void ChangeElementName(TMP_InputField _input)
        {
            // Elements are named after their content id, and the input sits directly under its
            // element, so the parent's name finds the archive entry. An empty entry restores the
            // stored name; if no id matches, the field stays empty.
            if(_input.text == "")
            {
                foreach(var element in common.utils.Data.Archive.items)
                {
                    if(element.id.ToString() == _input.transform.parent.name)
                    {
                        _input.text = element.name;
                        return;
                    }
                }
            }
            else
            {
                common.server.ArchiveContent item = null;

                // i counts to the matching entry's position so the new name can be written back at
                // that index.
                int i = 0;
                foreach(var element in common.utils.Data.Archive.items)
                {
                    if(element.id.ToString() == _input.transform.parent.name)
                    {
                        item = element;
                        break;
                    }
                    i++;
                }
                if(item != null)
                {
                    // An unchanged name touches neither disk nor archive.
                    if(item.name == _input.text)
                    {
                        return;
                    }

                    string itemURL = common.utils.FilesHelper.GetContentURL(item);
                    string itemName = System.IO.Path.GetFileName(itemURL);
                    string extension = System.IO.Path.GetExtension(itemName);
                    // Cuts the file name off the end, leaving the folder path with its trailing
                    // separator.
                    string itemPath = itemURL.Remove(itemURL.LastIndexOf(itemName));   
                    
                    // On a clash the smallest free number is appended. For example, if "cat.png"
                    // and "cat1.png" exist, the file becomes "cat2.png" and the field shows
                    // "cat2".
                    if(System.IO.File.Exists(itemPath + _input.text + extension))
                    {
                        int j = 1;
                        while(System.IO.File.Exists(itemPath + _input.text + j.ToString() + extension))
                        {
                            j++;
                        }
                        _input.text += j.ToString();
                    }
                    // Throws if the move fails, and the archive name is then left unchanged.
                    System.IO.File.Move(itemURL,  itemPath + _input.text + extension);
                
                    // The new name is saved only after the file was moved.
                    common.utils.Data.Archive.items[i].name = _input.text;
                    common.utils.Data.SaveArchive();
                }
            }            
        }

        public void OnTogglePressed(Toggle _toggle)
        {
            // The toggle's parent is the grid element it belongs to.
            var go = _toggle.transform.parent.gameObject;
            if(go != null)
            {
                if(_toggle.isOn && !SelectedItems.Contains(go))
                {
                    // Before multiple mode is on, a checked element replaces the single selected
                    // item instead of adding a second one.
                    if(!isMultiple && SelectedItems.Count == 1)
                    {
                        SelectedItems[0] = go;
                    }
                    else
                    {
                        SelectedItems.Add(go);
                    }
                }
                else if(!_toggle.isOn && SelectedItems.Contains(go))
                {
                    SelectedItems.Remove(go);
                }
            }
            // The first toggle event only switches on multiple mode without refreshing the panel;
            // later ones refresh it.
            if(!isMultiple)
            {
                isMultiple = true;
            }
            else
            {
                ShowHideButtons();
            }
        }

        public void OnButtonPressed(Button _button)
        {
            var go = _button.gameObject;
            if(go != null && !SelectedItems.Contains(go))
            {
                // The pressed element is appended in multiple mode or when nothing is selected;
                // otherwise it replaces the single item.
                if(SelectedItems.Count == 0 || isMultiple)
                {
                    SelectedItems.Add(go);
                }
                else
                {
                    SelectedItems[0] = go;
                }
            }
            if(isMultiple)
            {
                // In multiple mode a click flips the element's checkbox instead of opening the
                // panel.
                _button.GetComponentInChildren<Toggle>().isOn = !_button.GetComponentInChildren<Toggle>().isOn;        
            }
            else if(SelectedItems.Count == 1)
            {
                ShowHideButtons();
            }
        }

        /// <summary>
        /// Returns to single mode with nothing selected, checkboxes hidden and the panel closed;
        /// also run on every type change.
        /// </summary>
        public void OnCancelPressed()
        {
            multipleSel.HideCheckBoxes();
            SelectedItems = new List<GameObject>();
            isMultiple = false;
            IsModalWindow = false;
            ShowHideButtons();
        }

        public void OnDemoModelsShowHidePressed()
        {
            // A value of 1 means demos are hidden. Any other value, including the unset default 0,
            // becomes 1.
            if(PlayerPrefs.GetInt(common.utils.Prefs.PPrefs_hideDemoModels) == 1)
            {
                PlayerPrefs.SetInt(common.utils.Prefs.PPrefs_hideDemoModels, 0);
            }
            else
            {
                PlayerPrefs.SetInt(common.utils.Prefs.PPrefs_hideDemoModels, 1);
            }
            ShowHideDemoModels();
        }
        #endregion

        #region Private Methods
        private void ResetGrid()
        {
            int i = 0;
            // The first defaultButtons children are kept but hidden. Destroy takes effect at the
            // end of the frame, so removed children still hold their sibling slots during this
            // frame.
            foreach(Transform child in selectionSV.transform)
            {
                if(i < defaultButtons)
                {
                    child.gameObject.SetActive(false);
                }
                else
                {
                    Destroy(child.gameObject);
                }
                i++;
            }
            // The demo model buttons are destroyed with the rest, so none is counted any more.
            demoModelButtons = 0;
        }

        private void ShowHideButtons()
        {
            if(SelectedItems.Count == 0)
            {
                buttonsP.SetActive(false);
            }
            else
            {
                buttonsP.SetActive(true);
            }
        }

        private void ShowHideDemoModels()
        {
            if(PlayerPrefs.GetInt(common.utils.Prefs.PPrefs_hideDemoModels) == 1)
            {
                // While demos are hidden, the starter kit button shows the "show" sprite, and the
                // reverse when they are visible.
                starterKitButton.transform.GetChild(0).GetComponent<Image>().sprite = showDemos;
                // Walks back from the last demo button to index defaultButtons. With 3 demos this
                // destroys children 13, 12 and 11.
                for(int i = defaultButtons + demoModelButtons - 1; i >= defaultButtons; i--)
                {
                    Destroy(selectionSV.transform.GetChild(i).gameObject);
                }
                demoModelButtons = 0;
            }
            else
            {
                starterKitButton.transform.GetChild(0).GetComponent<Image>().sprite = hideDemos;
                ShowDemoModels();
            }
        }

        private void ShowDemoModels()
        {
            // One button per demo model of the server, in its order, right after the fixed buttons;
            // each downloads and imports its model's zip.
            common.server.Demo3DModelHandler demos = common.utils.Singleton<common.server.Demo3DModelHandler>.Instance;
            for(int i = 0; i < demos.Names.Count; i++)
            {
                // Copying the name into a loop-local variable gives each click listener its own
                // name instead of the final loop value.
                string demoName = demos.Names[i];
                GameObject demoButton = Instantiate(modelDemoElementGO);
                demoButton.SetActive(true);
                demoButton.transform.SetParent(selectionSV, false);
                demoButton.transform.SetSiblingIndex(defaultButtons + demoModelButtons);
                demoButton.name = demoName;
                // Thumbnails is read at the same index as Names, so both lists are taken to be
                // parallel.
                demoButton.GetComponentInChildren<RawImage>().texture = demos.Thumbnails[i];
                demoButton.GetComponentInChildren<TextMeshProUGUI>().text = demoName;
                demoButton.GetComponent<Button>().onClick.AddListener(() => StartCoroutine(DownloadSelectedZip(demoName)));
                demoModelButtons++;
            }
        }

        private IEnumerator DownloadSelectedZip(string _name)
        {
            
            yield return StartCoroutine(common.utils.Singleton<common.server.Demo3DModelHandler>.Instance.DownloadSelectedZip(_name,
            (ok) => 
            {
                // 1 signals success. The kit name is prepended to the stored list with "//" after
                // it: from "" the value becomes "b//", then "c//b//".
                if(ok == 1)
                {
                    string downloadedKits = _name + "//" + PlayerPrefs.GetString(common.utils.Prefs.PPrefs_starterKit, "");
                    PlayerPrefs.SetString(common.utils.Prefs.PPrefs_starterKit, downloadedKits);
                    // The grid is rebuilt so the imported content appears.
                    FillThumbnailGrid();
                }
                else
                {
                    // Any other result only shows a localized error window whose accept action
                    // does nothing.
                    ModalWindowHandler.Instance.ShowAcceptWindow(common.localization.LanguageHandler.Instance.GetString("error"),
                    common.localization.LanguageHandler.Instance.GetString("error_download_starter_kit"), () => {});
                }
            }));
        }
        #endregion
    }
}

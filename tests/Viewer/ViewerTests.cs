/*
 * Tests the viewer, inventor and settings screens. The constructor stores three projects with ids
 * 1 to 3; only project 3 has a thumbnail, archive entry 7, whose picture is written. The beta
 * message preference is set to 0. OpenViewer and OpenInventor build a handler hierarchy while
 * inactive, set its public fields either directly or by reflection, activate it, and wait until a
 * selection or a full grid exists. The tests then check grid order, labels, button states, scene
 * counters and stored preferences.
 */
using System.Linq;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using com.pelvania.inventor;
using com.pelvania.settings;
using com.pelvania.viewer;
using TMPro;
using static Tests.Projects.Build;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Viewer
{
    public class ViewerTests
    {
        private readonly ModalWindowHandler modal;
        /// <summary>
        /// Project 2 has an empty name so its button should show the new_project text; project 3 is
        /// type 1 with three scenes and a thumbnail.
        /// </summary>
        private readonly Project[] projects =
        {
            new Project { id = 1, name = "Oldest", scenes = new[] { new Scene { id = 4 }, new Scene { id = 5 } } },
            new Project { id = 2, name = "", scenes = new[] { new Scene { id = 6 } } },
            new Project { id = 3, name = "Newest", type = 1, thumbnail = 7, scenes = new[] { new Scene { id = 8 }, new Scene { id = 9 }, new Scene { id = 10 } } },
        };
        private VViewHandler viewer;
        private IViewHandler inventor;

        public ViewerTests()
        {
            Host.Reset();
            // With 0 the inventor shows the beta message; the toolbar test sets 1 and expects no
            // message.
            PlayerPrefs.SetInt(Prefs.PPrefs_betaMaxProjects, 0);
            Store(new Archive { items = new[] { new ArchiveContent(7, "project", "newest", "jpg", "") } }, projects);
            Picture(Utils.local_server_archive + "projects/newest.jpg", 30, 20);
            modal = Modal();
        }

        private static string Text(string _key) => LanguageHandler.Instance.GetString(_key);

        private static string[] Names(GameObject _grid) => _grid.transform.Cast<Transform>().Select(_t => _t.name).ToArray();

        private static GameObject ProjectButton(GameObject _root)
        {
            // Kept inactive as the template, holding the Thumb and Name children that each project
            // button is expected to have.
            GameObject button = Go("ProjectButton", _root, false);
            Add<RawImage>("Thumb", button).gameObject.AddComponent<RawImageFitter>();
            Add<TextMeshProUGUI>("Name", button);
            return button;
        }

        private void OpenViewer()
        {
            GameObject root = Go("View", null, false);
            viewer = root.AddComponent<VViewHandler>();
            foreach (string name in new[] { "menuButton", "vrButton", "picButton", "videoButton", "stopButton", "logoPanel", "cameraRotButton" })
                typeof(VViewHandler).GetField(name).SetValue(viewer, Go(name, root));
            viewer.markerlessButtons = Go("Markerless", root, false);
            Add<TextMeshProUGUI>("Counter", viewer.markerlessButtons);
            viewer.projectsSV = Go("Grid", root);
            Go("Fixed", viewer.projectsSV);
            viewer.projectButton = ProjectButton(root);
            // A press on a project button is wired to SetMainButtons(true).
            viewer.projectButton.AddComponent<ButtonLongPress>().onClick.AddListener(() => viewer.SetMainButtons(true));
            viewer.viewARButton = Add<Button>("AR", root);
            viewer.viewVRButton = Add<Button>("VR", root);
            viewer.printButton = Add<Button>("Print", root);
            root.SetActive(true);
            // Opening counts as finished once the EventSystem has a selected object.
            Assert.True(Host.RunUntil(() => EventSystem.current.currentSelectedGameObject != null));
        }

        /// <summary>
        /// Fills the markerless_scenes text with the scene index and the scene count.
        /// </summary>
        private void CounterShows(string _index, string _count) => Assert.Equal(string.Format(Text("markerless_scenes"), _index, _count), viewer.markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text);

        [Fact]
        public void ViewerListsProjectsNewestFirstAndSelectsTheNewestAndScenePanelsCountScenesAroundAndLeavingResetsTheAspect()
        {
            OpenViewer();

            // Projects are listed newest id first, after the fixed child.
            Assert.Equal(new[] { "Fixed", "3", "2", "1" }, Names(viewer.projectsSV));
            Assert.Equal(new[] { "Newest", Text("new_project"), "Oldest" }, viewer.projectsSV.GetComponentsInChildren<TextMeshProUGUI>().Select(_t => _t.text));
            RawImage thumb = viewer.projectsSV.transform.GetChild(1).GetComponentInChildren<RawImage>();
            Assert.True(thumb.enabled);
            Assert.Equal(30, thumb.texture.width);
            // Project 1 has no thumbnail entry, yet its thumbnail image is still expected to be
            // enabled.
            Assert.True(viewer.projectsSV.transform.GetChild(3).GetComponentInChildren<RawImage>().enabled);
            Assert.Same(viewer.projectsSV.transform.GetChild(1).gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.True(viewer.printButton.interactable);

            // A click on nothing turns the project buttons off.
            EventSystem.current.SetSelectedGameObject(null);
            // Mouse button 0 is pressed while nothing is selected.
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            Assert.False(viewer.viewVRButton.interactable);

            Data.CurrentProject = projects[1];
            // The button named after the current project's id, "2", becomes selected and the
            // project buttons become usable again.
            viewer.EnableLastProject();
            Assert.Equal("2", EventSystem.current.currentSelectedGameObject.name);
            Assert.True(viewer.viewARButton.interactable);

            Data.CurrentProject = projects[2];
            // For the type-1 project the AR panel shows the rotate button and counts 1 of 3. Going
            // back from scene 1 wraps to 3, and going forward from 3 wraps to 1.
            viewer.ShowARPanel(true);
            Assert.True(viewer.cameraRotButton.activeSelf);
            CounterShows("1", "3");
            viewer.ShowPreviousScene();
            CounterShows("3", "3");
            viewer.ShowNextScene();
            CounterShows("1", "3");

            // The aspect ratio is changed first so that the reset to zero black-panel width done
            // by HideARPanel can be observed.
            MultimediaHelper.Instance.ChangeAspectRatio(1);
            viewer.HideARPanel();
            Assert.False(viewer.markerlessButtons.activeSelf);
            Assert.Equal(0, MultimediaHelper.Instance.BlackPanelsWidth);

            // A marker project counts its scenes in VR only.
            Data.CurrentProject = projects[0];
            viewer.ShowARPanel(false);
            Assert.False(viewer.markerlessButtons.activeSelf || viewer.cameraRotButton.activeSelf);
            // The VR panel counts the two scenes of project 1.
            viewer.ShowVRPanel();
            CounterShows("1", "2");
        }

        private void OpenInventor()
        {
            GameObject root = Go("View", null, false);
            inventor = root.AddComponent<IViewHandler>();
            inventor.projectsSV = Go("Grid", root);
            foreach (string name in new[] { "Import", "Sample", "Header" })
                Go(name, inventor.projectsSV);
            inventor.projectButton = ProjectButton(root);
            inventor.projectButton.AddComponent<Button>();
            // The checkbox starts invisible; the last toolbar step makes it visible to enable
            // cancel.
            Add<Toggle>("Check", inventor.projectButton).gameObject.AddComponent<CanvasGroup>().alpha = 0;
            foreach (string name in new[] { "editButton", "printButton", "deleteButton", "sendButton", "importButton", "cancelButton" })
                typeof(IViewHandler).GetField(name).SetValue(inventor, Add<Button>(name, root));
            root.SetActive(true);
            // Six children means the three fixed ones plus one button per stored project.
            Assert.True(Host.RunUntil(() => inventor.projectsSV.transform.childCount == 6));
        }

        [Fact]
        public void InventorListsProjectsAfterItsFixedChildrenAndShowsTheBetaMessage()
        {
            OpenInventor();
            Assert.Equal(new[] { "Import", "Sample", "Header", "3", "2", "1" }, Names(inventor.projectsSV));
            Assert.Equal(Text("message_beta_max"), AcceptMessage(modal));
            // Accepting with "don't show" switched on is expected to set the preference to 1
            // within two frames.
            modal.dontShowButton.GetComponentInChildren<Toggle>().isOn = true;
            modal.Accept();
            Host.RunFrames(2);
            Assert.Equal(1, PlayerPrefs.GetInt(Prefs.PPrefs_betaMaxProjects));

            // A reload while the grid waits for a thumbnail replaces that load.
            inventor.LoadProjectGrid();
            inventor.LoadProjectGrid();
            // After a double reload and twenty frames, the grid must still hold exactly six
            // children, with no duplicates.
            Host.RunFrames(20);
            Assert.True(Host.RunUntil(() => inventor.projectsSV.transform.childCount == 6));
            Assert.Equal(new[] { "Import", "Sample", "Header", "3", "2", "1" }, Names(inventor.projectsSV));
        }

        /// <summary>
        /// Order: edit, print, delete, send, import; cancel is checked separately.
        /// </summary>
        private bool[] Toolbar() => new[] { inventor.editButton, inventor.printButton, inventor.deleteButton, inventor.sendButton, inventor.importButton }.Select(_b => _b.interactable).ToArray();

        [Fact]
        public void ToolbarFollowsTheSelectionCountAndClickOnNothingResetsAfterADelayAndCancelFollowsTheCheckboxes()
        {
            PlayerPrefs.SetInt(Prefs.PPrefs_betaMaxProjects, 1);
            OpenInventor();
            Assert.Equal("", AcceptMessage(modal));
            Assert.False(inventor.cancelButton.interactable);
            Button first = inventor.projectsSV.transform.GetChild(3).GetComponent<Button>();
            Toggle check = first.GetComponentInChildren<Toggle>();
            // One selected project turns on the first four buttons and turns off import.
            inventor.OnButtonPressed(first, 1);
            Assert.Equal(new[] { true, true, true, true, false }, Toolbar());

            // The first checkbox only starts multi-select; later ones count.
            check.isOn = true;
            inventor.OnTogglePressed(check, 2);
            Assert.Equal(new[] { true, true, true, true, false }, Toolbar());
            inventor.OnTogglePressed(check, 2);
            // Once multi-select counts, edit and print turn off, while delete and send stay on.
            Assert.Equal(new[] { false, false, true, true, false }, Toolbar());
            inventor.OnButtonPressed(first, 2);
            // Pressing the button during multi-select is expected to uncheck its box.
            Assert.False(check.isOn);

            inventor.ResetProjects();
            Assert.False(inventor.IsMultiple);
            // After a reset only import is usable.
            Assert.Equal(new[] { false, false, false, false, true }, Toolbar());

            inventor.OnButtonPressed(first, 1);
            EventSystem.current.SetSelectedGameObject(null);
            Host.MouseButtonsDown[0] = true;
            // The selection still holds after 5 frames and is cleared by frame 15.
            Host.RunFrames(5);
            Assert.True(inventor.editButton.interactable);
            Host.RunFrames(10);
            Assert.False(inventor.editButton.interactable);

            inventor.projectsSV.GetComponentInChildren<Toggle>().GetComponent<CanvasGroup>().alpha = 1;
            Host.RunFrame();
            // A visible checkbox makes cancel usable after one frame.
            Assert.True(inventor.cancelButton.interactable);
        }

        [Fact]
        public void SettingsSelectsTheSettingsButton()
        {
            GameObject root = Go("View", null, false);
            SViewHandler settings = root.AddComponent<SViewHandler>();
            settings.settingsButton = Go("Settings", root);
            root.SetActive(true);
            // One frame is enough for the settings view to select its button.
            Host.RunFrame();
            Assert.Same(settings.settingsButton, EventSystem.current.currentSelectedGameObject);
        }
    }
}

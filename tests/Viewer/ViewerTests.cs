using System.Linq;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using com.pelvania.inventor;
using com.pelvania.settings;
using com.pelvania.viewer;
using TMPro;
using Tests.Projects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Viewer
{
    public class ViewerTests
    {
        private ModalWindowHandler modal;
        // Stored oldest first: a marker project, one without a name, and a pictured markerless one.
        private readonly Project[] projects =
        {
            new Project { id = 1, name = "Oldest", type = 0, scenes = new[] { new Scene { id = 4 }, new Scene { id = 5 } } },
            new Project { id = 2, name = "", type = 0, scenes = new[] { new Scene { id = 6 } } },
            new Project { id = 3, name = "Newest", type = 1, thumbnail = 7, scenes = new[] { new Scene { id = 8 }, new Scene { id = 9 }, new Scene { id = 10 } } },
        };
        private VViewHandler viewer;
        private IViewHandler inventor;

        public ViewerTests()
        {
            Host.Reset();
            PlayerPrefs.SetInt(Prefs.PPrefs_betaMaxProjects, 0);
            Build.Store(new Archive { items = new[] { new ArchiveContent(7, "project", "newest", "jpg", "") } }, projects);
            Build.Picture(Utils.local_server_archive + "projects/newest.jpg", 30, 20);
            modal = Build.Modal();
        }

        private static string Text(string _key) => LanguageHandler.Instance.GetString(_key);

        private static string[] Names(GameObject _grid) => _grid.transform.Cast<Transform>().Select(_t => _t.name).ToArray();

        // A project button as the grids' prefab holds it: thumbnail, name, and what each screen adds.
        private static GameObject ProjectButton(GameObject _root)
        {
            GameObject button = Build.Go("ProjectButton", _root, false);
            Build.Add<RawImage>("Thumb", button).gameObject.AddComponent<RawImageFitter>();
            Build.Add<TextMeshProUGUI>("Name", button);
            return button;
        }

        private void OpenViewer()
        {
            GameObject root = Build.Go("View", null, false);
            viewer = root.AddComponent<VViewHandler>();
            foreach (string name in new[] { "mainPanel", "arPanel", "videoPreviewPanel", "qrPanel", "menuButton", "vrButton", "picButton", "videoButton", "stopButton", "logoPanel", "cameraRotButton" })
                typeof(VViewHandler).GetField(name).SetValue(viewer, Build.Go(name, root));
            viewer.screenshotPanel = Build.Go("Screenshot", root);
            Build.Add<RawImage>("Shot", viewer.screenshotPanel);
            viewer.markerlessButtons = Build.Go("Markerless", root, false);
            Build.Add<TextMeshProUGUI>("Counter", viewer.markerlessButtons);
            viewer.projectsSV = Build.Go("Grid", root);
            Build.Go("Fixed", viewer.projectsSV);
            viewer.projectButton = ProjectButton(root);
            // The inspector wires a project's long-press button to select it.
            viewer.projectButton.AddComponent<ButtonLongPress>().onClick.AddListener(() => viewer.SetMainButtons(true));
            viewer.viewARButton = Build.Add<Button>("AR", root);
            viewer.viewVRButton = Build.Add<Button>("VR", root);
            viewer.importButton = Build.Add<Button>("Import", root);
            viewer.printButton = Build.Add<Button>("Print", root);
            root.SetActive(true);
            Assert.True(Host.RunUntil(() => EventSystem.current.currentSelectedGameObject != null));
        }

        private string Counter() => viewer.markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text;

        [Fact]
        public void ViewerListsProjectsNewestFirstAndSelectsTheNewest()
        {
            OpenViewer();

            Assert.Equal(new[] { "Fixed", "3", "2", "1" }, Names(viewer.projectsSV));
            Assert.Equal(new[] { "Newest", Text("new_project"), "Oldest" }, viewer.projectsSV.GetComponentsInChildren<TextMeshProUGUI>().Select(_t => _t.text));
            RawImage thumb = viewer.projectsSV.transform.GetChild(1).GetComponentInChildren<RawImage>();
            Assert.True(thumb.enabled);
            Assert.Equal(30, thumb.texture.width);
            Assert.True(viewer.projectsSV.transform.GetChild(3).GetComponentInChildren<RawImage>().enabled);
            Assert.Same(viewer.projectsSV.transform.GetChild(1).gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.True(viewer.printButton.interactable);

            // A click on nothing turns the project buttons off.
            EventSystem.current.SetSelectedGameObject(null);
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            Assert.False(viewer.viewVRButton.interactable);
        }

        [Fact]
        public void ScenePanelsCountScenesAroundAndLeavingResetsTheAspect()
        {
            OpenViewer();
            Data.CurrentProject = projects[2];
            viewer.ShowARPanel(true);
            Assert.True(viewer.cameraRotButton.activeSelf && viewer.picButton.activeSelf);
            Assert.Equal(string.Format(Text("markerless_scenes"), "1", "3"), Counter());
            viewer.ShowPreviousScene();
            Assert.Equal(string.Format(Text("markerless_scenes"), "3", "3"), Counter());
            viewer.ShowNextScene();
            Assert.Equal(string.Format(Text("markerless_scenes"), "1", "3"), Counter());

            MultimediaHelper.Instance.ChangeAspectRatio(1);
            viewer.HideARPanel();
            Assert.False(viewer.markerlessButtons.activeSelf);
            Assert.Equal(0, MultimediaHelper.Instance.BlackPanelsWidth);

            // A marker project counts its scenes in VR only.
            Data.CurrentProject = projects[0];
            viewer.ShowARPanel(false);
            Assert.False(viewer.markerlessButtons.activeSelf || viewer.cameraRotButton.activeSelf);
            viewer.ShowVRPanel();
            Assert.Equal(string.Format(Text("markerless_scenes"), "1", "2"), Counter());
        }

        [Fact]
        public void PanelsSwitchAndTheCurrentProjectIsSelectedAgain()
        {
            OpenViewer();
            viewer.ShowQRPanel();
            Assert.False(viewer.mainPanel.activeSelf || viewer.arPanel.activeSelf);
            viewer.HideQRPanel();
            Assert.True(viewer.mainPanel.activeSelf && viewer.arPanel.activeSelf && !viewer.qrPanel.activeSelf);
            Texture2D shot = new Texture2D(8, 8);
            viewer.SetScreenshot(shot);
            Assert.Same(shot, viewer.screenshotPanel.GetComponentInChildren<RawImage>().texture);

            viewer.SetMainButtons(false);
            Data.CurrentProject = projects[1];
            viewer.EnableLastProject();
            Assert.Equal("2", EventSystem.current.currentSelectedGameObject.name);
            Assert.True(viewer.viewARButton.interactable);
        }

        [Fact]
        public void AspectBarsFrameTheAskedRatio()
        {
            MultimediaHelper helper = MultimediaHelper.Instance;
            helper.ChangeAspectRatio(1);
            Assert.Equal((420f, 0f), (helper.BlackPanelsWidth, helper.BlackPanelsHeight));
            Host.ScreenWidth = 1080;
            Host.ScreenHeight = 1920;
            helper.ChangeAspectRatio(1);
            Assert.Equal((0f, 420f), (helper.BlackPanelsWidth, helper.BlackPanelsHeight));
            helper.ChangeAspectRatio(0);
            Assert.Equal((0f, 0f), (helper.BlackPanelsWidth, helper.BlackPanelsHeight));
        }

        private void OpenInventor()
        {
            GameObject root = Build.Go("View", null, false);
            inventor = root.AddComponent<IViewHandler>();
            inventor.mainPanel = Build.Go("Main", root);
            inventor.qrPanel = Build.Go("QR", root, false);
            inventor.projectsSV = Build.Go("Grid", root);
            foreach (string name in new[] { "Import", "Sample", "Header" })
                Build.Go(name, inventor.projectsSV);
            inventor.projectButton = ProjectButton(root);
            inventor.projectButton.AddComponent<Button>();
            Build.Add<Toggle>("Check", inventor.projectButton).gameObject.AddComponent<CanvasGroup>().alpha = 0;
            foreach (string name in new[] { "editButton", "printButton", "deleteButton", "sendButton", "importButton", "cancelButton" })
                typeof(IViewHandler).GetField(name).SetValue(inventor, Build.Add<Button>(name, root));
            root.SetActive(true);
            Host.RunFrames(2);
            Assert.True(Host.RunUntil(() => inventor.projectsSV.transform.childCount == 6));
        }

        [Fact]
        public void InventorListsProjectsAfterItsFixedChildrenAndShowsTheBetaMessage()
        {
            OpenInventor();
            Assert.Equal(new[] { "Import", "Sample", "Header", "3", "2", "1" }, Names(inventor.projectsSV));
            Assert.Equal(Text("message_beta_max"), Build.Accept(modal));
            modal.dontShowButton.GetComponentInChildren<Toggle>().isOn = true;
            modal.Accept();
            Host.RunFrames(2);
            Assert.Equal(1, PlayerPrefs.GetInt(Prefs.PPrefs_betaMaxProjects));

            inventor.LoadProjectGrid();
            Host.RunFrame();
            Assert.True(Host.RunUntil(() => inventor.projectsSV.transform.childCount == 6));
            Assert.Equal(new[] { "Import", "Sample", "Header", "3", "2", "1" }, Names(inventor.projectsSV));

            // "Don't show" holds on the next visit.
            Host.Reset();
            modal = Build.Modal();
            OpenInventor();
            Assert.Equal("", Build.Accept(modal));
        }

        private bool[] Toolbar() => new[] { inventor.editButton, inventor.printButton, inventor.deleteButton, inventor.sendButton, inventor.importButton }.Select(_b => _b.interactable).ToArray();

        [Fact]
        public void ToolbarFollowsTheSelectionCount()
        {
            OpenInventor();
            Button first = inventor.projectsSV.transform.GetChild(3).GetComponent<Button>();
            Toggle check = first.GetComponentInChildren<Toggle>();
            inventor.OnButtonPressed(first, 1);
            Assert.Equal(new[] { true, true, true, true, false }, Toolbar());

            // The first checkbox only starts multi-select; later ones count.
            check.isOn = true;
            inventor.OnTogglePressed(check, 2);
            Assert.True(inventor.IsMultiple);
            Assert.Equal(new[] { true, true, true, true, false }, Toolbar());
            inventor.OnTogglePressed(check, 2);
            Assert.Equal(new[] { false, false, true, true, false }, Toolbar());
            inventor.OnButtonPressed(first, 2);
            Assert.False(check.isOn);

            inventor.ResetProjects();
            Assert.False(inventor.IsMultiple);
            Assert.Equal(new[] { false, false, false, false, true }, Toolbar());
            inventor.ShowQRPanel();
            Assert.True(inventor.qrPanel.activeSelf && !inventor.mainPanel.activeSelf);
        }

        [Fact]
        public void ClickOnNothingResetsAfterADelayAndCancelFollowsTheCheckboxes()
        {
            OpenInventor();
            Assert.False(inventor.cancelButton.interactable);
            inventor.OnButtonPressed(inventor.projectsSV.transform.GetChild(3).GetComponent<Button>(), 1);
            EventSystem.current.SetSelectedGameObject(null);
            Host.MouseButtonsDown[0] = true;
            Host.RunFrames(5);
            Assert.True(inventor.editButton.interactable);
            Host.RunFrames(10);
            Assert.Equal(new[] { false, false, false, false, true }, Toolbar());

            inventor.projectsSV.GetComponentInChildren<Toggle>().GetComponent<CanvasGroup>().alpha = 1;
            Host.RunFrame();
            Assert.True(inventor.cancelButton.interactable);
        }

        [Fact]
        public void SettingsSelectsTheSettingsButton()
        {
            GameObject root = Build.Go("View", null, false);
            SViewHandler settings = root.AddComponent<SViewHandler>();
            settings.settingsButton = Build.Go("Settings", root);
            Build.Go("Main").AddComponent<SMainHandler>().viewHandler = settings;
            root.SetActive(true);
            Host.RunFrame();
            Assert.Same(settings.settingsButton, EventSystem.current.currentSelectedGameObject);
        }
    }
}

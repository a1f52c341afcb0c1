using System.Collections.Generic;
using com.pelvania.blackboard;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using TMPro;
using Tests.Projects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Blackboard
{
    public class EditorScreenTests
    {
        private BBViewHandler view;
        private CameraPanZoomOrbit orbit;
        private CanvasGroup tools;
        private readonly Sprite[] sprites = new Sprite[6];

        public EditorScreenTests()
        {
            Host.Reset();
            for (int i = 0; i < 6; i++)
                sprites[i] = new Sprite();
        }

        // Builds scene "4 - Blackboard" for a scene of _type and runs its start.
        private void Open(int _type)
        {
            Data.CurrentScene = new Scene { type = _type };
            Build.Add<EventSystem>("EventSystem", null);
            // The camera's tools start switched off; the screen turns them on.
            GameObject camera = Board.MainCamera().gameObject;
            camera.SetActive(false);
            orbit = camera.AddComponent<CameraPanZoomOrbit>();
            orbit.maxDistance = 10000;
            orbit.enabled = false;
            camera.AddComponent<cakeslice.OutlineEffect>().enabled = false;
            camera.AddComponent<RuntimeGizmos.TransformGizmo>().enabled = false;
            camera.SetActive(true);

            GameObject root = Build.Go("View", null, false);
            view = root.AddComponent<BBViewHandler>();
            Build.Go("SceneChanger", root, false);
            tools = Build.Add<CanvasGroup>("Tools", root);
            Build.Add<CanvasGroup>("Inner", tools.gameObject).ignoreParentGroups = true;
            view.markerBgs = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                GameObject marker = Build.Go("Marker" + i, root);
                marker.transform.position = new Vector3(512 + 640 * i, 0, 0);
                view.markerBgs.Add(marker);
            }
            view.pivotPoint = Build.Go("Pivot");
            view.markerArea = Build.Add<TextMeshProUGUI>("Area", root);
            view.farClosePanel = Build.Go("FarClose", root);
            Build.Add<TextMeshProUGUI>("Far", view.farClosePanel);
            Build.Add<TextMeshProUGUI>("Close", view.farClosePanel);
            view.selectMarkerPanel = Build.Go("SelectMarker", root, false);
            Build.Add<CanvasGroup>("Group", view.selectMarkerPanel).interactable = false;
            view.projNameSaveB = Build.Add<Button>("Save", root);
            ProjectType type = Build.Add<ProjectType>("Type", root);
            type.sprites = sprites;
            Build.Add<Image>("Icon", type.gameObject);
            root.SetActive(true);
            Host.RunFrames(2);
        }

        private string[] Labels() => new[] { view.farClosePanel.GetComponentsInChildren<TextMeshProUGUI>()[0].text, view.farClosePanel.GetComponentsInChildren<TextMeshProUGUI>()[1].text };

        [Theory]
        [InlineData(0, 1, 512f, 0, null)]
        [InlineData(1, 1, 512f, 0, "Far")]
        [InlineData(2, 2, 832f, 1, "Separated")]
        [InlineData(3, 3, 1152f, 2, "Separated")]
        [InlineData(4, 4, 1472f, 3, "Separated")]
        [InlineData(5, 1, 512f, 0, null)]
        public void EditorScreenFitsEachSceneType(int _type, int _markers, float _pivotX, int _preset, string _farLabel)
        {
            Open(_type);

            Assert.Equal(_markers, view.markerBgs.FindAll(_m => _m.activeSelf).Count);
            Assert.Same(view.pivotPoint.transform, orbit.target);
            Assert.Equal(new Vector3(_pivotX, 200, 0), view.pivotPoint.transform.position);
            float[] pitch = { 20.6f, 29.4f, 29.1f, 33.5f };
            Assert.Equal(pitch[_preset], Camera.main.transform.eulerAngles.x, 2);
            Assert.True(orbit.enabled && Camera.main.GetComponent<cakeslice.OutlineEffect>().enabled && Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>().enabled);
            Assert.Equal(_farLabel != null, view.farClosePanel.activeSelf);
            if (_farLabel != null)
                Assert.Equal(_farLabel, Labels()[0]);
            Assert.Equal(_type == 5 ? "Markerless area" : "", view.markerArea.text);
            Assert.Same(sprites[_type], view.GetComponentInChildren<Image>().sprite);
            // The scene's background colour
            Assert.Equal(CameraClearFlags.SolidColor, Camera.main.clearFlags);
            Assert.Equal((Color)new Color32(0, 35, 53, 255), Camera.main.backgroundColor);
        }

        [Fact]
        public void FarCloseMovesTheCameraOrTheMarkers()
        {
            Open(1);
            float distance = orbit.desiredDistance;
            view.SwitchFarClose(true);
            view.SwitchFarClose(true);
            view.SwitchFarClose(false);
            Assert.Equal(distance + 500, orbit.desiredDistance, 2);

            Host.Reset();
            Open(3);
            view.SwitchFarClose(false);
            Assert.Equal(new[] { 512f, 1088f, 1664f, 2240f }, view.markerBgs.ConvertAll(_m => _m.GetComponent<RectTransform>().anchoredPosition.x));
            view.SwitchFarClose(true);
            Assert.Equal(new[] { 512f, 1152f, 1792f, 2432f }, view.markerBgs.ConvertAll(_m => _m.GetComponent<RectTransform>().anchoredPosition.x));
        }

        [Fact]
        public void MarkerChoiceLocksTheToolsAndSavingNeedsANameAndATag()
        {
            Open(2);
            view.DisableUIElements();
            Assert.All(tools.GetComponentsInChildren<CanvasGroup>(), _g => Assert.True(!_g.interactable && _g.ignoreParentGroups));
            Assert.True(view.selectMarkerPanel.activeSelf);
            Assert.True(view.selectMarkerPanel.GetComponentInChildren<CanvasGroup>().interactable);

            view.EnableUIElements();
            CanvasGroup[] groups = tools.GetComponentsInChildren<CanvasGroup>();
            Assert.Equal((true, false), (groups[0].interactable, groups[0].ignoreParentGroups));
            Assert.True(groups[1].ignoreParentGroups);
            Assert.False(view.selectMarkerPanel.activeSelf);

            TMP_InputField name = Build.Add<TMP_InputField>("Name", null);
            Toggle math = Build.Add<Toggle>("Tag_math", null);
            name.text = "Cells";
            view.ChangeProjectName(name);
            Assert.False(view.projNameSaveB.interactable);
            math.isOn = true;
            view.ChangeProjectTags(math);
            Assert.True(view.projNameSaveB.interactable);
            Assert.Equal(new[] { "math" }, view.Tags);
            name.text = "";
            view.ChangeProjectName(name);
            Assert.False(view.projNameSaveB.interactable);
        }

        [Fact]
        public void LeavingForProjectsTurnsTheCameraToolsOff()
        {
            Open(0);
            Vector3 target = view.pivotPoint.transform.position;
            view.pivotPoint.transform.position += new Vector3(30, 0, 0);
            view.ResetCameraView();
            Assert.Equal(target + new Vector3(0, 50, -50), view.pivotPoint.transform.position);

            view.LoadProjectsScene();
            Assert.False(orbit.enabled || Camera.main.GetComponent<cakeslice.OutlineEffect>().enabled || Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>().enabled);
            Assert.Equal(new[] { "3 - Projects" }, Host.LoadedScenes);
        }
    }
}

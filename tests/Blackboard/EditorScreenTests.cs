/*
 * Checks the blackboard editor screen: its layout for each scene type, the camera buttons, leaving
 * the screen, and the marker choice and project-saving controls. Open resets Host, sets the scene
 * type in Data.CurrentScene and builds a main camera with its orbit, outline and gizmo components
 * switched off. It then builds a BBViewHandler with four markers, the far/close panel, a marker
 * choice panel, a save button and a type icon. The tests call the handler's methods and read the
 * camera, the markers and the controls.
 */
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

        /// <summary>
        /// The root stays inactive until every reference is assigned, and the camera tools start
        /// off so the test can see the screen turn them on; two frames then run.
        /// </summary>
        private void Open(int _type)
        {
            Host.Reset();
            Data.CurrentScene = new Scene { type = _type };
            Build.Add<EventSystem>("EventSystem", null);
            // The screen turns the camera's tools on.
            GameObject camera = Board.MainCamera().gameObject;
            orbit = camera.AddComponent<CameraPanZoomOrbit>();
            orbit.enabled = false;
            camera.AddComponent<cakeslice.OutlineEffect>().enabled = false;
            camera.AddComponent<RuntimeGizmos.TransformGizmo>().enabled = false;

            GameObject root = Build.Go("View", null, false);
            view = root.AddComponent<BBViewHandler>();
            Build.Go("SceneChanger", root, false);
            tools = Build.Add<CanvasGroup>("Tools", root);
            view.markerBgs = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                GameObject marker = Build.Go("Marker" + i, root);
                // Markers stand 640 apart starting at x 512, which the expected pivot and spacing
                // figures rest on.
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
            type.sprites = new Sprite[6];
            // Only the sprite for this scene type is set, so a non-null icon shows the screen
            // chose by type.
            type.sprites[_type] = new Sprite();
            Build.Add<Image>("Icon", type.gameObject);
            root.SetActive(true);
            Host.RunFrames(2);
        }

        /// <summary>
        /// The pivot x is the centre of the active markers: two give (512 + 1152) / 2 = 832, three
        /// give (512 + 1152 + 1792) / 3 = 1152, four give (512 + 2432) / 2 = 1472. Type 5 shows one
        /// marker and hides the far/close panel.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 512f, 20.6f, "Far")]
        [InlineData(2, 2, 832f, 29.4f, "Separated")]
        [InlineData(3, 3, 1152f, 29.1f, "Separated")]
        [InlineData(4, 4, 1472f, 33.5f, "Separated")]
        [InlineData(5, 1, 512f, 20.6f, null)]
        public void EditorScreenFitsEachSceneType(int _type, int _markers, float _pivotX, float _pitch, string _farLabel)
        {
            Open(_type);

            Assert.Equal(_markers, view.markerBgs.FindAll(_m => _m.activeSelf).Count);
            // The pivot's y is 200 for every scene type.
            Assert.Equal(new Vector3(_pivotX, 200, 0), view.pivotPoint.transform.position);
            Assert.Equal(_pitch, Camera.main.transform.eulerAngles.x, 2);
            Assert.True(orbit.enabled && Camera.main.GetComponent<cakeslice.OutlineEffect>().enabled && Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>().enabled);
            Assert.Equal(_farLabel, view.farClosePanel.activeSelf ? view.farClosePanel.GetComponentInChildren<TextMeshProUGUI>().text : null);
            Assert.Equal(_type == (int)Data.SceneType.Surface ? "Markerless area" : "", view.markerArea.text);
            Assert.NotNull(view.GetComponentInChildren<Image>().sprite);
            Assert.Equal((Color)new Color32(0, 35, 53, 255), Camera.main.backgroundColor);
        }

        [Fact]
        public void CameraButtonsMoveTheCameraOrTheMarkersAndLeavingTurnsTheCameraToolsOff()
        {
            Open(1);
            float distance = orbit.desiredDistance;
            // Far, far, then close is expected to leave the distance 500 above where it started.
            view.SwitchFarClose(true);
            view.SwitchFarClose(true);
            view.SwitchFarClose(false);
            Assert.Equal(distance + 500, orbit.desiredDistance, 2);

            Vector3 target = view.pivotPoint.transform.position;
            view.pivotPoint.transform.position += new Vector3(30, 0, 0);
            // Resetting ignores the pivot's drift and puts it 50 up and 50 back from where it
            // stood after opening.
            view.ResetCameraView();
            Assert.Equal(target + new Vector3(0, 50, -50), view.pivotPoint.transform.position);

            // Leaving for the projects scene turns all three camera tools off and requests the 3 -
            // Projects scene.
            view.LoadProjectsScene();
            Assert.False(orbit.enabled || Camera.main.GetComponent<cakeslice.OutlineEffect>().enabled || Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>().enabled);
            Assert.Equal(new[] { "3 - Projects" }, Host.LoadedScenes);

            Open(3);
            view.SwitchFarClose(false);
            // Close spacing is 576; far spacing is 640, the markers' spacing from Open.
            Assert.Equal(new[] { 512f, 1088f, 1664f, 2240f }, view.markerBgs.ConvertAll(_m => _m.GetComponent<RectTransform>().anchoredPosition.x));
            view.SwitchFarClose(true);
            Assert.Equal(new[] { 512f, 1152f, 1792f, 2432f }, view.markerBgs.ConvertAll(_m => _m.GetComponent<RectTransform>().anchoredPosition.x));
        }

        [Fact]
        public void MarkerChoiceLocksTheToolsAndSavingNeedsANameAndATag()
        {
            Open(2);
            // Choosing a marker locks the tools and cuts them off from parent groups. The marker
            // panel's inner group, made non-interactable in Open, becomes usable.
            view.DisableUIElements();
            Assert.True(!tools.interactable && tools.ignoreParentGroups);
            Assert.True(view.selectMarkerPanel.activeSelf);
            Assert.True(view.selectMarkerPanel.GetComponentInChildren<CanvasGroup>().interactable);

            view.EnableUIElements();
            Assert.Equal((true, false), (tools.interactable, tools.ignoreParentGroups));
            Assert.False(view.selectMarkerPanel.activeSelf);

            TMP_InputField name = Build.Add<TMP_InputField>("Name", null);
            Toggle math = Build.Add<Toggle>("Tag_math", null);
            name.text = "Cells";
            // A name alone keeps saving disabled; a toggle named Tag_math then adds the tag math
            // and enables saving.
            view.ChangeProjectName(name);
            Assert.False(view.projNameSaveB.interactable);
            math.isOn = true;
            view.ChangeProjectTags(math);
            Assert.True(view.projNameSaveB.interactable);
            Assert.Equal(new[] { "math" }, view.Tags);
            // Clearing the name disables saving again even with a tag set.
            name.text = "";
            view.ChangeProjectName(name);
            Assert.False(view.projNameSaveB.interactable);
        }
    }
}

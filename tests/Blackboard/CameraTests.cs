/*
 * Checks the two camera controllers of the blackboard. One is the orbit rig that turns, pans and
 * scales around a target. The other is the editor camera that orbits, pans, zooms, resets on a
 * double click and ignores presses that start on UI, selection handles or a gizmo. Drag simulates
 * a mouse drag by setting Host's button and axis input for some frames and then releasing it, and
 * Near compares vectors within 0.01. Each test starts from Host.Reset with an event system in
 * place.
 */
using com.pelvania.blackboard;
using Tests.Projects;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Blackboard
{
    public class CameraTests
    {
        public CameraTests()
        {
            Host.Reset();
            Build.Add<EventSystem>("EventSystem", null);
        }

        // The editor camera 10 units in front of _target (made when null).
        private static CameraPanZoomOrbit PanZoomOrbit(Transform _target)
        {
            Camera camera = Board.MainCamera();
            camera.transform.position = new Vector3(0, 0, -10);
            camera.gameObject.AddComponent<RuntimeGizmos.TransformGizmo>();
            CameraPanZoomOrbit orbit = camera.gameObject.AddComponent<CameraPanZoomOrbit>();
            orbit.target = _target;
            Host.RunFrame();
            return orbit;
        }

        /// <summary>
        /// The axes stay set for all _frames frames, so a longer drag moves further; the release
        /// frame runs with the axes cleared so it adds no motion.
        /// </summary>
        private static void Drag(int _button, float _x, float _y, int _frames)
        {
            Host.MouseButtonsDown[_button] = true;
            Host.MouseButtonsHeld[_button] = true;
            Host.Axes["Mouse X"] = _x;
            Host.Axes["Mouse Y"] = _y;
            Host.RunFrames(_frames);
            Host.MouseButtonsHeld[_button] = false;
            Host.MouseButtonsUp[_button] = true;
            Host.Axes.Clear();
            Host.RunFrame();
        }

        private static void Near(Vector3 _expected, Vector3 _actual) => Assert.True(Vector3.Distance(_expected, _actual) < 0.01f);

        private static void Click(int _framesAfter)
        {
            Host.MouseButtonsDown[0] = true;
            Host.RunFrames(_framesAfter);
        }

        [Fact]
        public void OrbitControllerOrbitsPansAndScales()
        {
            Transform target = Build.Go("Target").transform;
            target.position = new Vector3(1, 2, 3);
            Build.Go("Model", target.gameObject);
            CameraOrbitController rig = Build.Add<CameraOrbitController>("Rig", null);
            rig.target = target;
            Build.Go("Camera", rig.gameObject);
            Host.RunFrame();
            Assert.Equal(target.position, rig.transform.position);

            // One frame of horizontal 1 and vertical 2 is expected to leave y at 8 and z at 106.
            Drag(0, 1, 2, 1);
            Near(new Vector3(0, 8, 106), rig.transform.eulerAngles);
            // A vertical step leaving 0.1-179.9 is dropped.
            Drag(0, 1, 10, 1);
            // y gains another 8 from the horizontal 1 while z stays at 106, because the vertical
            // 10 is dropped.
            Near(new Vector3(0, 16, 106), rig.transform.eulerAngles);

            // Panning does not depend on where the rig stands.
            rig.transform.eulerAngles = new Vector3(0, 0, 90);
            rig.transform.position = new Vector3(3, 0, 4);
            // A middle-button drag of horizontal 1 moves the model child 0.5 up in the target's
            // space, even with the rig turned and moved.
            Drag(2, 1, 0, 1);
            Near(new Vector3(0, 0.5f, 0), target.GetChild(0).localPosition);

            // A scroll of 0.1 is expected to leave the rig's scale at 0.9.
            Host.Axes["Mouse ScrollWheel"] = 0.1f;
            Host.RunFrame();
            Assert.Equal(0.9f, rig.transform.localScale.x, 4);
        }

        [Fact]
        public void PanZoomOrbitTurnsPansAndZoomsAroundItsTargetResetsOnADoubleClickAndIgnoresPressesOnUiOrHandles()
        {
            CameraPanZoomOrbit orbit = PanZoomOrbit(null);
            // With no target given, the controller makes a Cam Target object at (0, 0, -5).
            Assert.Equal(new Vector3(0, 0, -5), GameObject.Find("Cam Target").transform.position);
            GameObject selection = Build.Go("SelectionGO", null, false);
            Selection3DHandler handles = selection.AddComponent<Selection3DHandler>();
            handles.rotateButton = Build.Add<Selection3DButton>("Rotate", selection);
            handles.scaleButton = Build.Add<Selection3DButton>("Scale", selection);
            selection.SetActive(true);

            // Thirty frames of horizontal 0.5 should turn the yaw to between 10 and 30 degrees.
            Drag(0, 0.5f, 0, 30);
            Assert.InRange(orbit.transform.eulerAngles.y, 10f, 30f);
            // A long downward drag stops at 80 degrees of pitch.
            Drag(0, 0, -100, 200);
            Assert.Equal(80f, orbit.transform.eulerAngles.x, 0);

            Vector3 target = orbit.target.position;
            // One frame of middle-button drag at vertical -10 moves the target 1.5 along the
            // camera's up.
            Drag(2, 0, -10, 1);
            Near(target + orbit.transform.up * 1.5f, orbit.target.position);

            Vector3 turned = orbit.transform.position;
            // Presses twenty frames apart leave the camera turned. The next press comes ten frames
            // after the previous one, counts as a double click and returns the camera to (0, 0,
            // -10).
            Click(20);
            Click(10);
            Assert.Equal(turned, orbit.transform.position);
            Click(1);
            Near(new Vector3(0, 0, -10), orbit.transform.position);

            // A press over UI, a drag while the rotate handle is held and a drag while the gizmo
            // is transforming must all leave the camera at its reset position.
            Host.PointerOverUI = true;
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            Host.PointerOverUI = false;
            Drag(0, 5, 5, 10);
            handles.rotateButton.OnPointerDown(null);
            Drag(0, 5, 5, 10);
            handles.rotateButton.OnPointerUp(null);
            orbit.GetComponent<RuntimeGizmos.TransformGizmo>().IsTransforming = true;
            Drag(0, 5, 5, 10);
            Near(new Vector3(0, 0, -10), orbit.transform.position);
            orbit.GetComponent<RuntimeGizmos.TransformGizmo>().IsTransforming = false;
            // Drags taken by handles or the gizmo leave no turn behind.
            Drag(0, 0, 0, 10);
            Near(new Vector3(0, 0, -10), orbit.transform.position);
            // A plain drag after those still turns the camera, so none of the blocks lingers.
            Drag(0, 5, 5, 10);
            Assert.NotEqual(new Vector3(0, 0, -10), orbit.transform.position);

            // One full scroll step is expected to set desiredDistance to 0.6.
            Host.Axes["Mouse ScrollWheel"] = 1;
            Host.RunFrame();
            Assert.Equal(0.6f, orbit.desiredDistance);
            // The first argument turns yaw and the second pitch: (30, 10) gives euler angles (10,
            // 30, 0).
            orbit.RotateFromGizmo(30, 10);
            Near(new Vector3(10, 30, 0), orbit.transform.eulerAngles);

            // A camera turned left and up keeps its pose when a drag starts.
            orbit.transform.rotation = Quaternion.Euler(-20, -30, 0);
            orbit.Init();
            Drag(0, 0, 0, 10);
            // Unity reports -20 and -30 as 340 and 330, so a zero drag after Init must keep the
            // pose rather than snap it elsewhere.
            Near(new Vector3(340, 330, 0), orbit.transform.eulerAngles);
        }
    }
}

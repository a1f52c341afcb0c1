using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("Camera-Control/CameraPanZoomOrbit")]
public class CameraPanZoomOrbit : MonoBehaviour
{
    public Transform target;
    public Vector3 targetOffset;

    // defines the distance from the Target object where the Camera can go
    public float distance = 5.0f;

    public float maxDistance = 20f;
    public float minDistance = 0.6f;

    public float xSpeed = 100f;
    public float ySpeed = 100f;

    public int yMinLimit = -80;
    public int yMaxLimit = 80;

    public int zoomRate = 50;
    public float panSpeed = 0.15f;
    public float zoomDampening = 5.0f;

    private float widthRatio;
    private float heightRatio;

    private float xDeg = 0.0f;
    private float yDeg = 0.0f;
    private float currentDistance;
    public float desiredDistance;
    private Quaternion currentRotation;
    private Quaternion desiredRotation;
    private Quaternion rotation;
    private Vector3 position;

    private Vector3 initialPosition;
    private Vector3 initialTargetPosition;
    private Quaternion initialRotation;
    private Quaternion initialTargetRotation;
    private float initialDistance;

    private bool click;
    private float lastTime;

    private bool isOverUI; //Did I click on UI and not released it on top of UI --> to disable cam movement

    // Use this for initialization
    void Start()
    {
        // Init also runs from OnEnable, so every re-enable re-captures the current pose as the
        // reset pose.
        Init();
    }

    private void OnEnable()
    {
        Init();
    }

    /// <summary>
    /// Use for initialization
    /// </summary>
    public void Init()
    {
        // If there is no target, create a temporary target at 'distance' from the cameras current viewpoint
        if (!target)
        {
            // With no target, a helper object is created 'distance' units in front of the camera.
            GameObject go = new GameObject("Cam Target");
            go.transform.position = transform.position + (transform.forward * distance);
            target = go.transform;
        }

        // The inspector distance is replaced by the real camera-to-target distance.
        distance = Vector3.Distance(transform.position, target.position);
        currentDistance = desiredDistance = initialDistance = distance;

        //be sure to grab the current rotations as starting points.
        initialPosition = position = transform.position;
        initialRotation = rotation = currentRotation = desiredRotation = initialRotation = transform.rotation;
        initialTargetPosition = target.position;
        initialTargetRotation = target.rotation;

        // Seeds the orbit angles as signed angles (-180 to 180) between the world axes and the
        // camera axes: yaw around up, pitch around the camera's right.
        xDeg = Vector3.SignedAngle(Vector3.right, transform.right, Vector3.up);
        yDeg = Vector3.SignedAngle(Vector3.up, transform.up, transform.right);

        // Screen is read here, not in a field initializer, which runs in the constructor.
        widthRatio = Screen.width / 1280f;
        heightRatio = Screen.height / 1280f;
    }

    /*
     * Camera logic on LateUpdate to only update after all character movement logic has been handled.
     */
    void LateUpdate()
    {
        // A press that starts over UI sets isOverUI, which blocks orbit and pan until any button
        // is released.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                isOverUI = true;
                return;
            }
        }

        // Two left presses within 0.3 s reset the view. Presses used by gizmos, by rotating or
        // scaling, or that hit a collider are never counted.
        if (Input.GetMouseButtonDown(0))
        {
            if (transform.GetComponent<RuntimeGizmos.TransformGizmo>().IsTransforming)
                return;

            GameObject gizmoGO = GameObject.Find("SelectionGO");
            if (gizmoGO != null)
            {
                if (gizmoGO.GetComponent<Selection3DHandler>().Rotating || gizmoGO.GetComponent<Selection3DHandler>().Scaling)
                    return;
            }

            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
            {
                return;
            }

            if (!click)
            {
                click = true;
                lastTime = Time.time;
            }else
            {
                if (Time.time - lastTime < 0.3f)
                    Reset();
                click = false;
            }
        }

        // A single click older than 0.3 s expires, so a later click starts a new pair.
        if (click && Time.time - lastTime > 0.3f)
            click = false;

        // If left mouse-button is held (rotates the camera)
        if (Input.GetMouseButton(0))
        {
            if (isOverUI)
                return;

            if (transform.GetComponent<RuntimeGizmos.TransformGizmo>().IsTransforming)
                return;

            GameObject gizmoGO = GameObject.Find("SelectionGO");
            if (gizmoGO != null)
            {
                if (gizmoGO.GetComponent<Selection3DHandler>().Rotating || gizmoGO.GetComponent<Selection3DHandler>().Scaling)
                    return;
            }

            // mouse X and Y determines the amount to move around the target; a drag taken by a
            // gizmo or handle adds nothing.
            xDeg += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
            yDeg -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;

            // limit the vertical rotation so the camera cannot move past the yMinLimit and yMaxLimit
            yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);

            // set camera rotation
            desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
            currentRotation = transform.rotation;

            // Dampen the change in rotation
            rotation = Quaternion.Lerp(currentRotation, desiredRotation, Time.deltaTime * zoomDampening);

            // Rotate the transform of the camera object to the new rotation
            transform.rotation = rotation;
        }
        else if (Input.GetMouseButton(2) || Input.GetMouseButton(1))
        {
            if (isOverUI)
                return;

            // Move the camera in the direction parallel to the plane of it's view
            target.rotation = transform.rotation;
            // The target takes the camera rotation so its local right matches screen right.
            // Vertical pan moves along the camera up in world space.
            target.Translate(Vector3.right * -Input.GetAxis("Mouse X") * panSpeed);
            target.Translate(transform.up * -Input.GetAxis("Mouse Y") * panSpeed, Space.World);
        }


        //Ignore Zoom when it's on UI || Ignore Zoom when it's on SimpleFileBrowser
        if (!EventSystem.current.IsPointerOverGameObject() && GameObject.Find("SimpleFileBrowserCanvas(Clone)") == null)
            desiredDistance -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);

        // Releasing any button clears the UI lock for the next drag.
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
            isOverUI = false;

        //clamp the desiredDistance between your maxDistance and minDistance "leash" length
        desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);

        // Moves a fraction of the remaining gap each frame; at 60 fps with dampening 5, about 8%.
        // Scroll zoom scales with distance: at distance 10, scroll 0.1, dt 0.016 and rate 50, the
        // step is 0.8 units.
        currentDistance = Mathf.Lerp(currentDistance, desiredDistance, Time.deltaTime * zoomDampening);

        // calculate position based on the new currentDistance
        position = target.position - (rotation * Vector3.forward * currentDistance + targetOffset);

        // update position
        transform.position = position;
    }

    /// <summary>
    /// Unwraps by one turn, then clamps to the limits, e.g. 370 becomes 10.
    /// </summary>
    private static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }

    /// <summary>
    /// Restores the pose captured by the last Init.
    /// </summary>
    public void Reset()
    {
        transform.position = initialPosition;
        transform.rotation = initialRotation;
        target.position = initialTargetPosition;
        target.rotation = initialTargetRotation;
        currentDistance = desiredDistance = distance = initialDistance;

        position = initialPosition;
        rotation = currentRotation = desiredRotation = initialRotation;

        xDeg = Vector3.SignedAngle(Vector3.right, transform.right, Vector3.up);
        yDeg = Vector3.SignedAngle(Vector3.up, transform.up, transform.right);
    }

    /// <summary>
    /// Applies the rotation at once, without damping. xDeg and yDeg are left unchanged.
    /// </summary>
    public void RotateFromGizmo(float _xDeg, float _yDeg)
    {
        // set camera rotation
        desiredRotation = Quaternion.Euler(_yDeg, _xDeg, 0);
        currentRotation = transform.rotation;

        rotation = desiredRotation;

        // Rotate the transform of the camera object to the new rotation
        transform.rotation = rotation;
    }
}

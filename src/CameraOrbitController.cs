/*
 * Orbits a camera rig around a target while the left mouse button is held, pans the target's first
 * child while the middle button is held, and zooms by scaling the rig with the scroll wheel. The
 * rig sits at the target and turns on its Y and Z Euler angles, and after each turn its first
 * child is reset and aimed back at the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraOrbitController : MonoBehaviour
{
	public float rotateSpeed = 8f;
	public float moveSpeed = 0.5f;
	public Transform target;
	private float lastX = -2000;
	private float lastY = -2000;

	void Start()
	{
		transform.position = target.position;
		transform.eulerAngles = new Vector3(0, 0, 90);
		transform.GetChild(0).transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, 0f);

		transform.GetChild(0).transform.LookAt(target.position);
	}

	void Update()
	{
		if (Input.GetMouseButton(0))
		{
			float rotAngleH = rotateSpeed * Input.GetAxis("Mouse X");
			float rotAngleV = rotateSpeed * Input.GetAxis("Mouse Y");

			// Z stays between 0.1 and 179.9 degrees so the orbit cannot pass over a pole; a step
			// that would leave that range is dropped rather than clamped.
			if (transform.eulerAngles.z + rotAngleV <= 0.1f || transform.eulerAngles.z + rotAngleV >= 179.9f)
				rotAngleV = 0;

			transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y + rotAngleH, transform.eulerAngles.z + rotAngleV);
			transform.GetChild(0).transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, 0f);
			transform.GetChild(0).transform.LookAt(target.position);
		}
		else if (Input.GetMouseButton(2))
		{
			float moveAngleV = moveSpeed * Input.GetAxis("Mouse X");
			float moveAngleH = moveSpeed * Input.GetAxis("Mouse Y");

			// Each axis drops one component, so the pan does not depend on where the rig stands.
			Vector3 axis = transform.forward;
			axis.z = 0f;
			axis.Normalize();
			target.GetChild(0).Translate(axis * moveAngleH);

			axis = transform.right;
			axis.x = 0f;
			axis.Normalize();

			target.GetChild(0).Translate(axis * moveAngleV);
		}

		var wheel = Input.GetAxis("Mouse ScrollWheel");
		if (wheel != 0)
			transform.localScale *= (1f - wheel);
	}
}

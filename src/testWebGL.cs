/*
 * Logs a single startup message stating the component is for WebGL.
 */
using UnityEngine;

public class testWebGL : MonoBehaviour
{
	void Start()
	{
		Debug.Log("Only for WebGL");
	}
}

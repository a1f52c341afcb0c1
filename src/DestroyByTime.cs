/*
 * Logs its name on wake, then destroys itself after Utils.max_loading_time seconds.
 */
using com.pelvania.common.utils;
using UnityEngine;

public class DestroyByTime : MonoBehaviour
{
	private void Awake()
	{
		Debug.Log(gameObject.name);
		Destroy(gameObject, Utils.max_loading_time);
	}
}

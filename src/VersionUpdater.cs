/*
 * Shows the application version, prefixed with v, in this object's text.
 */
using TMPro;
using UnityEngine;

public class VersionUpdater : MonoBehaviour
{
	void Start()
	{
		GetComponent<TextMeshProUGUI>().text = "v" + Application.version;
	}
}

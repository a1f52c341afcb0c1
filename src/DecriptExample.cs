using com.pelvania.common.classes;
using UnityEngine;
using static Proyecto;

public class DecriptExample : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
		// Logs only; no decryption runs here.
		Debug.Log("finished");
	}
}

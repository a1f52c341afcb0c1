using UnityEngine;

public class DecriptExample : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
		// Logs only; no decryption runs here.
		Debug.Log("finished");
	}
}

/*
 * Loads a prefab from an asset bundle in the streaming assets folder at startup and spawns one
 * copy; a coroutine offers a second route that fetches a bundle by name through a web request and
 * spawns two assets from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundleManager : MonoBehaviour
{
	void Start()
	{
		AssetBundle assetBundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(Application.streamingAssetsPath, "myassetBundle"));
		// LoadFromFile gives null when the bundle cannot be read, so the method logs and stops
		// before calling LoadAsset.
		if (assetBundle == null)
		{
			Debug.Log("Failed to load AssetBundle!");
			return;
		}

		var prefab = assetBundle.LoadAsset<GameObject>("MyObject");
		var obj = Instantiate(prefab);
	}

	void Update()
	{

	}

	IEnumerator InstantiateObject(string assetBundleName)
	{
		string uri = "file:///" + Application.dataPath + "/AssetBundles/" + assetBundleName;

		// A CRC of 0 skips the checksum check on the fetched bundle.
		UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(uri, 0);
		yield return request.SendWebRequest();

		AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);
		GameObject loadedObject = bundle.LoadAsset<GameObject>("Cube");
		GameObject loadedImage = bundle.LoadAsset<GameObject>("Sprite");

		Instantiate(loadedObject);
		Instantiate(loadedImage);
	}
}

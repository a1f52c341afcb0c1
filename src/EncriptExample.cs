/*
 * At startup, reads the local projects and archive JSON files and encrypts each one with its own
 * key and auth value from Utils. Each result is written beside its source with a .data extension,
 * and a message is logged once both are done.
 */
using UnityEngine;

using com.pelvania.common.utils;

public class EncriptExample : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
		string encryptedText = "";

		encryptedText = Encryption.SimpleEncrypt(System.IO.File.ReadAllText(Application.persistentDataPath + "/LocalServer/projects.json"), Utils.encryption_key_projs, Utils.encryption_auth_projs);
		System.IO.File.WriteAllText(Application.persistentDataPath + "/LocalServer/projects.data", encryptedText);

		encryptedText = Encryption.SimpleEncrypt(System.IO.File.ReadAllText(Application.persistentDataPath + "/LocalServer/Archive/archive.json"), Utils.encryption_key_archive, Utils.encryption_auth_archive);
		System.IO.File.WriteAllText(Application.persistentDataPath + "/LocalServer/Archive/archive.data", encryptedText);

		Debug.Log("finished");
	}
}

/*
 * Gives every active TextMeshProUGUI under this object the assigned font, except those named
 * aclass.
 */
using TMPro;
using UnityEngine;

public class FontAssigner : MonoBehaviour
{
	public TMP_FontAsset font;

	void Start()
	{
		foreach(TextMeshProUGUI t in GetComponentsInChildren<TextMeshProUGUI>())
		{
			if (t.name != "aclass")
			{
				t.font = font;
			}
		}
	}	
}

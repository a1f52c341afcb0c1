/*
 * Loads a scene by enum or by index after activating the SceneChanger child. Indices 0 to 7 map to
 * fixed scene names in the same order as the SCENES enum.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ViewHandler : MonoBehaviour
{
	public void LoadScene(SCENES _scene)
	{
		transform.Find("SceneChanger").gameObject.SetActive(true);
		SceneManager.LoadScene(GetSceneName((int)_scene));
	}

	public void LoadScene(int _scene)
	{
		transform.Find("SceneChanger").gameObject.SetActive(true);
		SceneManager.LoadScene(GetSceneName(_scene));
	}
	
	private string GetSceneName(int _scene)
	{
		// For example, SCENES.Projects casts to 3 and yields 3 - Projects, while any index outside
		// 0 to 7 leaves the name empty and that empty name is passed on.
		string scene = "";
		switch (_scene)
		{
			case 0:
				scene = "0 - Home";
				break;
			case 1:
				scene = "1 - Viewer";
				break;
			case 2:
				scene = "2 - Inventor";
				break;
			case 3:
				scene = "3 - Projects";
				break;
			case 4:
				scene = "4 - Blackboard";
				break;
			case 5:
				scene = "5 - Multimedia";
				break;
			case 6:
				scene = "6 - Settings";
				break;
			case 7:
				scene = "7 - Printer";
				break;
		}
		return scene;
	}

	public enum SCENES { Home, Viewer, Inventor, Projects, Blackboard, Multimedia, Settings, Printer };


}

/*
 * Builds the Unity objects and stored project data that the project and viewer tests start from.
 * Go and Add create UI objects under an optional parent. Modal adds an EventSystem and then takes
 * the modal handler from the home-scene helper. Store wipes the local server and PDF folders and
 * writes the given archive and projects through Data. Saved reads the project file back through
 * decryption, so tests can compare against what was actually written.
 */
using System.IO;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tests.Projects
{
    // Scene objects and stored data as the host makes them.
    public static class Build
    {
        public static GameObject Go(string _name, GameObject _parent = null, bool _active = true)
        {
            // Created with a RectTransform because the UI components the tests add expect one.
            GameObject go = new GameObject(_name, typeof(RectTransform));
            if (_parent != null)
                go.transform.SetParent(_parent.transform, false);
            // Passing false lets a caller fill in component fields before Unity runs Awake and
            // OnEnable, which only happen once the object is activated.
            go.SetActive(_active);
            return go;
        }

        public static T Add<T>(string _name, GameObject _parent) where T : Component
        {
            return Go(_name, _parent).AddComponent<T>();
        }

        public static ModalWindowHandler Modal()
        {
            Add<EventSystem>("EventSystem", null);
            return Tests.Home.HomeServerScene.Modal();
        }

        // The text of the accept window, "" while it is hidden.
        public static string AcceptMessage(ModalWindowHandler _modal)
        {
            // An alpha of exactly 0 counts as hidden, even if the window object is active.
            if (_modal.acceptWindow.GetComponent<CanvasGroup>().alpha == 0)
                return "";
            return _modal.acceptWindow.transform.Find("Texts/message").GetComponent<TextMeshProUGUI>().text;
        }

        public static void Picture(string _path, int _width, int _height)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // The pixels of a new texture are not checked by any test; only the width and height
            // of the encoded JPG matter.
            File.WriteAllBytes(_path, new Texture2D(_width, _height).EncodeToJPG());
        }

        public static Project[] Saved()
        {
            // Decrypts with the project key and auth values and unwraps the Projects object,
            // keeping the stored order that tests index into.
            string json = Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_server + Utils.project_data), Utils.encryption_key_projs, Utils.encryption_auth_projs, 0);
            return JsonUtility.FromJson<com.pelvania.common.server.Projects>(json).projects;
        }

        // Starts from no stored files but the given archive and projects.
        public static void Store(Archive _archive, params Project[] _projects)
        {
            // Both trees go so that files left by an earlier test cannot be seen by the next one.
            foreach (string dir in new[] { Utils.local_server, Utils.pdf_path })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            Directory.CreateDirectory(Utils.pdf_path);
            // The archive and projects are placed in Data first because the two Save calls take no
            // arguments.
            Data.Archive = _archive;
            Data.AllProjects = new com.pelvania.common.server.Projects { projects = _projects };
            Data.SaveArchive();
            Data.SaveProjects();
        }
    }
}

/*
 * Sets up a blackboard scene for the content-adding tests and supplies helpers that the other test
 * files reuse. The constructor deletes the local media folders and resets the shared Data state to
 * an empty archive, a new scene and the concept content type. It then builds the modal, the 3D
 * view with its four markers and the element loader, and runs one frame so they start. Loader
 * results collect in Loaded and Failed through the loader's events. File, Picture and Pick prepare
 * what a user would choose, and Last reads the newest archive entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.pelvania.blackboard;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using Tests.Projects;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Blackboard
{
    // Scene "4 - Blackboard" for adding content: four markers (the first _markers shown), an empty archive.
    public class Board
    {
        public readonly ModalWindowHandler Modal;
        public readonly View3DHandler View3D;
        public readonly ElementLoader Loader;
        /// <summary>
        /// Filled by the loader's loaded event in the order reported; Failed gets whatever int the
        /// failure event passes.
        /// </summary>
        public readonly List<GameObject> Loaded = new List<GameObject>();
        public readonly List<int> Failed = new List<int>();
        // Where the user's files are picked from.
        public readonly string Source = Path.GetTempPath() + "board/";

        public Board(int _markers = 1)
        {
            Host.Reset();
            // Folders left by an earlier test are deleted recursively so no old media is found;
            // the existence check avoids the exception Directory.Delete throws for a missing path.
            foreach (string dir in new[] { Utils.local_server, Utils.audio_path, MultimediaHelper.PicturesPath, MultimediaHelper.VideosPath })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            Directory.CreateDirectory(Source);
            Data.Archive = new Archive { items = new ArchiveContent[0] };
            Data.CurrentScene = new Scene();
            Data.CurrentContentType = Data.ContentType.concept;

            Modal = Build.Modal();
            Modal.gameObject.AddComponent<Canvas>();
            Build.Go("View").AddComponent<Canvas>();
            MainCamera();
            View3D = Build.Add<View3DHandler>("Board", null);
            View3D.markers = new List<Transform>();
            // All four markers exist whatever _markers is, and only the first _markers are active,
            // so a value above 4 shows all four and 0 shows none.
            for (int i = 0; i < 4; i++)
                View3D.markers.Add(Build.Go("Marker" + i, View3D.gameObject, i < _markers).transform);
            Loader = Build.Add<ElementLoader>("Loader", null);
            Loader.view3DHandler = View3D;
            // The model root hangs under a CaptureCamera object created inactive.
            Loader.modelRoot = Build.Go("ModelRoot", Build.Go("CaptureCamera", null, false)).transform;
            Loader.onElementLoaded.AddListener(Loaded.Add);
            Loader.onElementFailed.AddListener(Failed.Add);
            Host.RunFrame();
        }

        public static Camera MainCamera()
        {
            GameObject go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        // A ButtonsHandler on the inactive _go, its button lists empty.
        public static ButtonsHandler Buttons(GameObject _go)
        {
            ButtonsHandler handler = _go.AddComponent<ButtonsHandler>();
            // Each public field gets a fresh empty list, so tests fill only the lists they need;
            // SetValue throws if a public field cannot hold a List<Button>.
            foreach (var field in typeof(ButtonsHandler).GetFields())
                field.SetValue(handler, new List<Button>());
            return handler;
        }

        // A button that turns black while pressed.
        public static Button Tool(string _name, GameObject _parent)
        {
            Button button = Build.Add<Button>(_name, _parent);
            button.colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.black, selectedColor = Color.white };
            return button;
        }

        public string File(string _name, byte[] _data = null)
        {
            // Without data a one-byte file is written, so the file exists and is not empty; an
            // existing file of the same name is overwritten.
            System.IO.File.WriteAllBytes(Source + _name, _data ?? new byte[1]);
            return Source + _name;
        }

        /// <summary>
        /// A 4 by 2 texture encoded as PNG gives a real image file to pick.
        /// </summary>
        public string Picture(string _name) => File(_name, new Texture2D(4, 2).EncodeToPNG());

        // The user's next pick in a browser, gallery or picker; "" cancels.
        public static void Pick(string _path) => Console.SetIn(new StringReader(_path + "\n"));

        /// <summary>
        /// Throws when the archive is empty, because the index is then -1.
        /// </summary>
        public ArchiveContent Last => Data.Archive.items[Data.Archive.items.Length - 1];

        public string AcceptMessage() => Build.AcceptMessage(Modal);
    }
}

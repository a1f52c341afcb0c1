using System;
using System.Collections.Generic;
using System.IO;
using com.pelvania.blackboard;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using Tests.Projects;
using UnityEngine;

namespace Tests.Blackboard
{
    /// <summary>
    /// The host's part of scene "4 - Blackboard" for adding content: the board with its four
    /// marker slots (the first _markers shown), the loader, the cameras, and an empty archive.
    /// </summary>
    public class Board
    {
        public readonly ModalWindowHandler Modal;
        public readonly View3DHandler View3D;
        public readonly ElementLoader Loader;
        public readonly List<GameObject> Loaded = new List<GameObject>();
        public readonly List<int> Failed = new List<int>();
        // Where the user's files are picked from.
        public readonly string Source = Path.Combine(Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N")) + "/";

        public Board(int _markers = 1)
        {
            Host.Reset();
            foreach (string dir in new[] { Utils.local_server, Utils.audio_path, MultimediaHelper.PicturesPath, MultimediaHelper.VideosPath })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            Directory.CreateDirectory(Source);
            Data.Archive = new Archive { items = new ArchiveContent[0] };
            Data.CurrentScene = new Scene { type = 0 };
            Data.CurrentContentType = Data.ContentType.concept;

            Modal = Build.Modal();
            Modal.gameObject.AddComponent<Canvas>();
            Build.Go("View").AddComponent<Canvas>();
            MainCamera();
            View3D = Build.Add<View3DHandler>("Board", null);
            View3D.markers = new List<Transform>();
            for (int i = 0; i < 4; i++)
                View3D.markers.Add(Build.Go("Marker" + i, View3D.gameObject, i < _markers).transform);
            Loader = Build.Add<ElementLoader>("Loader", null);
            Loader.view3DHandler = View3D;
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

        // A file in the user's folder.
        public string File(string _name, byte[] _data)
        {
            System.IO.File.WriteAllBytes(Source + _name, _data);
            return Source + _name;
        }

        public string Picture(string _name) => File(_name, new Texture2D(4, 2).EncodeToPNG());

        // The user's next pick in a browser, gallery or picker; "" cancels.
        public static void Pick(string _path) => Console.SetIn(new StringReader(_path + "\n"));

        // The archive item stored last, with its file.
        public ArchiveContent Last => Data.Archive.items[Data.Archive.items.Length - 1];

        public string Accept() => Build.Accept(Modal);
    }
}

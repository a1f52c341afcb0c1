/*
 * Defines the serializable data tree that JsonUtility reads and writes for projects, the media
 * archive and a demo model catalog, plus two helpers built on it. Projects holds Project entries,
 * each Project holds Scenes, each Scene holds Concepts, and each Concept keeps two Contents
 * groups, far and close, with one array per media kind. Every media entry derives from Content and
 * carries position, rotation and scale. Archive lists ArchiveContent entries, and model contents
 * are matched to them by id elsewhere. Demo3DModelHandler downloads the demo catalog's thumbnails
 * at start and, on request, a zip it hands to the project importer; JsonHelper lets JsonUtility
 * handle bare arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using com.pelvania.common.utils;
using com.pelvania.common.localization;
using com.pelvania.inventor;

namespace com.pelvania.common.server
{
    [System.Serializable]
    public class Projects
    {
        /// <summary>
        /// Left null by the constructor when there are no projects; HMainHandler checks for both
        /// null and zero length before walking it.
        /// </summary>
        public Project[] projects;

        public Projects()
        {
            this.projects = null;
        }
    }

    [System.Serializable]
    public class Project
    {
        public int id;
        public string name;
        public int type;
        public bool editable;
        public int thumbnail;
        public string[] tags;
        public Scene[] scenes;

        public Project()
        {
            id = -1;
            name = "";
            type = -1;
            scenes = null;
            editable = true;
            thumbnail = -1;
            tags = null;
        }
    }

    [System.Serializable]
    public class Scene
    {
        public int id;
        public int type;             // 2D/3D
        public int bgType;
        public Color32 bgColor;
        public int bgId;
        public Concept[] concepts;

        public Scene()
        {
            id = -1;
            type = -1;
            bgType = 1;
            // The default background is an opaque dark blue, with alpha 255.
            bgColor = new Color32(0, 35, 53, 255);
            bgId = -1;
            concepts = null;
        }
    }

    [System.Serializable]
    public class Concept
    {
        public int id;
        /// <summary>
        /// Each Concept holds two separate groups of media, far and close, and HMainHandler's
        /// version corrections apply the same changes to both groups.
        /// </summary>
        public Contents farContents;
        public Contents closeContents;

        public Concept()
        {
            id = -1;
            // Both groups start as new Contents objects whose arrays are null, so a fresh Concept
            // never has null groups but does have null arrays inside them.
            farContents = new Contents();
            closeContents = new Contents();
        }
    }

    [System.Serializable]
    public class Contents
    {
        /// <summary>
        /// One array per media kind; each stays null until content is added or loaded.
        /// </summary>
        public ImageContent[] imageContents;
        public GifContent[] gifContents;
        public AudioContent[] audioContents;
        public VideoContent[] videoContents;
        public ModelContent[] modelContents;
        public TextContent[] textContents;

        public Contents()
        {
            imageContents = null;
            gifContents = null;
            audioContents = null;
            videoContents = null;
            modelContents = null;
            textContents = null;
        }
    }

    /// <summary>
    /// Base transform and display data for scene contents. It is marked Serializable like its
    /// subclasses, since JsonUtility writes a base class's fields only when it is marked too.
    /// </summary>
    [System.Serializable]
    public class Content
    {
        public int id;
        public float x;
        public float y;
        public float z;
        public float rx;
        public float ry;
        public float rz;
        public float sx;
        public float sy;
        public float sz;
        public int interaction;
        public int order;
        public bool visible;

        /// <summary>
        /// id keeps its default of 0 here. Scale starts at 1 on every axis, so an untouched item is
        /// unscaled, and order starts at -1.
        /// </summary>
        public Content()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
            rx = 0.0f;
            ry = 0.0f;
            rz = 0.0f;
            sx = 1.0f;
            sy = 1.0f;
            sz = 1.0f;

            interaction = 0;
            order = -1;
            visible = true;
        }
    }

    [System.Serializable]
    public class ImageContent : Content
    {
        public ImageContent()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
            rx = 0.0f;
            ry = 0.0f;
            rz = 0.0f;
            sx = 1.0f;
            sy = 1.0f;
            sz = 1.0f;

            interaction = 0;
            order = -1;
            visible = true;
        }
    }

    [System.Serializable]
    public class GifContent : Content
    {
        /// <summary>
        /// Playback frames per second, 10 by default.
        /// </summary>
        public int fps;

        public GifContent()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
            rx = 0.0f;
            ry = 0.0f;
            rz = 0.0f;
            sx = 1.0f;
            sy = 1.0f;
            sz = 1.0f;
            fps = 10;

            interaction = 0;
            order = -1;
            visible = true;
        }
    }

    [System.Serializable]
    public class AudioContent : Content
    {
        /// <summary>
        /// Playback does not repeat unless this is set.
        /// </summary>
        public bool loop;

        public AudioContent()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
            rx = 0.0f;
            ry = 0.0f;
            rz = 0.0f;
            sx = 1.0f;
            sy = 1.0f;
            sz = 1.0f;
            loop = false;

            interaction = 0;
            order = -1;
            visible = true;
        }
    }

    [System.Serializable]
    public class VideoContent : Content
    {
        public bool loop;

        public VideoContent()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
            rx = 0.0f;
            ry = 0.0f;
            rz = 0.0f;
            sx = 1.0f;
            sy = 1.0f;
            sz = 1.0f;
            loop = false;

            interaction = 0;
            order = -1;
            visible = true;
        }
    }

    [System.Serializable]
    public class ModelContent : Content
    {
        public ModelContent()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
            rx = 0.0f;
            ry = 0.0f;
            rz = 0.0f;
            sx = 1.0f;
            sy = 1.0f;
            sz = 1.0f;

            interaction = 0;
            order = -1;
            visible = true;
        }
    }

    [System.Serializable]
    public class TextContent : Content
    {
        public string text;
        public string font;
        public float size;
        public int style;       // FONT STYLE
        public int align;       // OVERFLOW
        /// <summary>
        /// Stored as a float Color, unlike Scene.bgColor, which is a byte-based Color32.
        /// </summary>
        public Color color;

        public TextContent()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
            rx = 0.0f;
            ry = 0.0f;
            rz = 0.0f;
            sx = 1.0f;
            sy = 1.0f;
            sz = 1.0f;
            text = "";
            font = "";
            size = 10f;
            style = 0;
            align = 0;
            color = Color.black;

            interaction = 0;
            order = -1;
            visible = true;
        }
    }

    [System.Serializable]
    public class Archive
    {
        /// <summary>
        /// Arrays cannot grow, so HMainHandler copies these items into a List to append an entry
        /// and then writes a new array back here.
        /// </summary>
        public ArchiveContent[] items;
    }

    [System.Serializable]
    public class ArchiveContent
    {
        public int id;
        /// <summary>
        /// A plain category string, for example "project" for the thumbnail entry HMainHandler
        /// adds. The extension is stored without a dot, such as "jpg", "gltf" or "glb".
        /// </summary>
        public string type;
        public string name;
        public string extension;
        public string thumbnail;

        /// <summary>
        /// Object initializers, such as the one in HMainHandler, start from these values: -1 for id
        /// and empty strings elsewhere.
        /// </summary>
        public ArchiveContent()
        {
            id = -1;
            type = "";
            name = "";
            extension = "";
            thumbnail = "";
        }

        public ArchiveContent(int p_id, string p_type, string p_name, string p_extension, string p_thumbnail)
        {
            id = p_id;
            type = p_type;
            name = p_name;
            extension = p_extension;
            thumbnail = p_thumbnail;
        }
    }

    // **** DEMO GLTF MANAGER
    public class Demo3DModelHandler : Singleton<Demo3DModelHandler>
    {
        public bool Done { get; set; }
        /// <summary>
        /// Names and Thumbnails are filled together, so index i in one list matches index i in the
        /// other.
        /// </summary>
        public List<string> Names { get; set; }
        public List<Texture2D> Thumbnails { get; set; }

        // Start is called before the first frame update
        IEnumerator Start()
        {
            // Both lists are created before the download starts, so they already exist, possibly
            // empty, while thumbnails are still arriving.
            Names = new List<string>();
            Thumbnails = new List<Texture2D>();
            yield return StartCoroutine(DownloadDemoModelThumbnails());
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Shows a downloading message, waits one frame, then fetches &lt;name&gt;.zip from
        /// demo3D_server. On failure it logs the error and calls back with 0. Otherwise it saves
        /// the bytes as shared.zip under local_path and lets ProjectsImporter.ImportArchiveFiles
        /// report the final result through the same callback.
        /// </summary>
        public IEnumerator DownloadSelectedZip(string _name, Action <int> callback)
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_downloading_archive"));
            yield return null;
            string zip = _name + ".zip";

            using (UnityWebRequest uwr = UnityWebRequest.Get(Utils.demo3D_server + zip))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError(uwr.error);
                    callback(0);
                    yield break;
                }

                // The fixed name shared.zip is overwritten on every download, and the import
                // starts only after the file is fully written.
                File.WriteAllBytes(Utils.local_path + "shared.zip", uwr.downloadHandler.data);
                // StartCoroutine returns at once, so this coroutine and its request finish while
                // the import keeps running; the callback fires whenever the import reports.
                StartCoroutine(ProjectsImporter.Instance.ImportArchiveFiles((ok) => { callback(ok); }));
            }
        }

        /// <summary>
        /// Reads the catalog list as an Archive, then requests &lt;name&gt;.png for each item in
        /// order. The first failed thumbnail ends the whole loop, so only items before it appear in
        /// Names and Thumbnails. A failed list request leaves both lists empty.
        /// </summary>
        IEnumerator DownloadDemoModelThumbnails()
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(Utils.demo3D_list))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError(uwr.error);
                    yield break;
                }

                // JSON
                Archive archive = JsonUtility.FromJson<Archive>(uwr.downloadHandler.text);
                // Requests run one at a time, and each waits for the previous one to finish.
                foreach (ArchiveContent ac in archive.items)
                {
                    using (UnityWebRequest uwr2 = UnityWebRequestTexture.GetTexture(Utils.demo3D_server + ac.name + ".png"))
                    {
                        yield return uwr2.SendWebRequest();

                        if (uwr2.error != null)
                        {
                            Debug.LogError(uwr2.error);
                            yield break;
                        }

                        Names.Add(ac.name);
                        Thumbnails.Add(DownloadHandlerTexture.GetContent(uwr2));
                    }
                }
            }
        }
    }

    /// <summary>
    /// JsonUtility cannot parse or write a bare top-level array, so arrays travel inside a Wrapper
    /// object under the key Items. FromJson expects text like {"Items":[...]}, and both ToJson
    /// overloads produce that shape.
    /// </summary>
    public static class JsonHelper
    {
        public static T[] FromJson<T>(string json)
        {
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
            return wrapper.Items;
        }

        public static string ToJson<T>(T[] array)
        {
            Wrapper<T> wrapper = new Wrapper<T>();
            wrapper.Items = array;
            return JsonUtility.ToJson(wrapper);
        }

        /// <summary>
        /// Same as the overload above, with optional indented output.
        /// </summary>
        public static string ToJson<T>(T[] array, bool prettyPrint)
        {
            Wrapper<T> wrapper = new Wrapper<T>();
            wrapper.Items = array;
            return JsonUtility.ToJson(wrapper, prettyPrint);
        }

        [Serializable]
        private class Wrapper<T>
        {
            public T[] Items;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using com.pelvania.common.server;

namespace com.pelvania.common.utils
{
    // Stores files in the local archive and finds them again. One folder layout under
    // Utils.local_server_archive (LocalServer/Archive/), used by every screen:
    //   archive.data                  the archive list, encrypted (Data.SaveArchive)
    //   projects/<name>.<ext>         project pictures (type "project", their own thumbnails)
    //   scenes/Scene<id>.jpg          scene pictures (type "scene"; the scene id is the archive id)
    //   concepts/<name>.<ext>         marker images (type "concept")
    //   images/<name>.<ext>           images and GIFs (type "image")
    //   audios/<name>.<ext>           (type "audio")
    //   videos/<name>.<ext>           (type "video")
    //   models/<ext>/<name>.<ext>     3D models by extension, .glb under models/gltf/ (type "model")
    //   <folder>/thumbnails/<file>    an item's preview, named by its thumbnail field
    // An item's file is <folder><name>.<extension> (extension lower case, no dot); an item
    // without a thumbnail is shown by its own file, an audio item by Utils.audio_thumbnail.
    public static class FilesHelper
    {
        private const string ThumbnailsFolder = "thumbnails/";

        /// <summary>
        /// Copies _path into the folder of Data.CurrentContentType (a counter is added to a taken
        /// name) and adds it to the archive. _thumbName is the preview picture to keep with it,
        /// a path or a file in Utils.local_path, as ExtractFirstFrame hands it on; "" for none.
        /// </summary>
        public static Data.ContentInfo SaveFileToServer(string _path, string _thumbName = "")
        {
            Data.ContentInfo ci;
            ci.id = -1;
            ci.path = "";
            try
            {
                _path = _path.Replace("\\", "/");
                string extension = Path.GetExtension(_path).TrimStart('.').ToLower();
                string folder = GetFolder(Data.CurrentContentType, extension);
                Directory.CreateDirectory(folder);

                string thumbnail = "";
                if (!string.IsNullOrEmpty(_thumbName))
                {
                    string thumbPath = Path.IsPathRooted(_thumbName) ? _thumbName : Utils.local_path + _thumbName;
                    thumbnail = CopyFree(thumbPath, folder + ThumbnailsFolder);
                }
                string fileName = CopyFree(_path, folder);

                ci.id = AddToArchive(Path.GetFileNameWithoutExtension(fileName), extension, thumbnail);
                ci.path = folder + fileName;
            }
            catch (Exception _error)
            {
                Debug.LogError(_error.Message);
            }
            return ci;
        }

        /// <summary>
        /// Adds a file already in its archive folder to the archive as Data.CurrentContentType;
        /// returns its new id, or -1 on failure.
        /// </summary>
        public static int SaveFileToArchive(string _path)
        {
            try
            {
                if (!File.Exists(_path))
                    throw new FileNotFoundException("File not found: " + _path);

                return AddToArchive(Path.GetFileNameWithoutExtension(_path), Path.GetExtension(_path).TrimStart('.').ToLower(), "");
            }
            catch (Exception _error)
            {
                Debug.LogError(_error.Message);
                return -1;
            }
        }

        /// <summary>
        /// Copies the picture at _path into the folder of Data.CurrentContentType under a free
        /// name, e.g. a project picture into projects/; returns the file name.
        /// </summary>
        public static string GetThumbnail(string _path)
        {
            string extension = Path.GetExtension(_path).TrimStart('.').ToLower();
            return CopyFree(_path, GetFolder(Data.CurrentContentType, extension));
        }

        /// <summary>
        /// The kind of a board element from its name's extension: "image", "gif", "audio",
        /// "video", "model", or "text" for a name starting with "text"; "" otherwise.
        /// </summary>
        public static string GetType(string _name)
        {
            switch (Path.GetExtension(_name).TrimStart('.').ToLower())
            {
                case "png": case "jpg": case "jpeg": return "image";
                case "gif": return "gif";
                case "mp3": case "wav": case "ogg": return "audio";
                case "mp4": return "video";
                case "zip": case "glb": case "gltf": case "obj": case "stl": case "fbx": case "3mf": case "ply": return "model";
            }
            return _name.ToLower().StartsWith("text") ? "text" : "";
        }

        /// <summary>
        /// The picture that shows an archive item: its thumbnail, or the file itself (a sound is no
        /// picture: audio items get the bundled placeholder).
        /// </summary>
        public static string GetThumbnailURL(ArchiveContent _content)
        {
            if (string.IsNullOrEmpty(_content.thumbnail))
                return _content.type == "audio" ? Utils.audio_thumbnail : GetContentURL(_content);
            return GetFolder(_content) + ThumbnailsFolder + _content.thumbnail;
        }

        /// <summary>
        /// The path of an archive item's file.
        /// </summary>
        public static string GetContentURL(ArchiveContent _content)
        {
            return GetFolder(_content) + _content.name + "." + _content.extension;
        }

        /// <summary>
        /// The path of a scene's picture, or "" when it has none.
        /// </summary>
        public static string GetSceneURL(Scene _scene)
        {
            string path = Utils.local_server_archive + "scenes/Scene" + _scene.id + ".jpg";
            return File.Exists(path) ? path : "";
        }

        /// <summary>
        /// The path of the picture with archive id _thumbnailId, or "" when there is none.
        /// </summary>
        public static string GetProjectURL(int _thumbnailId)
        {
            if (Data.Archive == null || Data.Archive.items == null)
                return "";
            foreach (ArchiveContent item in Data.Archive.items)
            {
                if (item.id == _thumbnailId)
                {
                    string path = GetContentURL(item);
                    return File.Exists(path) ? path : "";
                }
            }
            return "";
        }

        #region Private Methods

        private static string GetFolder(ArchiveContent _content)
        {
            Enum.TryParse(_content.type, out Data.ContentType type);
            return GetFolder(type, _content.extension.ToLower());
        }

        private static string GetFolder(Data.ContentType _type, string _extension)
        {
            switch (_type)
            {
                case Data.ContentType.model:
                    return Utils.local_server_archive + "models/" + (_extension == "glb" ? "gltf" : _extension) + "/";
                default:
                    return Utils.local_server_archive + _type + "s/";
            }
        }

        /// <summary>
        /// Copies _path into _folder, adding 1, 2... to the name when it is taken; returns the
        /// new file name.
        /// </summary>
        private static string CopyFree(string _path, string _folder)
        {
            Directory.CreateDirectory(_folder);
            string name = Path.GetFileNameWithoutExtension(_path);
            string extension = Path.GetExtension(_path).ToLower();
            string fileName = name + extension;
            int counter = 1;
            while (File.Exists(_folder + fileName))
            {
                fileName = name + counter + extension;
                counter++;
            }
            File.Copy(_path, _folder + fileName);
            return fileName;
        }

        /// <summary>
        /// Adds a Data.CurrentContentType item with the next id to the archive and saves it;
        /// returns the id.
        /// </summary>
        private static int AddToArchive(string _name, string _extension, string _thumbnail)
        {
            ArchiveContent item = new ArchiveContent(Data.NextArchiveContentID, Data.CurrentContentType.ToString(), _name, _extension, _thumbnail);
            if (Data.Archive == null)
                Data.Archive = new Archive();
            List<ArchiveContent> items = new List<ArchiveContent>(Data.Archive.items ?? new ArchiveContent[0]);
            items.Add(item);
            Data.Archive.items = items.ToArray();
            Data.SaveArchive();
            return item.id;
        }

        #endregion
    }
}

using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using com.pelvania.common.utils;

namespace com.pelvania.inventor
{
    /// <summary>
    /// Imports a shared zip (Utils.local_path + "shared.zip") into the archive.
    /// </summary>
    // The zip's layout is the archive folder's (see FilesHelper):
    //   <folder>/<name>.<ext>                 a content file; <folder> is concepts, images, audios,
    //                                         videos, projects or models/<any>; one file a model
    //   <folder>/thumbnails/<name>.<any ext>  optional preview of the file of that name
    // Each content file gets a new archive id and is copied into its archive folder (a counter is
    // added to a taken name); other entries are skipped.
    public class ProjectsImporter : Singleton<ProjectsImporter>
    {
        /// <summary>
        /// Calls back 1 when the zip was imported and the archive saved, 0 on failure; the zip
        /// is deleted and the message window closed either way.
        /// </summary>
        public IEnumerator ImportArchiveFiles(Action<int> _onDone)
        {
            yield return null;
            string zip = Utils.local_path + "shared.zip";
            string folder = Utils.local_path + "shared/";
            int result = 0;
            try
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                ZipFile.ExtractToDirectory(zip, folder);
                Import(folder);
                result = 1;
            }
            catch (Exception _error)
            {
                Debug.LogError(_error.Message);
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                if (File.Exists(zip))
                    File.Delete(zip);
            }
            // The import has ended: the caller's message window closes.
            ModalWindowHandler.Instance.Finished = true;
            _onDone(result);
        }

        private void Import(string _folder)
        {
            Data.ContentType previous = Data.CurrentContentType;
            int imported = 0;
            foreach (string file in Directory.GetFiles(_folder, "*", SearchOption.AllDirectories))
            {
                string[] parts = Path.GetRelativePath(_folder, file).Replace("\\", "/").Split('/');
                string typeName = parts[0].TrimEnd('s');
                if (Array.IndexOf(parts, "thumbnails") >= 0 || Array.IndexOf(Enum.GetNames(typeof(Data.ContentType)), typeName) < 0)
                    continue;
                Data.ContentType type = Enum.Parse<Data.ContentType>(typeName);
                // Scenes belong to projects, and a model's companion files (.bin, textures) are not items.
                if (type == Data.ContentType.scene || type == Data.ContentType.text || (type == Data.ContentType.model && FilesHelper.GetType(file) != "model"))
                    continue;

                // The preview of "car.obj" is thumbnails/car.* beside it.
                string thumbnails = Path.Combine(Path.GetDirectoryName(file), "thumbnails");
                string[] thumbs = Directory.Exists(thumbnails) ? Directory.GetFiles(thumbnails, Path.GetFileNameWithoutExtension(file) + ".*") : new string[0];

                Data.CurrentContentType = type;
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(file, thumbs.Length > 0 ? thumbs[0] : "");
                if (ci.id == -1)
                    throw new IOException("Cannot import " + parts[parts.Length - 1]);
                imported++;
            }
            Data.CurrentContentType = previous;
            if (imported == 0)
                throw new InvalidDataException("Nothing to import in the shared zip");
        }
    }
}

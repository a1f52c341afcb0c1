using System.Collections.Generic;
using System.IO;
using UnityEngine;
using com.pelvania.common.server;
using com.pelvania.common.banners;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// The app's loaded data, shared by every screen: the projects, the archive of media and the
    /// banners, with what the user is working on now.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// A file stored in the archive: its archive id and its path; id -1 or path "" when
        /// storing failed.
        /// </summary>
        public struct ContentInfo
        {
            public int id;
            public string path;
        }

        // Archive content types, named as ArchiveContent.type stores them. The blackboard's
        // selection buttons (concept, image, audio, video, model, text) map to 1..6 in order.
        public enum ContentType { concept = 1, image, audio, video, model, text, project, scene }

        // Scene templates, as Scene.type stores them.
        public enum SceneType { Simple, Camera, Interaction2, Interaction3, Interaction4, Surface }

        // Set by the screen that opens a project (a new one has id -1).
        public static Project CurrentProject { get; set; }
        public static Scene CurrentScene { get; set; }
        public static ContentType CurrentContentType { get; set; }

        public static Projects AllProjects { get; set; }
        public static Archive Archive { get; set; }
        public static Banners Banners { get; set; }

        // Paths of the last picture taken and the last video recorded.
        public static string LastScreenshot { get; set; }
        public static string LastVideo { get; set; }

        // The archive's items by type, in archive order (FillArchiveLists).
        public static List<ArchiveContent> ArchiveConcepts { get; private set; } = new List<ArchiveContent>();
        public static List<ArchiveContent> ArchiveImages { get; private set; } = new List<ArchiveContent>();
        public static List<ArchiveContent> ArchiveAudios { get; private set; } = new List<ArchiveContent>();
        public static List<ArchiveContent> ArchiveVideos { get; private set; } = new List<ArchiveContent>();
        public static List<ArchiveContent> ArchiveModels { get; private set; } = new List<ArchiveContent>();

        /// <summary>
        /// One more than the highest archive id (0 for an empty archive).
        /// </summary>
        public static int NextArchiveContentID
        {
            get
            {
                int next = 0;
                if (Archive != null && Archive.items != null)
                {
                    foreach (ArchiveContent item in Archive.items)
                    {
                        if (item.id >= next)
                            next = item.id + 1;
                    }
                }
                return next;
            }
        }

        /// <summary>
        /// One more than the highest project id (0 when there are none).
        /// </summary>
        public static int NextProjectID
        {
            get
            {
                int next = 0;
                if (AllProjects != null && AllProjects.projects != null)
                {
                    foreach (Project project in AllProjects.projects)
                    {
                        if (project.id >= next)
                            next = project.id + 1;
                    }
                }
                return next;
            }
        }

        /// <summary>
        /// Writes the archive, encrypted, to Archive/archive.data and refreshes the type lists.
        /// </summary>
        public static void SaveArchive()
        {
            Directory.CreateDirectory(Utils.local_server_archive);
            string json = JsonUtility.ToJson(Archive);
            File.WriteAllText(Utils.local_server_archive + Utils.archive_data, Encryption.SimpleEncrypt(json, Utils.encryption_key_archive, Utils.encryption_auth_archive));
            FillArchiveLists();
        }

        /// <summary>
        /// Writes the projects, encrypted, to LocalServer/projects.data.
        /// </summary>
        public static void SaveProjects()
        {
            Directory.CreateDirectory(Utils.local_server);
            string json = JsonUtility.ToJson(AllProjects);
            File.WriteAllText(Utils.local_server + Utils.project_data, Encryption.SimpleEncrypt(json, Utils.encryption_key_projs, Utils.encryption_auth_projs));
        }

        /// <summary>
        /// Writes the banners, plain, to Banners/banners.json.
        /// </summary>
        public static void SaveBanners()
        {
            Directory.CreateDirectory(Utils.banners_path);
            File.WriteAllText(Utils.banners_path + Utils.banners_json, JsonUtility.ToJson(Banners));
        }

        /// <summary>
        /// Sorts the archive's items into the lists of their types.
        /// </summary>
        public static void FillArchiveLists()
        {
            ArchiveConcepts = new List<ArchiveContent>();
            ArchiveImages = new List<ArchiveContent>();
            ArchiveAudios = new List<ArchiveContent>();
            ArchiveVideos = new List<ArchiveContent>();
            ArchiveModels = new List<ArchiveContent>();
            if (Archive == null || Archive.items == null)
                return;

            foreach (ArchiveContent item in Archive.items)
            {
                switch (item.type)
                {
                    case nameof(ContentType.concept): ArchiveConcepts.Add(item); break;
                    case nameof(ContentType.image): ArchiveImages.Add(item); break;
                    case nameof(ContentType.audio): ArchiveAudios.Add(item); break;
                    case nameof(ContentType.video): ArchiveVideos.Add(item); break;
                    case nameof(ContentType.model): ArchiveModels.Add(item); break;
                }
            }
        }
    }
}

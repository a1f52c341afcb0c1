/*
 * Drives the home screen's startup and its buttons. Start runs a fixed sequence: an online version
 * check, then either unpacking the bundled local server on first run or encrypting leftover plain
 * JSON files. It then loads the encrypted archive and project data into Data when they are not
 * already loaded, refreshes the banners, and applies a one-time set of corrections to stored
 * projects. The public methods are button handlers that open web pages, quit, or, after
 * confirmation, ask the server to release the activation code stored on this device.
 * CopyFromStreamingAssets is the shared helper that copies bundled files, through a web request
 * when the path is a URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;
using com.pelvania.common.utils;
using com.pelvania.common.server;
using com.pelvania.common.banners;
using com.pelvania.common.localization;
using com.pelvania.inventor;

namespace com.pelvania.home
{
    public class HMainHandler : MainHandler
    {
        /// <summary>
        /// Set in the Inspector; used to load banners and, after a successful code release, to
        /// reset the login UI.
        /// </summary>
        public HViewHandler viewer;

        // Start is called before the first frame update
        IEnumerator Start()
        {
            // A failed or unreachable check only logs an error, so startup continues offline.
            yield return StartCoroutine(CheckForUpdates());

            // A missing local server folder means a first run, so the bundled copy is unpacked
            // before anything is read from it.
            if (!Directory.Exists(Utils.local_server))
            {
                yield return StartCoroutine(DownloadServer());
            }
            else
            {
                // IF JSON ARCHIVE OR PROJECTS EXIST, ENCRYPT THEM (OLD VERSIONS)
                EncodeJsonFiles();
            }

            // Each load runs only when Data does not already hold that data, and the archive loads
            // first; CorrectionsFromPreviousVersions later uses both.
            if (Data.Archive == null) yield return StartCoroutine(InitializeArchive());
            if (Data.AllProjects == null) yield return StartCoroutine(InitializeServer());

            // Banners come after the local server, whose unpacking deletes the folders beside it.
            yield return StartCoroutine(UpdateBanners());
            // Called only after UpdateBanners, so the viewer reads the newest images stored on
            // disk.
            viewer.LoadBanners();
            
            // The stored pref is 4 once all corrections have run; any other value, including the
            // default 0, runs them.
            if (PlayerPrefs.GetFloat(Prefs.PPrefs_AppVersion4, 0) != 4)
            {
                yield return StartCoroutine(CorrectionsFromPreviousVersions());
            }
        }

        public void Exit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Opens one of six fixed links by button index, 0 to 5; any other index does nothing.
        /// </summary>
        public void OpenLink(int _option)
        {
            switch (_option)
            {
                case 0: Application.OpenURL("https://www.facebook.com/exampleoutreach/"); break;
                case 1: Application.OpenURL(""); break;
                case 2: Application.OpenURL("https://twitter.com/exampleoutreach"); break;
                case 3: Application.OpenURL("https://www.instagram.com/exampleoutreach/"); break;
                case 4: Application.OpenURL(""); break;
                case 5: Application.OpenURL("mailto:contact@outreach.example"); break;
            }
        }

        /// <summary>
        /// Indexes 0 to 2 open their pages; other values do nothing.
        /// </summary>
        public void OnBannerClicked(int _banner)
        {
            switch (_banner)
            {
                // aclass oficial website
                case 0: Application.OpenURL("http://www.studio.example/arapp/beta/index.php"); break;
                case 1: Application.OpenURL("http://arapp.example/tutorials.html"); break;
                // resources
                case 2: Application.OpenURL("http://www.studio.example/arapp/resources.html"); break;
            }
        }

        public void OnInAppsClicked()
        {
            ContactUs();
        }

        public void OnLogoClick()
        {
            Application.OpenURL("https://outreach.example");
        }

        public void OnAClassLogoClick()
        {
            Application.OpenURL("http://arapp-education.example/");
        }
        

        public void ContactUs()
        {
            Application.OpenURL("https://outreach.example/contact/");
        }

        /// <summary>
        /// Asks for confirmation first. Only the OK action starts ReleaseCodeFromDDBB; cancel does
        /// nothing.
        /// </summary>
        public void ReleaseCode()
        {
            ModalWindowHandler.Instance.ShowCancelOkWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("release_code_warning"), delegate { }, delegate { StartCoroutine(ReleaseCodeFromDDBB()); }, "", "", -1);
        }

        /// <summary>
        /// Compares the app version with the text at version_file on the server by turning each
        /// into a number: every dotted part is padded to two digits and the parts are joined. For
        /// example, 1.2.10 becomes 010210, or 10210, and 1.3.0 becomes 10300. A server value of
        /// 1.3.0 is therefore newer, and the update prompt opens with a link to the installer.
        /// </summary>
        IEnumerator CheckForUpdates()
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(Utils.server + Utils.version_file))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError(uwr.error);
                    yield break;
                }

                string[] versionSlice = Application.version.Split('.');
                string[] updateSlice = uwr.downloadHandler.text.Split('.');

                string version = "";
                foreach (string value in versionSlice)
                {
                    version += int.Parse(value).ToString("D2");
                }

                string newVersion = "";
                foreach (string value in updateSlice)
                {
                    newVersion += int.Parse(value).ToString("D2");
                }

                // Only a strictly greater server version prompts; an equal one does nothing.
                if (int.Parse(newVersion) > int.Parse(version))
                {
                    ModalWindowHandler.Instance.ShowCancelOkWindow(LanguageHandler.Instance.GetString("update_available"), LanguageHandler.Instance.GetString("update_download"), delegate { }, delegate { Application.OpenURL(Utils.win_exe); }, "", "", -1);
                }
            }
        }

        /// <summary>
        /// On a first run, with no local server yet, every subdirectory of local_path is deleted
        /// before unpacking; an existing install keeps its projects and PDFs, and the unpacked
        /// files replace only those of the same name.
        /// </summary>
        IEnumerator DownloadServer()
        {
            // Start reaches this only when local_server is missing, so the wipe happens there.
            // InitializeArchive may call it with the folder present, and then nothing is deleted.
            if (!Directory.Exists(Utils.local_server))
            {
                foreach (string directory in Directory.GetDirectories(Utils.local_path))
                {
                    Directory.Delete(directory, true);
                }
            }

            // Copies the zip bundled at local_server_assets out to local_server_zip, so extraction
            // works from an ordinary file path.
            yield return StartCoroutine(CopyFromStreamingAssets(Utils.local_server_assets, Utils.local_server_zip));

            // EXTRACT FILES FROM ZIP
            lzip.setEncoding(65001); //set UTF8 codepage
            // One-element array passed to decompress_File; its value is not read afterwards.
            int[] progress = new int[1];
            // The result code is not checked; the zip is deleted whether or not extraction
            // succeeded.
            lzip.decompress_File(Utils.local_server_zip, Utils.local_path, progress);
            File.Delete(Utils.local_server_zip);
        }

        /// <summary>
        /// Converts data files written as plain JSON into the encrypted form. Each file is
        /// encrypted with its own key pair, written under the data-file name, and only then
        /// deleted, so a failed write leaves the JSON in place. An existing encrypted file of that
        /// name is overwritten.
        /// </summary>
        void EncodeJsonFiles()
        {
            String jsonFilePath = Utils.local_server + Utils.project_json;
            if (File.Exists(jsonFilePath))
            {
                String encryptedText = Encryption.SimpleEncrypt(File.ReadAllText(jsonFilePath), Utils.encryption_key_projs, Utils.encryption_auth_projs);
                File.WriteAllText(Utils.local_server + Utils.project_data, encryptedText);
                File.Delete(jsonFilePath);
            }

            jsonFilePath = Utils.local_server_archive + Utils.archive_json;
            if (File.Exists(jsonFilePath))
            {
                String encryptedText = Encryption.SimpleEncrypt(File.ReadAllText(jsonFilePath), Utils.encryption_key_archive, Utils.encryption_auth_archive);
                File.WriteAllText(Utils.local_server_archive + Utils.archive_data, encryptedText);
                File.Delete(jsonFilePath);
            }
        }

        /// <summary>
        /// Loads the encrypted archive through a local file request, decrypts it with the archive
        /// key pair, parses it as an Archive into Data.Archive, and then calls
        /// Data.FillArchiveLists.
        /// </summary>
        IEnumerator InitializeArchive()
        {
            string _file = Utils.local_server_archive + Utils.archive_data;
            // When the archive file is missing the bundled server is unpacked again, which brings
            // back an empty archive and keeps the projects.
            if (!File.Exists(_file))
            {
                Debug.LogError("NO ARCHIVE FILE");
                yield return StartCoroutine(DownloadServer());
            }

            using (UnityWebRequest www = UnityWebRequest.Get("file:///" + _file))
            {
                yield return www.SendWebRequest();
                
                Data.Archive = JsonUtility.FromJson<Archive>(Encryption.SimpleDecrypt(www.downloadHandler.text, Utils.encryption_key_archive, Utils.encryption_auth_archive, 0)); //DECRYPT
                // Comes right after the assignment, so it works from the archive just loaded.
                Data.FillArchiveLists();
            }
        }

        /// <summary>
        /// Loads the encrypted projects file into Data.AllProjects using the projects key pair.
        /// When the file is missing, an empty Projects is saved first, and the read below still
        /// runs.
        /// </summary>
        IEnumerator InitializeServer()
        {
            string _file = Utils.local_server + Utils.project_data;
            if (!File.Exists(_file))
            {
                Debug.LogError("SERVER NOT FOUND");
                Data.AllProjects = new Projects();
                Data.SaveProjects();
            }
            using (UnityWebRequest uwr = UnityWebRequest.Get("file://" + _file))
            {
                yield return uwr.SendWebRequest();

                Data.AllProjects = JsonUtility.FromJson<Projects>(Encryption.SimpleDecrypt(uwr.downloadHandler.text, Utils.encryption_key_projs, Utils.encryption_auth_projs, 0)); //DECRYPT
            }
        }

        /// <summary>
        /// Makes sure a banners folder exists, seeding it on first run with the bundled banners
        /// JSON and images 1.png to 4.png, then loads the local copy into Data.Banners. The remote
        /// JSON replaces it only when its version is strictly higher: with local version 3, a
        /// remote 3 changes nothing, while a remote 4 saves the new JSON and downloads four new
        /// images. A failed remote request keeps the local banners.
        /// </summary>
        IEnumerator UpdateBanners()
        {
            if (!Directory.Exists(Utils.banners_path))
            {
                Directory.CreateDirectory(Utils.banners_path);
                yield return StartCoroutine(CopyFromStreamingAssets(Utils.local_assets_path + "Banners/" + Utils.banners_json, Utils.banners_path + Utils.banners_json));

                // i runs from 1 to 4, giving four image files.
                for (int i = 1; i < 5; i++)
                {
                    yield return StartCoroutine(CopyFromStreamingAssets(Utils.local_assets_path + "Banners/" + i + ".png", Utils.banners_path + i + ".png"));
                }
            }

            Data.Banners = JsonUtility.FromJson<Banners>(File.ReadAllText(Utils.banners_path + Utils.banners_json));

            using (UnityWebRequest uwr = UnityWebRequest.Get(Utils.banners_url))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    Banners newBanners = JsonUtility.FromJson<Banners>(uwr.downloadHandler.text);
                    if (newBanners.version > Data.Banners.version)
                    {
                        // Banners.json
                        Data.Banners = newBanners;
                        Data.SaveBanners();
                        // Banners Img
                        for (int i = 1; i < 5; i++)
                        {
                            using (UnityWebRequest www = UnityWebRequest.Get(Utils.banners_img_url + i + ".png"))
                            {
                                yield return www.SendWebRequest();
                                // An image that fails to download keeps the file already on disk
                                // under that number.
                                if (www.error == null)
                                {
                                    File.WriteAllBytes(Utils.banners_path + i + ".png", www.downloadHandler.data);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-time migration run from Start. It moves PDFs from the top of local_path into
        /// pdf_path when that folder is new, adds a project thumbnail image and its archive entry
        /// when the projects archive folder is new, and adjusts rotations in every stored project
        /// before saving them.
        /// </summary>
        IEnumerator CorrectionsFromPreviousVersions()
        {
            if (!Directory.Exists(Utils.pdf_path))
            {
                Directory.CreateDirectory(Utils.pdf_path);
                // Only top-level PDFs move; subfolders are not searched.
                string[] pdfs = Directory.GetFiles(Utils.local_path, "*.pdf", SearchOption.TopDirectoryOnly);
                foreach (string pdfPath in pdfs)
                {
                    string pdfNAme = Path.GetFileName(pdfPath);
                    File.Move(pdfPath, Utils.pdf_path + pdfNAme);
                }
            }

            if (!Directory.Exists(Utils.local_server_archive + "projects/"))
            {
                Directory.CreateDirectory(Utils.local_server_archive + "projects/");

                string projectThumbnailName = "aclass_logo_solo.jpg";
                string destination = Utils.local_server_archive + "projects/" + projectThumbnailName;
                if (!File.Exists(destination))
                {
                    string origin = Utils.local_assets_path + projectThumbnailName;
                    yield return StartCoroutine(CopyFromStreamingAssets(origin, destination));

                    // The entry takes the next archive id and records the copied image's name and
                    // extension as separate fields.
                    ArchiveContent ac_thumbnail = new ArchiveContent { id = Data.NextArchiveContentID, type = "project", name = "aclass_logo_solo", extension = "jpg", thumbnail = "" };
                    // Arrays cannot grow, so the items are copied into a List, extended, and
                    // written back before the archive is saved.
                    List<ArchiveContent> new_items = new List<ArchiveContent>(Data.Archive.items);
                    new_items.Add(ac_thumbnail);
                    Data.Archive.items = new_items.ToArray();
                    Data.SaveArchive();
                }
            }

            if (Data.AllProjects.projects != null && Data.AllProjects.projects.Length > 0)
            {
                foreach (Project project in Data.AllProjects.projects)
                {
                    foreach (Scene scene in project.scenes)
                    {
                        foreach (Concept concept in scene.concepts)
                        {
                            //MODELS SC
                            foreach (ModelContent modelContent in concept.farContents.modelContents)
                            {
                                // Finds the archive model with this content's id. The first match
                                // ends the search, and only gltf or glb models are turned.
                                foreach (ArchiveContent ac in Data.ArchiveModels)
                                {
                                    if (ac.id == modelContent.id)
                                    {
                                        if(ac.extension == "gltf" || ac.extension == "glb")
                                        {
                                            // Turns the model half a turn about Y; for example, ry
                                            // 90 becomes -90.
                                            modelContent.ry = modelContent.ry - 180;
                                        }
                                        break;
                                    }
                                }
                            }

                            foreach (ModelContent modelContent in concept.closeContents.modelContents)
                            {
                                foreach (ArchiveContent ac in Data.ArchiveModels)
                                {
                                    if (ac.id == modelContent.id)
                                    {
                                        if (ac.extension == "gltf" || ac.extension == "glb")
                                        {
                                            modelContent.ry = modelContent.ry - 180;
                                        }
                                        break;
                                    }
                                }

                            }

                            //CORRECT TEXT
                            foreach (TextContent textContent in concept.farContents.textContents)
                            {
                                // Text gets +90 on X and +180 on Z, so a text at rx 0, rz 0 ends
                                // at rx 90, rz 180.
                                textContent.rx = textContent.rx + 90;
                                textContent.rz = textContent.rz + 180;
                            }

                            foreach (TextContent textContent in concept.closeContents.textContents)
                            {
                                textContent.rx = textContent.rx + 90;
                                textContent.rz = textContent.rz + 180;
                            }
                        }
                    }
                }

                // Saved once after all projects are adjusted, and only when there were projects.
                Data.SaveProjects();
            }

            // Written last, so the corrections count as done only after every step above has
            // completed; Start then skips them on later launches.
            PlayerPrefs.SetFloat(Prefs.PPrefs_AppVersion4, 4);
        }

        /// <summary>
        /// Copies a file to _copyPath. A path containing :// is read through UnityWebRequest, as
        /// StreamingAssets paths are on platforms where they are URLs; other paths are copied with
        /// plain file reads.
        /// </summary>
        IEnumerator CopyFromStreamingAssets(string _path, string _copyPath)
        {
            if (_path.Contains("://") || _path.Contains(":///"))
            {
                UnityWebRequest www = UnityWebRequest.Get(_path);
                yield return www.SendWebRequest();
                File.WriteAllBytes(_copyPath, www.downloadHandler.data);
            }
            else
            {
                var data = File.ReadAllBytes(_path);
                File.WriteAllBytes(_copyPath, data);
            }
        }

        /// <summary>
        /// Reads this device's stored code file, decrypts it, and takes the first ;-separated field
        /// as the code. It then posts the code with the app hash and the device identifier to
        /// url_release_code. A missing file or a failed request shows an error window. A reply
        /// whose first field is OK shows a success window; a reply such as ERR;reason shows the
        /// error window and logs reason.
        /// </summary>
        IEnumerator ReleaseCodeFromDDBB()
        {
            if (!File.Exists(Utils.local_path + Utils.code_data))
            {
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("release_code_error"), delegate { });
                yield break;
            }

            string[] data = Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_path + Utils.code_data), Utils.encryption_key_code, Utils.encryption_auth_code, 0).Split(';');
            string code = data[0];
            string uid = SystemInfo.deviceUniqueIdentifier;

            WWWForm form = new WWWForm();
            form.AddField("hash", Utils.hash);
            form.AddField("code", code);
            form.AddField("device", uid);

            using (UnityWebRequest uwr = UnityWebRequest.Post(Utils.server + Utils.url_release_code, form))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("release_code_error"), delegate { });
                    yield break;
                }

                data = uwr.downloadHandler.text.Split(';');
                if (data[0] == "OK")
                {
                    // The code file is deleted and the login UI reset only when the user accepts
                    // the success window.
                    ModalWindowHandler.Instance.ShowAcceptWindow("", LanguageHandler.Instance.GetString("release_code_success"), delegate {
                        File.Delete(Utils.local_path + Utils.code_data);
                        // Shows the code panel again and hides the release banner, which
                        // HViewHandler.Update turns back on once the login panel has faded out.
                        viewer.loginPanel.GetComponent<CodeValidator>().ShowPanel();
                        viewer.Guest = false;
                        viewer.releaseCodeBanner.SetActive(false);
                    });
                }
                else
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("release_code_error"), delegate { });
                    Debug.LogError(data[1]);
                    yield break;
                }
            }
        }
    }
}

/*
 * Drives the project editing screen for Data.CurrentProject: renaming, tagging, choosing a
 * thumbnail, and adding, selecting, editing or deleting scenes. Name, tag, thumbnail and
 * scene-list changes are written back through UpdateProjectJson. That method replaces the matching
 * entry in Data.AllProjects and saves, or drops the entry once the project has no scenes left.
 * Scene deletion runs in a fixed order: archive entry and image file, then the project's scene
 * list, then the project's PDF, then the grid refresh. Thumbnails come either from a picked file
 * copied into the archive's projects folder or from a crop of the first scene's image. Start gives
 * a new project an id before any of this runs.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using System.IO;

namespace com.pelvania.projects
{
    public class PMainHandler : MainHandler
    {
        /// <summary>
        /// View for this screen; Awake subscribes to its onSetProjImage event, and the handler also
        /// reads its Initialized flag, tag label and project image.
        /// </summary>
        public PViewHandler viewHandler;

        private void Awake()
        {
            // Each onSetProjImage event starts a coroutine that crops the first scene's image into
            // a new project thumbnail.
            viewHandler.onSetProjImage.AddListener(() =>
            {
                StartCoroutine(SetProjectImgFromScene());
            });
        }

        // ---------------------------------------------------------------
        // Initialization
        // ---------------------------------------------------------------
        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Escape leaves through CheckProjectName, so an existing project with an empty name stays
        /// here behind the warning instead of leaving.
        /// </summary>
        private void Update()
        {
            // It is OK to mix "old" Input Manager with new system
            if (Input.GetKeyDown(KeyCode.Escape))
                CheckProjectName((int)ViewHandler.SCENES.Inventor);
        }

        // ---------------------------------------------------------------
        // Project options functions
        // ---------------------------------------------------------------
        public void ChangeProjectName(TMP_InputField _input)
        {
            // The PDF on disk is named from the old name plus the id, with "New Project" used when
            // the name is empty; with id 4 and no name the path ends in "New
            // Project4_markers.pdf".
            string name = Data.CurrentProject.name;
            if (string.IsNullOrEmpty(Data.CurrentProject.name))
                name = "New Project";

            string pdfFile = Utils.pdf_path + name + Data.CurrentProject.id.ToString() + "_markers.pdf";
            //delete the existing pdf
            if (File.Exists(pdfFile))
            {
                try
                {
                    File.Delete(pdfFile);
                }
                catch (System.Exception _error)
                {
                    // Each queued path ends with ";;", so two failures store "a.pdf;;b.pdf;;".
                    Debug.LogError(_error.Message);
                    //if it can't be deleted, save it in prefs to delete it later
                    PlayerPrefs.SetString(Prefs.PPrefs_pdfsToDelete, PlayerPrefs.GetString(Prefs.PPrefs_pdfsToDelete) + $"{pdfFile};;");
                }
            }

            // The new name is saved only if the project already has an entry in Data.AllProjects;
            // see UpdateProjectJson.
            Data.CurrentProject.name = _input.text;
            UpdateProjectJson();
        }

        /// <summary>
        /// Unlike ChangeProjectName, this leaves any existing PDF untouched and only stores and
        /// saves the final text.
        /// </summary>
        public void ChangeProjectNameEnded(TMP_InputField _input)
        {
            Data.CurrentProject.name = _input.text;
            UpdateProjectJson();
        }

        public void ChangeProjectImage()
        {
            // Limits the picker to JPEG and PNG files, with PNG as the default filter.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("image"), new string[] { ".jpg", ".jpeg", ".png" }));
            FileBrowser.SetDefaultFilter(".png");

            // Only the first returned path is used; a cancel only logs.
            FileBrowser.ShowLoadDialog((string[] path) => { SaveProjectImage(path[0]); }, () => { Debug.Log("Canceled"); }, FileBrowser.PickMode.Files, false, null, null,
                LanguageHandler.Instance.GetString("select_image"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));
        }

        // ---------------------------------------------------------------
        // Template functions
        // ---------------------------------------------------------------

        public void SelectTemplate(int _template)
        {
            // The project type is set only while the project is new or has no scenes, so adding
            // scenes never changes an existing project's type. The Surface template makes it
            // markerless.
            if (Data.CurrentProject.id == -1 || Data.CurrentProject.scenes == null || Data.CurrentProject.scenes.Length == 0)
            {
                if (_template == (int)Data.SceneType.Surface)
                    Data.CurrentProject.type = 1; // markerless
                else
                    Data.CurrentProject.type = 0; // marker
            }

            // Data.CurrentScene is replaced by a new Scene that carries only the template type;
            // nothing is saved here.
            CreateScene(_template);

            viewHandler.LoadScene(ViewHandler.SCENES.Blackboard);
        }

        public void SelectScene(GameObject _go)
        {
            // The GameObject name holds the scene id, and a name that isn't a number parses to 0.
            // If no scene matches, Data.CurrentScene is left as it was.
            int.TryParse(_go.name, out int id);
            foreach (Scene scene in Data.CurrentProject.scenes)
            {
                if (scene.id == id)
                {
                    Data.CurrentScene = scene;
                    return;
                }
            }
        }

        public void EditScene()
        {
            // DeleteScene does not clear Data.CurrentScene, so the removed scene object is still
            // current when the Blackboard view loads.
            DeleteScene();
            viewHandler.LoadScene(ViewHandler.SCENES.Blackboard);
        }

        public void DeleteScene()
        {
            // Later steps run only if the archive step did not throw; an error in them is logged,
            // and the steps after it, including the grid refresh, are skipped.
            if (DeleteSceneFromArchive())
            {
                try
                {
                    DeleteSceneFromProjects();

                    //Delete project pdf
                    StartCoroutine(PdfHandler.Instance.DeletePdf(Data.CurrentProject));

                    viewHandler.LoadScenesGrid();
                }
                catch (System.Exception _error)
                {
                    Debug.LogError(_error.Message);
                }
            }
        }

        public void CheckProjectName(int _scene)
        {
            // A missing project or one still at id -1 leaves without checks. Start gives a new
            // project an id, so from then on a project not yet in Data.AllProjects passes through
            // the Contains check instead.
            if (Data.CurrentProject == null || Data.CurrentProject.id == -1)
            {
                viewHandler.LoadScene(_scene);
                return;
            }
            System.Collections.Generic.List<Project> list = new System.Collections.Generic.List<Project>(Data.AllProjects.projects);
            // Only a listed project whose name is exactly empty is held back; the warning's accept
            // action does nothing else.
            if (list.Contains(Data.CurrentProject) && Data.CurrentProject.name == "")
            {
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("error_project_name"), () => { });
                return;
            }
            viewHandler.LoadScene(_scene);
        }

        public void ChangeTag(Toggle _toggle)
        {
            // Toggle events that arrive before the view finishes initializing are ignored, so they
            // don't rewrite the stored tags.
            if (!viewHandler.Initialized)
                return;
            //tags
            List<string> listtags;
            if (Data.CurrentProject.tags != null && Data.CurrentProject.tags.Length != 0)
                listtags = new List<string>(Data.CurrentProject.tags);
            else
                listtags = new List<string>();

            // The tag is the toggle name without its first four characters: "tag_math" gives
            // "math". A name shorter than four characters makes Remove throw.
            string tag = _toggle.name.Remove(0, 4);
            if (_toggle.isOn)
            {
                listtags.Add(tag);
            }
            else
            {
                listtags.Remove(tag);
            }
            // Tags are saved before the label is rebuilt. The label lists each tag's localized
            // "tag_" string followed by a space, in list order.
            UpdateProjectTags(listtags);
            viewHandler.tagsText.text = "";
            foreach (string tagItem in listtags)
            {
                viewHandler.tagsText.text += LanguageHandler.Instance.GetString("tag_" + tagItem) + " ";
            }
        }

        // ---------------------------------------------------------------
        // Internal functions
        // ---------------------------------------------------------------
        private void Initialize()
        {
            if(Data.CurrentProject.id == -1)
            { 
                // After this, the id is no longer -1, and the view is told whether the project
                // already existed.
                Data.CurrentProject.id = Data.NextProjectID; // New id for new project
                viewHandler.Initialize(false);
            }
            else
            {
                viewHandler.Initialize(true);
            }
        }

        private void CreateScene(int _type)
        {
            Data.CurrentScene = new Scene { type = _type };
        }

        private void UpdateProjectTags(List<string> _tagList)
        {
            // Replaces the tag array wholesale with the list's contents, then saves.
            Data.CurrentProject.tags = _tagList.ToArray();
            UpdateProjectJson();
        }

        private IEnumerator SetProjectImgFromScene()
        {
            // Uses the image of scenes[0], so the project needs at least one scene.
            var image_url = FilesHelper.GetSceneURL(Data.CurrentProject.scenes[0]);
            yield return MultimediaHelper.Instance.LoadImage(image_url, (texture) => {
                if (texture != null)
                {
                    // The crop is 60% of each dimension, taken from x = width/3, y = height/10 of
                    // that scaled size. For a 1000x800 image: 600x480, starting at (200, 48) and
                    // ending at (800, 528), inside the source.
                    var width = (int)(texture.width * 0.6f);
                    var height = (int)(texture.height * 0.6f);
                    Texture2D thumb = new Texture2D(width, height);
                    thumb.SetPixels(texture.GetPixels(width / 3, height / 10, width, height));
                    // Apply commits the SetPixels changes before the texture is encoded and shown.
                    thumb.Apply();
                    try
                    {
                        var projects_path = Utils.local_server_archive + "projects/";
                        string filename = "project_" + Data.CurrentProject.id.ToString();
                        if (!Directory.Exists(projects_path))
                        {
                            Directory.CreateDirectory(projects_path);
                        }
                        // Adds the first free number when a file already exists. If "project_7.jpg"
                        // exists, "project_70.jpg" or "project_71.jpg" is tried; ".jpg" is added to
                        // the name afterward.
                        if (File.Exists(projects_path + filename + ".jpg"))
                        {
                            int i = 0;
                            while (File.Exists(projects_path + filename + i.ToString() + ".jpg"))
                            {
                                i++;
                            }
                            filename += i.ToString();
                        }

                        filename += ".jpg";
                        File.WriteAllBytes(projects_path + filename, thumb.EncodeToJPG());

                        // Data.CurrentContentType is shared state; this class sets it to project
                        // right before each archive save.
                        Data.CurrentContentType = Data.ContentType.project;
                        var id = FilesHelper.SaveFileToArchive(projects_path + filename);

                        // The previous thumbnail file and archive entry are kept here, unlike in
                        // SaveProjectImage, which removes them.
                        Data.CurrentProject.thumbnail = id;
                        UpdateProjectJson();

                        ShowProjectImage(thumb);
                    }
                    catch (System.Exception _error)
                    {
                        // An error before the new id is stored leaves the thumbnail unchanged;
                        // every error here is only logged.
                        Debug.LogError(_error.Message);
                    }
                }
            });
        }

        private void SaveProjectImage(string path)
        {
            // A failed copy comes back with id -1 or an empty path, and the user sees an error
            // window.
            Data.ContentInfo ci = SaveFileToServer(path);
            if (ci.id == -1 || ci.path == "")
            {
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading"), () => {});
                return;
            }

            // The image is loaded from the archived copy, not from the picked file.
            StartCoroutine(MultimediaHelper.Instance.LoadImage(ci.path, (texture) => { 
                if(texture != null)
                {
                    ShowProjectImage(texture);
                    // DeletePreviousProjImage reads Data.CurrentProject.thumbnail, so it must run
                    // before the new id is assigned, or it would delete the image just saved.
                    DeletePreviousProjImage();
                    Data.CurrentProject.thumbnail = ci.id;
                    UpdateProjectJson();
                }
            }));
        }

        private void ShowProjectImage(Texture2D _texture)
        {
            viewHandler.projImage.texture = _texture;
            viewHandler.projImage.GetComponent<RawImageFitter>().FitImage(true);
        }

        /// <summary>
        /// Starts from id -1 and an empty path. On an exception it logs and returns whatever was
        /// set, so a failure in the archive call leaves a path with id -1, which SaveProjectImage
        /// still rejects.
        /// </summary>
        private Data.ContentInfo SaveFileToServer(string _path)
        {
            Data.ContentInfo ci;
            ci.path = "";
            ci.id = -1;
            try
            {
                // Backslashes become forward slashes before GetThumbnail sees the path:
                // "C:\img\a.png" becomes "C:/img/a.png".
                _path = _path.Replace("\\", "/");
                var projects_path = Utils.local_server_archive + "projects/";
                if (!Directory.Exists(projects_path))
                {
                    Directory.CreateDirectory(projects_path);
                }
                Data.CurrentContentType = Data.ContentType.project;
                var filename = FilesHelper.GetThumbnail(_path);

                // The returned name is treated as a file inside the projects folder; that full
                // path is both returned and archived.
                ci.path = projects_path + filename;
                ci.id = FilesHelper.SaveFileToArchive(projects_path + filename);
            }
            catch (System.Exception _error)
            {
                Debug.LogError(_error.Message);
            }
            return ci;
        }

        private void DeletePreviousProjImage()
        {
            // Removes the thumbnail file and the archive items whose id equals the current
            // thumbnail, saving the archive after each removal.
            string _path = FilesHelper.GetProjectURL(Data.CurrentProject.thumbnail);
            if (File.Exists(_path))
                File.Delete(_path);

            for (int i = 0; i < Data.Archive.items.Length; i++)
            {
                if (Data.Archive.items[i].id == Data.CurrentProject.thumbnail)
                {
                    List<ArchiveContent> contents = new List<ArchiveContent>(Data.Archive.items);
                    contents.RemoveAt(i);
                    Data.Archive.items = contents.ToArray();
                    Data.SaveArchive();
                }
            }
        }

        private bool DeleteSceneFromArchive()
        {
            // Returns false only when an exception is thrown; a scene without an archive entry
            // still returns true and deletes no file. The image path comes from the id: id 12
            // gives "scenes/Scene12.jpg" under the archive root.
            try
            {
                for (int i = 0; i < Data.Archive.items.Length; i++)
                {
                    if (Data.Archive.items[i].id == Data.CurrentScene.id)
                    {
                        List<ArchiveContent> contents = new List<ArchiveContent>(Data.Archive.items);
                        contents.RemoveAt(i);
                        Data.Archive.items = contents.ToArray();
                        Data.SaveArchive();

                        File.Delete(Utils.local_server_archive + "scenes/Scene" + Data.CurrentScene.id.ToString() + ".jpg");
                        break;
                    }
                }
                return true;
            }
            catch (System.Exception _error)
            {
                Debug.LogError(_error.Message);
                return false;
            }
        }

        private void DeleteSceneFromProjects()
        {
            // Removes the first scene with the current scene's id, then saves. With no scenes
            // left, UpdateProjectJson drops the project from Data.AllProjects and the view shows
            // all buttons again.
            for (int i = 0; i < Data.CurrentProject.scenes.Length; i++)
            {
                if (Data.CurrentProject.scenes[i].id == Data.CurrentScene.id)
                {
                    List<Scene> contents = new List<Scene>(Data.CurrentProject.scenes);
                    contents.RemoveAt(i);
                    Data.CurrentProject.scenes = contents.ToArray();
                    break;
                }
            }

            UpdateProjectJson();
            if (Data.CurrentProject.scenes.Length == 0)
                viewHandler.ShowAllButtons();
        }

        private void UpdateProjectJson()
        {
            // Nothing is saved for an empty project list, an id of -1, or an id not in the list,
            // so a new project is never added here.
            if (Data.AllProjects.projects != null && Data.AllProjects.projects.Length != 0 && Data.CurrentProject.id != -1)
            {
                for (int i = 0; i < Data.AllProjects.projects.Length; i++)
                {
                    if (Data.AllProjects.projects[i].id == Data.CurrentProject.id)
                    {
                        // A project left with zero scenes is removed from the stored list instead
                        // of being saved empty.
                        if (Data.CurrentProject.scenes.Length == 0)
                        {
                            List<Project> allProjs = new List<Project>(Data.AllProjects.projects);
                            allProjs.RemoveAt(i);
                            Data.AllProjects.projects = allProjs.ToArray();
                        }
                        else
                            Data.AllProjects.projects[i] = Data.CurrentProject;

                        Data.SaveProjects();
                        break;
                    }
                }
            }
        }
    }
}

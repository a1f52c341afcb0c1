using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace com.pelvania.multimedia
{
    /// <summary>
    /// The Multimedia screen's loader. Each path stores the file in the archive through FilesHelper,
    /// as the blackboard's ElementLoader does but with no board, then raises onElementLoaded.
    /// </summary>
    public class SceneHelper : MonoBehaviour
    {
        public UnityEvent onElementLoaded = new UnityEvent();          //Triggered when a file is archived

        private MultimediaHelper multimediaHelper;

        private void Start()
        {
            //Archives each finished recording
            multimediaHelper = Singleton<MultimediaHelper>.Instance;
            multimediaHelper.onFinished.AddListener(SaveRecordedAudio);
        }

        private void OnDestroy()
        {
            // The helper may outlive the screen, so the listener goes with it.
            if (multimediaHelper != null)
            {
                multimediaHelper.onFinished.RemoveListener(SaveRecordedAudio);
            }
        }

        public IEnumerator LoadMarkerCoroutine()
        {
            yield return PickFile("image", "select_image", ".png", ".jpg", ".jpeg");

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                Archived(FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0]), "marker", "error_loading_check");
            }
        }

        public IEnumerator LoadImageCoroutine()
        {
            yield return PickFile("image", "select_image", ".png", ".jpg", ".jpeg", ".gif");

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                string path = SimpleFileBrowser.FileBrowser.Result[0];
                // The first frame becomes the thumbnail; a failed image gives a null name.
                yield return Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(path, (thumbName) =>
                {
                    if (thumbName == null)
                    {
                        ShowError("image", "error_loading_check");
                        return;
                    }
                    Archived(FilesHelper.SaveFileToServer(path, thumbName), "image", "error_loading_check");
                });
            }
        }

        public IEnumerator LoadAudioCoroutine()
        {
            yield return PickFile("audio", "select_audio", ".mp3", ".wav");

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                Archived(FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0]), "audio", "error_loading_check");
            }
        }

        public IEnumerator LoadVideoCoroutine()
        {
            yield return PickFile("video", "select_video", ".mp4");

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                yield return ArchiveVideo(SimpleFileBrowser.FileBrowser.Result[0]);
            }
        }

        public IEnumerator LoadModelCoroutine()
        {
            yield return PickFile("model", "select_model", ".zip", ".glb", ".gltf", ".obj", ".stl", ".fbx", ".3mf", ".ply");

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                // No board here, so no preview is taken: the entry keeps the thumbnail it is stored with.
                Archived(FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0]), "model", "error_loading_check_model");
            }
        }

        /// <summary>
        /// Archives the last picture taken; earlier pictures are removed once it is stored.
        /// </summary>
        public void SavePicture()
        {
            if (Archived(FilesHelper.SaveFileToServer(Data.LastScreenshot, ""), "picture", "error_loading_check"))
            {
                Singleton<MultimediaHelper>.Instance.DeletePreviousPictures();
            }
        }

        /// <summary>
        /// Archives the last video recorded; earlier videos are removed once it is stored.
        /// </summary>
        public void SaveVideo()
        {
            StartCoroutine(ArchiveVideo(Data.LastVideo, true));
        }

        /// <summary>
        /// Removes the archive entry whose id is the given name, with its file and thumbnail.
        /// </summary>
        public bool DeleteElementFromDDBB(string _name)
        {
            List<ArchiveContent> items = new List<ArchiveContent>(Data.Archive.items);
            int index = items.FindIndex((item) => item.id.ToString() == _name);
            if (index == -1)
            {
                return false;
            }

            string file = FilesHelper.GetContentURL(items[index]);
            string thumbnail = FilesHelper.GetThumbnailURL(items[index]);
            File.Delete(file);
            // A content that is its own thumbnail has only the one file.
            if (thumbnail != file)
            {
                File.Delete(thumbnail);
            }

            items.RemoveAt(index);
            Data.Archive.items = items.ToArray();
            // Saving also refreshes the per-type lists that the grid is filled from.
            Data.SaveArchive();
            return true;
        }

        #region Private Methods

        /// <summary>
        /// Opens the file browser with one filter; the first extension is the default one.
        /// </summary>
        private IEnumerator PickFile(string _filterKey, string _titleKey, params string[] _extensions)
        {
            SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter(LanguageHandler.Instance.GetString(_filterKey), _extensions));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(_extensions[0]);

            yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString(_titleKey), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (!SimpleFileBrowser.FileBrowser.Success)
            {
                Debug.Log("Canceled");
            }
        }

        private IEnumerator ArchiveVideo(string _path, bool _recorded = false)
        {
            yield return Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(_path, (thumbName) =>
            {
                // Only the literal "error" stops the video flow, without a message, as on the board.
                if (thumbName != "error" && Archived(FilesHelper.SaveFileToServer(_path, thumbName), "video", "error_loading_check") && _recorded)
                {
                    Singleton<MultimediaHelper>.Instance.DeletePreviousVideos();
                }
            });
        }

        /// <summary>
        /// Writes a finished recording as WAV under its name and archives it.
        /// </summary>
        private void SaveRecordedAudio(AudioClip _audioClip)
        {
            // The folder is emptied on each new recording, so it only ever holds the file being saved now.
            if (Directory.Exists(Utils.audio_path))
            {
                Directory.Delete(Utils.audio_path, true);
            }
            Directory.CreateDirectory(Utils.audio_path);

            string path = Utils.audio_path + _audioClip.name + ".wav";
            AudioRecorder.Save(path, _audioClip);
            Archived(FilesHelper.SaveFileToServer(path), "audio", "error_loading_check");

            //Deletes the local file once it is stored
            File.Delete(path);
        }

        /// <summary>
        /// Raises onElementLoaded for a stored file, or shows the error when storing failed (an id
        /// of -1 or an empty path). True when stored.
        /// </summary>
        private bool Archived(Data.ContentInfo _ci, string _what, string _errorKey)
        {
            if (_ci.id == -1 || _ci.path == "")
            {
                ShowError(_what, _errorKey);
                return false;
            }
            onElementLoaded.Invoke();
            return true;
        }

        private void ShowError(string _what, string _errorKey)
        {
            Debug.LogError("Error loading " + _what);
            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString(_errorKey), () => { });
        }

        #endregion
    }
}

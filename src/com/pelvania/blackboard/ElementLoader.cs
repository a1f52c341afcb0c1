/*
 * Turns media that the user picks or captures (markers, images, GIFs, audio, video and 3D models)
 * into board elements. Each entry point gets a path from a native gallery or picker, from the
 * in-app file browser, or from Data. It checks the extension and passes the file to
 * FilesHelper.SaveFileToServer. If the returned ContentInfo is valid, it starts the matching
 * view3DHandler loader coroutine, whose callback raises onElementLoaded with the new GameObject or
 * onElementFailed with the content id. Images and videos first get a thumbnail from
 * MultimediaHelper.ExtractFirstFrame, while models are photographed by TakeModelScreenShot before
 * the loaded event fires. Recorded audio arrives through a listener that Start adds to the helper
 * and OnDestroy removes.
 */
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.IO;
using System;

namespace com.pelvania.blackboard
{
    /// <summary>
    /// view3DHandler and modelRoot must be assigned in the inspector. Every load path dereferences
    /// view3DHandler, and model loads reparent into modelRoot and toggle modelRoot's parent.
    /// </summary>
    public class ElementLoader : MonoBehaviour
    {
        /// <summary>
        /// Subscribers receive the GameObject built by view3DHandler. For models it fires only
        /// after the thumbnail capture and the archive save in TakeModelScreenShot.
        /// </summary>
        public ElementLoadEvent onElementLoaded = new ElementLoadEvent();          //Triggered when a concept or multiobject is loaded
        /// <summary>
        /// Carries the id returned by SaveFileToServer and fires only when a view loader's callback
        /// yields null. Failures before a loader starts call CancelLoading instead and do not raise
        /// this.
        /// </summary>
        public ElementFailEvent onElementFailed = new ElementFailEvent();          //Triggered when a concept can't be created
        public View3DHandler view3DHandler;                                        //View handling

        /// <summary>
        /// TakeModelScreenShot moves the loaded model under this transform and activates
        /// modelRoot.parent as the capture setup while the main camera is off, then deactivates
        /// that parent again.
        /// </summary>
        public Transform modelRoot;                                                //Where a model is placed to take its preview screenshot

        /// <summary>
        /// The same delegate instance must be passed to RemoveListener in OnDestroy; a new lambda
        /// with identical code would not match and would stay registered.
        /// </summary>
        private UnityAction<AudioClip> onAudioFinished;                            //Kept to be removed from the helper, which may outlive the board

        /// <summary>
        /// Registration happens once per component. Each finished recording from MultimediaHelper
        /// runs the handler below: clear the folder, name the file, save it, upload it, then load
        /// it as an audio element.
        /// </summary>
        private void Start()
        {
            //Adds listener to multimedia helper to know when a new audio is available
            Singleton<MultimediaHelper>.Instance.onFinished.AddListener(onAudioFinished = (audioClip) =>
            {
                //Deletes previous audios
                if (!Directory.Exists(Utils.audio_path))
                {
                    // The folder is created on first use. When it already exists, the else branch
                    // empties it, so at most the newest recording is kept locally.
                    Directory.CreateDirectory(Utils.audio_path);
                }
                else
                {
                    string[] files = Directory.GetFiles(Utils.audio_path, "*.*");

                    foreach (var file in files)
                        File.Delete(file);
                }

                //New filename with counter
                string nameFile = audioClip.name;
                // Picks the first free name by appending a counter. For example, if "clip.wav" and
                // "clip1.wav" exist, the loop stops at 2 and the file becomes "clip2.wav".
                if (File.Exists(Utils.audio_path + nameFile + ".wav"))
                {
                    int counter = 1;

                    while (File.Exists(Utils.audio_path + nameFile + counter + ".wav"))
                    {
                        counter++;
                    }

                    nameFile += counter;
                }
                nameFile += ".wav";

                //Saves audiofile
                AudioRecorder.Save(Utils.audio_path + nameFile, audioClip);

                //Saves to server and archive, gets contentInfo
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(Utils.audio_path + nameFile);
                // SaveFileToServer reports failure as id -1 or an empty path. Either one stops the
                // flow before any view loader starts, so onElementFailed is not raised here.
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading audio");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                    CancelLoading();
                    return;
                }

                // The view loader runs as a coroutine on this component. Its callback gets the
                // created GameObject, or null when building fails, and is translated into one of
                // the two events.
                StartCoroutine(view3DHandler.LoadAudio(ci.path, ci.id, (go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));

                //Deletes local low res file
                File.Delete(Utils.audio_path + nameFile);
            });
        }

        /// <summary>
        /// Lets the user pick a marker image from the device gallery. A null path means the user
        /// cancelled.
        /// </summary>
        public void LoadMarker()
        {
            NativeGallery.GetImageFromGallery((path) =>
            {
                if (path == null)
                {
                    CancelLoading();
                }
                else
                {
                    // Accepts only .jpg, .jpeg and .png, compared in lower case so "PHOTO.PNG"
                    // passes. A rejected file shows a warning and returns without calling
                    // CancelLoading.
                    if (!path.ToLower().EndsWith(".jpg") && !path.ToLower().EndsWith(".jpeg") && !path.ToLower().EndsWith(".png"))
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_format_markers"), () => { });
                        return;
                    }

                    //Saves to server and archive, gets contentInfo
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(path);
                    if (ci.id == -1 || ci.path == "")
                    {
                        Debug.LogError("Error loading marker");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                        CancelLoading();
                        return;
                    }
                    // Markers are built through LoadConcept, the same loader SavePicture uses for
                    // concept pictures.
                    StartCoroutine(view3DHandler.LoadConcept(ci.path, ci.id, (go) =>
                    {
                        if (go != null)
                        {
                            onElementLoaded.Invoke(go);
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }
            }, LanguageHandler.Instance.GetString("select_image"), "image/*");
        }

        /// <summary>
        /// Coroutine to load an existing marker from a file browser
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadMarkerCoroutine()
        {
            // Limits the in-app browser to the same three image extensions that LoadMarker
            // accepts, and preselects the .png filter.
            SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter(LanguageHandler.Instance.GetString("image"), ".jpg", ".jpeg", ".png"));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".png");

            // Suspends this coroutine until the dialog closes. Multi-selection is off, so on
            // Success the chosen path is Result[0]. Callers must run this method through
            // StartCoroutine.
            yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_image"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Cancelling the dialog leaves Success false and goes to the else branch, which calls
            // CancelLoading.
            if (SimpleFileBrowser.FileBrowser.Success)
            {
                //Saves to server and archive, gets contentInfo
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0]);
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading marker");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                    CancelLoading();
                    yield break;
                }
                StartCoroutine(view3DHandler.LoadConcept(ci.path, ci.id, (go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Loads an image used for a concept from the gallery
        /// </summary>
        public void LoadImage()
        {
            // Same gallery flow as LoadMarker, but .gif is also accepted, and a thumbnail is
            // extracted before the upload.
            NativeGallery.GetImageFromGallery((path) =>
            {
                if (path == null)
                {
                    CancelLoading();
                }
                else
                {
                    if (!path.ToLower().EndsWith(".jpg") && !path.ToLower().EndsWith(".jpeg") && !path.ToLower().EndsWith(".png") && !path.ToLower().EndsWith(".gif"))
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_format_images"), () => { });
                        return;
                    }

                    // ExtractFirstFrame runs as a coroutine and hands back a thumbnail name. Here
                    // null means extraction failed, which ends the flow with an error modal.
                    StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(path, (thumbName) =>
                    {
                        if (thumbName == null)
                        {
                            Debug.LogError("Error loading image");
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                            CancelLoading();
                            return;
                        }

                        //Saves the image to server and archive
                        Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, thumbName);
                        if (ci.id == -1 || ci.path == "")
                        {
                            Debug.LogError("Error loading image");
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                            CancelLoading();
                            return;
                        }

                        // Chooses the loader from the extension of the path the server returned,
                        // not the picked path. A .gif result goes to LoadGif and every other image
                        // goes to LoadImage.
                        if (ci.path.ToLower().EndsWith(".gif"))
                        {
                            StartCoroutine(view3DHandler.LoadGif(ci.path, ci.id, (go) =>
                            {
                                if (go != null)
                                {
                                    onElementLoaded.Invoke(go);
                                }
                                else
                                {
                                    onElementFailed.Invoke(ci.id);
                                }
                            }));
                        }
                        else
                        {
                            StartCoroutine(view3DHandler.LoadImage(ci.path, ci.id, (go) =>
                            {
                                if (go != null)
                                {
                                    onElementLoaded.Invoke(go);
                                }
                                else
                                {
                                    onElementFailed.Invoke(ci.id);
                                }
                            }));
                        }
                    }));
                }
            }, LanguageHandler.Instance.GetString("select_image"), "image/*");
        }

        /// <summary>
        /// Coroutine to load an image used for a concept from a file browser
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadImageCoroutine()
        {
            // Same dialog setup as LoadMarkerCoroutine, with .gif added to the accepted image
            // extensions.
            SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter(LanguageHandler.Instance.GetString("image"), ".jpg", ".jpeg", ".png", ".gif"));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".png");

            yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_image"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                // The file chosen in the dialog follows the same path as in LoadImage: extract a
                // thumbnail, upload with that thumbnail name, then pick the GIF or image loader.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(SimpleFileBrowser.FileBrowser.Result[0], (thumbName) =>
                {
                    if (thumbName == null)
                    {
                        Debug.LogError("Error loading image");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                        CancelLoading();
                        return;
                    }

                    //Saves the image to server and archive
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0], thumbName);
                    if (ci.id == -1 || ci.path == "")
                    {
                        Debug.LogError("Error loading image");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                        CancelLoading();
                        return;
                    }

                    // As in LoadImage, the extension of the server path decides between the GIF
                    // and the still-image loader.
                    if (ci.path.ToLower().EndsWith(".gif"))
                    {
                        StartCoroutine(view3DHandler.LoadGif(ci.path, ci.id, (go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                    else
                    {
                        StartCoroutine(view3DHandler.LoadImage(ci.path, ci.id, (go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                }));
            }
            else
            {
                Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Takes a picture and saves it to the server and then to the archive
        /// </summary>
        public void SavePicture()
        {
            //Saves the picture to server and archive
            Data.ContentInfo ci = FilesHelper.SaveFileToServer(Data.LastScreenshot, "");
            // Uploads the picture held in Data.LastScreenshot with an empty thumbnail name. If the
            // upload fails, the earlier pictures are kept because the delete below is not reached.
            if (ci.id == -1 || ci.path == "")
            {
                Debug.LogError("Error saving and loading marker");
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                CancelLoading();
                return;
            }

            // Earlier pictures are deleted only after a successful upload and before the view
            // loader starts.
            Singleton<MultimediaHelper>.Instance.DeletePreviousPictures();

            // Data.CurrentContentType decides what the picture becomes: concept builds a concept
            // element, and any other type builds a plain image element.
            if (Data.CurrentContentType == Data.ContentType.concept)
            {
                StartCoroutine(view3DHandler.LoadConcept(ci.path, ci.id, (go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                StartCoroutine(view3DHandler.LoadImage(ci.path, ci.id, (go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
        }

        /// <summary>
        /// Coroutine to load an audio from a file browser
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadAudioCoroutine()
        {
            // The audio dialog accepts .mp3 and .wav files and preselects .mp3.
            SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter(LanguageHandler.Instance.GetString("audio"), ".mp3", ".wav"));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".mp3");

            yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_audio"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                //Saves to server and archive, gets contentInfo
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0]);
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading audio");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });                                                
                    CancelLoading();
                    yield break;
                }
                StartCoroutine(view3DHandler.LoadAudio(ci.path, ci.id, (go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Loads a concept audio from the file picker
        /// </summary>
        public void LoadAudio()
        {
            // The native picker is filtered by MIME types, and both common WAV types are listed.
            NativeFilePicker.PickFile((path) =>
            {
                // A cancel here only logs. Unlike the gallery-based methods, this branch does not
                // call CancelLoading.
                if (path == null)
                {
                    Debug.Log("Operation cancelled");
                }
                else
                {
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(path);
                    if (ci.id == -1 || ci.path == "")
                    {
                        Debug.LogError("Error loading audio");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                        CancelLoading();
                        return;
                    }
                    StartCoroutine(view3DHandler.LoadAudio(ci.path, ci.id, (go) =>
                    {
                        if (go != null)
                        {
                            onElementLoaded.Invoke(go);
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }
            }, new string[] { "audio/mpeg", "audio/x-wav", "audio/wav" });
        }

        /// <summary>
        /// Takes the latest video saved and saves it to the archive
        /// </summary>
        public void SaveVideo()
        {
            // Extracts a thumbnail from the last recorded video in Data.LastVideo, uploads the
            // video with it, then loads it as a video element.
            StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(Data.LastVideo, (thumbName) =>
            {  
                // Any result other than the literal "error" is treated as a thumbnail name. On
                // "error" the callback does nothing: no modal, no CancelLoading and no event.
                if (thumbName != "error")
                {
                    //Saves the video to server and archive
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(Data.LastVideo, thumbName);
                    if (ci.id == -1 || ci.path == "")
                    {
                        Debug.LogError("Error loading video");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                        CancelLoading();
                        return;
                    }

                    StartCoroutine(view3DHandler.LoadVideo(ci.path, ci.id, (go) =>
                    {
                        if (go != null)
                        {
                            onElementLoaded.Invoke(go);
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));

                    // Previous videos are deleted only after a successful upload. This runs right
                    // after the loader coroutine is started, not after the loader has finished.
                    Singleton<MultimediaHelper>.Instance.DeletePreviousVideos();
                }
            }));
        }

        /// <summary>
        /// Loads a video from the gallery
        /// </summary>
        public void LoadVideo()
        {
            // Gallery video flow. A null path cancels the load.
            NativeGallery.GetVideoFromGallery((path) =>
            {
                if (path == null)
                {
                    CancelLoading();
                }
                else
                {
                    // Only .mp4 is accepted, compared in lower case. Any other file gets a warning
                    // and the method returns without calling CancelLoading.
                    if (!path.ToLower().EndsWith(".mp4"))
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_format_videos"), () => { });
                        return;
                    }

                    StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(path, (thumbName) =>
                    {
                        // As in SaveVideo, the "error" sentinel skips the rest silently.
                        if (thumbName != "error")
                        {
                            //Saves the video to server and archive
                            Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, thumbName);
                            if (ci.id == -1 || ci.path == "")
                            {
                                Debug.LogError("Error loading video");
                                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                                CancelLoading();
                                return;
                            }

                            StartCoroutine(view3DHandler.LoadVideo(ci.path, ci.id, (go) =>
                            {
                                if (go != null)
                                {
                                    onElementLoaded.Invoke(go);
                                }
                                else
                                {
                                    onElementFailed.Invoke(ci.id);
                                }
                            }));
                        }
                    }));
                }
            }, LanguageHandler.Instance.GetString("select_video"), "video/mp4");
        }

        /// <summary>
        /// Coroutine to load a video from a file browser
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadVideoCoroutine()
        {
            // The browser offers only the .mp4 filter, which matches the check that LoadVideo
            // applies to gallery videos.
            SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter(LanguageHandler.Instance.GetString("video"), ".mp4"));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".mp4");

            yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_video"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                // Follows the same thumbnail-then-upload sequence as LoadVideo, using the dialog's
                // single result.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(SimpleFileBrowser.FileBrowser.Result[0], (thumbName) =>
                {
                    if (thumbName != "error")
                    {
                        Data.ContentInfo ci = FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0], thumbName);
                        if (ci.id == -1 || ci.path == "")
                        {
                            Debug.LogError("Error loading video");
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { });
                            CancelLoading();
                            return;
                        }                        
                        StartCoroutine(view3DHandler.LoadVideo(ci.path, ci.id, (go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                }));
            }
            else
            {
                Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Coroutine to load a 3DModel from a file browser
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadModelCoroutine()
        {
            // Lists every model extension that LaunchModelPicker accepts, with .zip as the default
            // filter.
            SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter(LanguageHandler.Instance.GetString("model"), ".zip", ".glb", ".gltf", ".obj", ".stl", ".fbx", ".3mf", ".ply"));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".zip");

            yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(SimpleFileBrowser.FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_model"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (SimpleFileBrowser.FileBrowser.Success)
            {
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(SimpleFileBrowser.FileBrowser.Result[0]);
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading model");
                    // Model failures use their own localized message key, unlike the generic error
                    // text the other loaders show.
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check_model"), () => { });
                    CancelLoading();
                    yield break;
                }
                StartCoroutine(view3DHandler.LoadModel(ci.path, ci.id, (go) =>
                {
                    if (go != null)
                    {
                        // A successful model load does not raise onElementLoaded here.
                        // TakeModelScreenShot raises it after capturing and storing the preview.
                        StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Loads a model from the file picker, then a screenshot is taken to be used as a preview
        /// </summary>
        public void LoadModel()
        {
            // The PlayerPrefs flag defaults to 0, so the supported-formats reminder shows until
            // the user ticks the box. The picker opens after the dialog is accepted whether or not
            // the box was ticked.
            if (PlayerPrefs.GetInt(Prefs.PPrefs_modelTypes, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(LanguageHandler.Instance.GetString("remember"), LanguageHandler.Instance.GetString("message_format_models"), (dontShow) => {
                    if (dontShow)
                    {
                        PlayerPrefs.SetInt(Prefs.PPrefs_modelTypes, 1);
                    }
                    LaunchModelPicker();
                });
            }
            else
            {
                LaunchModelPicker();
            }            
        }

        /// <summary>
        /// Encodes the texture as JPG, writes it into the local archive's scenes folder, then
        /// registers it. Returns false only if an exception is thrown, not when the archive returns
        /// -1.
        /// </summary>
        public bool SaveSceneThumbnail(Texture2D _scenePic)
        {
            try
            {
                byte[] bp = _scenePic.EncodeToJPG();

                // NextArchiveContentID gives a provisional id that also names the file. For
                // example, id 12 writes "Scene12.jpg". If SaveFileToArchive then returns 15, the
                // scene id becomes 15 but the file keeps the name Scene12.jpg.
                Data.CurrentScene.id = Data.NextArchiveContentID;
                string filename = "Scene" + Data.CurrentScene.id + ".jpg";

                if (!Directory.Exists(Utils.local_server_archive + "scenes"))
                {
                    Directory.CreateDirectory(Utils.local_server_archive + "scenes");
                }
                File.WriteAllBytes(Utils.local_server_archive + "scenes/" + filename, bp);

                // The content type is set to scene before the archive call, and it stays set even
                // if that call returns -1.
                Data.CurrentContentType = Data.ContentType.scene;

                int id = FilesHelper.SaveFileToArchive(Utils.local_server_archive + "scenes/" + filename);

                // On -1 the provisional id from NextArchiveContentID stays in
                // Data.CurrentScene.id.
                if (id != -1)
                {
                    Data.CurrentScene.id = id;
                }

                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Cancels loading functions and returns to marker selector if it's the case
        /// </summary>
        public void CancelLoading()
        {
            // Does nothing unless view3DHandler has more than one marker. In that case it clears
            // the waiting flag and goes back to marker selection.
            if(view3DHandler.MarkerCount > 1)
            {
                view3DHandler.WaitingForMarker = false;
                view3DHandler.OnMarkerSelected();

                // StopAllCoroutines stops only coroutines that run on view3DHandler itself. The
                // loader coroutines in this class are started with this component's
                // StartCoroutine, so they run here.
                view3DHandler.StopAllCoroutines();
            }
        }

        #region Private Methods

        /// <summary>
        /// When a model has properly loaded, it is put in scene and a screenshot is taken to be used as a preview
        /// </summary>
        /// <param name="_path"></param>
        /// <param name="_id"></param>
        /// <param name="_go"></param>
        /// <returns></returns>
        private IEnumerator TakeModelScreenShot(string _path, int _id, GameObject _go)
        {
            Singleton<MultimediaHelper>.Instance.ChangeAspectRatio(1);

            Texture2D thumbnail = null;

            // Waits until the current frame has rendered before hiding the UI and switching
            // cameras.
            yield return new WaitForEndOfFrame();

            //disable user interface
            GameObject.Find("View").GetComponent<Canvas>().enabled = false;
            // Both canvases are looked up by name on every capture. If a GameObject named View or
            // ModalWindow is missing, Find returns null and GetComponent throws, which ends the
            // coroutine with the UI hidden.
            GameObject.Find("ModalWindow").GetComponent<Canvas>().enabled = false;

            // Deactivating the handler's GameObject also stops any coroutines that run on it until
            // it is reactivated below.
            view3DHandler.gameObject.SetActive(false);

            //disable main camera and enable capture camera
            Camera mainCam = Camera.main;
            // Camera.main only returns an active camera, so the reference is saved before
            // deactivation. The saved reference is what re-enables the camera later.
            mainCam.gameObject.SetActive(false);
            modelRoot.parent.gameObject.SetActive(true);

            // The original parent is saved so the model can be put back after the capture.
            // SetParent with worldPositionStays false keeps the model's local transform, so it
            // sits at its local pose under modelRoot.
            Transform papa = _go.transform.parent;
            _go.transform.SetParent(modelRoot, false);

            // Waits one more frame so the reparented model is rendered by the capture camera
            // before the picture is taken.
            yield return new WaitForEndOfFrame();

            //Takes a screenshot
            yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.TakePicture((texture) =>
            {
                // The texture arrives through the callback. If TakePicture never delivers one,
                // thumbnail stays null and no thumbnail is written.
                thumbnail = texture;
            }));

            //enable user interface
            GameObject.Find("View").GetComponent<Canvas>().enabled = true;
            GameObject.Find("ModalWindow").GetComponent<Canvas>().enabled = true;

            // The UI, the handler, the model's parent and the main camera are restored in reverse
            // order, whether or not a texture was captured.
            view3DHandler.gameObject.SetActive(true);

            //disable capture camera and enable main camera
            _go.transform.SetParent(papa, false);

            modelRoot.parent.gameObject.SetActive(false);
            mainCam.gameObject.SetActive(true);

            //The screenshot is saved
            string filename = "";

            // Without a texture, filename stays empty, so the archive entry is left as it is. The
            // archive is still saved and the loaded event still fires.
            if (thumbnail != null)
            {
                try
                {
                    string folder = Utils.local_server_archive + "models/";
                    // Sorts thumbnails by model type: .glb files share the gltf folder, and other
                    // types use their extension without the dot. For example, "chair.obj" gives
                    // models/obj/thumbnails/.
                    if (_path.EndsWith(".glb"))
                    {
                        folder += "gltf/";
                    }
                    else
                    {
                        folder += Path.GetExtension(_path).Substring(1) + "/";
                    }
                    folder += "thumbnails/";
                    // CreateDirectory also creates missing parent folders and does nothing when
                    // the folder already exists.
                    Directory.CreateDirectory(folder);

                    filename = Path.GetFileNameWithoutExtension(_path) + ".png";
                    // Avoids overwriting an existing thumbnail. If chair.png and chair1.png exist,
                    // the loop stops at 2 and the new file is chair2.png.
                    if (File.Exists(folder + filename))
                    {
                        string namefile_no_ext = Path.GetFileNameWithoutExtension(_path);
                        string extfile = ".png";
                        int counter = 1;

                        while (File.Exists(folder + namefile_no_ext + counter + extfile))
                        {
                            counter++;
                        }
                        filename = namefile_no_ext + counter + extfile;
                    }

                    folder += filename;

                    File.WriteAllBytes(folder, thumbnail.EncodeToPNG());
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    // Clearing filename after a write error stops the archive from pointing at a
                    // file that was never written.
                    filename = "";
                }                
            }
            //The archive is then updated with the thumbnail name
            if (filename != "")
            {
                // Every archive item whose id matches the loaded content gets the new thumbnail
                // name.
                foreach (ArchiveContent ci in Data.Archive.items)
                {
                    if (ci.id == _id)
                    {
                        ci.thumbnail = filename;
                    }
                }
            }
            //And saves the archive
            Data.SaveArchive();

            // Raised after the archive is saved, even when no thumbnail could be stored.
            onElementLoaded.Invoke(_go);
        }

        private void LaunchModelPicker()
        {
            // Filters the native picker by broad MIME groups, then checks the extension after
            // copying the file into local_path.
            NativeFilePicker.PickFile((path) =>
            {
                if (path == null)
                {
                    Debug.Log("Operation cancelled");
                    return;
                }
                else
                {
                    //Supplementary files can't be loaded externally
                    string filename;
                    // A trailing ".bin" is dropped from the destination name only. For example,
                    // picking "model.glb.bin" copies its bytes to "model.glb" in local_path.
                    if (path.EndsWith(".bin"))
                    {
                        filename = path.Substring(0, path.Length - 4);                        
                    }
                    else
                    {
                        filename = path;
                    }

                    // overwrite is true, so an earlier local copy with the same name is replaced.
                    File.Copy(path, Utils.local_path + Path.GetFileName(filename), true);
                    // From here on, path points at the local copy, so the format check, the upload
                    // and the final delete all act on that copy.
                    path = Utils.local_path + Path.GetFileName(filename);

                    //Check file format
                    if (!path.ToLower().EndsWith(".zip") && !path.ToLower().EndsWith(".obj") && !path.ToLower().EndsWith(".gltf") && !path.ToLower().EndsWith(".glb") && !path.ToLower().EndsWith(".stl") && !path.ToLower().EndsWith(".3mf") && !path.ToLower().EndsWith(".fbx") && !path.ToLower().EndsWith(".ply"))
                    {
                        // The localized error text and the list of supported formats are joined
                        // into one message.
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_format") +
                            LanguageHandler.Instance.GetString("message_format_models"), () => { });
                        return;
                    }

                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(path);
                    if (ci.id == -1 || ci.path == "")
                    {
                        Debug.LogError("Error loading model");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check_model"), () => { });
                        CancelLoading();
                        return;
                    }
                    // Same as the browser route: a successful model load goes on to
                    // TakeModelScreenShot, which raises onElementLoaded.
                    StartCoroutine(view3DHandler.LoadModel(ci.path, ci.id, (go) =>
                    {
                        if (go != null)
                        {
                            StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }
                // Reached only after the upload check passed and the loader coroutine was started.
                // The earlier returns skip this delete.
                File.Delete(path);
            }, new string[] { "application/*", "chemical/*" });
        }

        /// <summary>
        /// Clears every subscriber to this loader's two events, then detaches the audio handler
        /// from the helper.
        /// </summary>
        private void OnDestroy()
        {
            // Removes the listeners added to this loader's own events, and its own from the helper.
            onElementLoaded.RemoveAllListeners();
            onElementFailed.RemoveAllListeners();
            // The helper is located with FindObjectOfType, which only finds active objects. When
            // none is found, removal is skipped.
            MultimediaHelper helper = FindObjectOfType<MultimediaHelper>();
            if (helper != null)
                helper.onFinished.RemoveListener(onAudioFinished);
        }
        #endregion
    }
}

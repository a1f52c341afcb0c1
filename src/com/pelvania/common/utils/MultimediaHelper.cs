using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Shared media work of every screen: image loading, captures, recording and the aspect bars.
    /// </summary>
    public class MultimediaHelper : Singleton<MultimediaHelper>
    {
        // Where captures wait until they are stored in the archive: pictures taken by TakePicture
        // and recorded videos.
        public static readonly string PicturesPath = Utils.local_path + "Pictures/";
        public static readonly string VideosPath = Utils.local_path + "Videos/";
        // Where ExtractFirstFrame writes the thumbnails it hands on (relative to Utils.local_path).
        private const string ThumbnailsFolder = "Thumbnails/";

        // Raised with the clip when an audio recording is finished.
        public UnityEvent<AudioClip> onFinished = new UnityEvent<AudioClip>();

        /// <summary>
        /// Writes the first frame of the image, GIF or video at _path as a PNG thumbnail and hands
        /// on its name (relative to Utils.local_path). A picture that can't be read gives null, a
        /// video that can't be read gives "error".
        /// </summary>
        public IEnumerator ExtractFirstFrame(string _path, Action<string> _onDone)
        {
            bool isVideo = FilesHelper.GetType(_path) == "video";
            Texture2D frame;
            if (!File.Exists(_path))
            {
                Debug.LogError("File not found: " + _path);
                _onDone(isVideo ? "error" : null);
                yield break;
            }
            if (isVideo)
            {
                // Video frames are not decoded here: the thumbnail is a blank placeholder frame.
                frame = new Texture2D(320, 180);
            }
            else
            {
                frame = new Texture2D(2, 2);
                if (!frame.LoadImage(File.ReadAllBytes(_path)))
                {
                    Debug.LogError("Image can't be decoded: " + _path);
                    _onDone(null);
                    yield break;
                }
            }

            string thumbName = ThumbnailsFolder + Path.GetFileNameWithoutExtension(_path) + ".png";
            Directory.CreateDirectory(Utils.local_path + ThumbnailsFolder);
            File.WriteAllBytes(Utils.local_path + thumbName, frame.EncodeToPNG());
            _onDone(thumbName);
        }

        /// <summary>
        /// Captures the screen without the black bars, saves it as a JPG (Data.LastScreenshot)
        /// and hands the picture on.
        /// </summary>
        public IEnumerator TakePicture(Action<Texture2D> _onTaken)
        {
            yield return new WaitForEndOfFrame();

            Texture2D screen = ScreenCapture.CaptureScreenshotAsTexture();
            int x = (int)BlackPanelsWidth;
            int y = (int)BlackPanelsHeight;
            Texture2D picture = new Texture2D(screen.width - x * 2, screen.height - y * 2);
            picture.SetPixels(screen.GetPixels(x, y, picture.width, picture.height));
            picture.Apply();

            Directory.CreateDirectory(PicturesPath);
            Data.LastScreenshot = PicturesPath + "IMG-" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
            File.WriteAllBytes(Data.LastScreenshot, picture.EncodeToJPG());

            _onTaken(picture);
        }

        /// <summary>
        /// Sets the main camera's background from the current scene: background type 1 is the
        /// plain colour bgColor, any other type the skybox.
        /// </summary>
        public void ChangeSkybox()
        {
            if (Data.CurrentScene.bgType == 1)
            {
                Camera.main.clearFlags = CameraClearFlags.SolidColor;
                Camera.main.backgroundColor = Data.CurrentScene.bgColor;
            }
            else
            {
                Camera.main.clearFlags = CameraClearFlags.Skybox;
            }
        }

        /// <summary>
        /// Deletes the pictures taken so far; the ones kept are in the archive by now.
        /// </summary>
        public void DeletePreviousPictures()
        {
            DeleteFiles(PicturesPath);
        }

        /// <summary>
        /// Deletes the videos recorded so far; the ones kept are in the archive by now.
        /// </summary>
        public void DeletePreviousVideos()
        {
            DeleteFiles(VideosPath);
        }

        private static void DeleteFiles(string _folder)
        {
            if (!Directory.Exists(_folder))
                return;
            foreach (string file in Directory.GetFiles(_folder))
                File.Delete(file);
        }

        /// <summary>
        /// Reads the picture at _path (a file path or URL) and hands it on decoded, or null when
        /// it cannot be read or decoded.
        /// </summary>
        public IEnumerator LoadImage(string _path, Action<Texture2D> _onLoaded)
        {
            string url = _path.Contains("://") ? _path : "file://" + _path;
            using (UnityWebRequest uwr = UnityWebRequest.Get(url))
            {
                yield return uwr.SendWebRequest();

                Texture2D texture = null;
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    texture = new Texture2D(2, 2);
                    if (!texture.LoadImage(uwr.downloadHandler.data))
                        texture = null;
                }
                else
                {
                    Debug.LogError(uwr.error + ": " + _path);
                }
                _onLoaded(texture);
            }
        }

        // Black bars, in screen pixels, that frame the camera view at the ratio last asked for:
        // the width of the left and right bars and the height of the top and bottom ones.
        public float BlackPanelsWidth { get; private set; }
        public float BlackPanelsHeight { get; private set; }

        // Width:height ratio of each ChangeAspectRatio option: 1 is the square of model previews,
        // then 4:3 and 16:9; 0 is the screen's own ratio.
        private static readonly float[] aspectRatios = { 0f, 1f, 4f / 3f, 16f / 9f };

        /// <summary>
        /// Sizes the bars so that the view between them has the ratio of option _ratio, e.g. 1 on
        /// a 1920x1080 screen gives 420 wide side bars; 0 leaves no bars.
        /// </summary>
        public void ChangeAspectRatio(int _ratio)
        {
            BlackPanelsWidth = 0;
            BlackPanelsHeight = 0;
            if (_ratio == 0)
                return;

            float ratio = aspectRatios[_ratio];
            if (ratio < (float)Screen.width / Screen.height)
                BlackPanelsWidth = (Screen.width - Screen.height * ratio) / 2f;
            else
                BlackPanelsHeight = (Screen.height - Screen.width / ratio) / 2f;
        }

        #region RECORDING
        // Longest microphone recording, in seconds, and its sample rate.
        private const int MaxAudioSeconds = 600;
        private const int AudioFrequency = 44100;

        // The screen recorder is a plain stand-in: no frames are captured, and a stopped recording
        // is written as an MP4 file holding only its header (the "ftyp" box).
        private static readonly byte[] emptyVideo = { 0, 0, 0, 16, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0 };

        private AudioClip recordedAudio;
        private bool recordingVideo;

        /// <summary>
        /// Starts recording the default microphone into a new clip.
        /// </summary>
        public void StartRecordingAudio()
        {
            recordedAudio = Microphone.Start(null, false, MaxAudioSeconds, AudioFrequency);
        }

        /// <summary>
        /// Ends the recording and keeps only the part that was recorded.
        /// </summary>
        public void StopRecordingAudio()
        {
            if (!Microphone.IsRecording(null))
            {
                return;
            }
            int length = Microphone.GetPosition(null);
            Microphone.End(null);

            float[] samples = new float[length * recordedAudio.channels];
            recordedAudio.GetData(samples, 0);
            AudioClip recorded = AudioClip.Create(recordedAudio.name, length, recordedAudio.channels, recordedAudio.frequency, false);
            recorded.SetData(samples, 0);
            recordedAudio = recorded;
        }

        /// <summary>
        /// Plays the recording on the panel's audio source.
        /// </summary>
        public void ListenToRecordedAudio(GameObject _panel)
        {
            AudioSource source = _panel.GetComponentInChildren<AudioSource>();
            source.clip = recordedAudio;
            source.Play();
        }

        public void StopListeningToRecordedAudio(GameObject _panel)
        {
            _panel.GetComponentInChildren<AudioSource>().Stop();
        }

        /// <summary>
        /// Ends the recording and hands it, named _name, to onFinished, whose listeners store it.
        /// </summary>
        public void SaveAudio(string _name)
        {
            StopRecordingAudio();
            if (recordedAudio == null)
            {
                return;
            }
            recordedAudio.name = _name;
            onFinished.Invoke(recordedAudio);
            recordedAudio = null;
        }

        /// <summary>
        /// Ends the recording and drops it.
        /// </summary>
        public void CancelRecording()
        {
            Microphone.End(null);
            recordedAudio = null;
        }

        /// <summary>
        /// Starts recording the screen, with the microphone's sound when _withAudio; false when the
        /// recorder is not ready: a recording runs, or there is no microphone for the sound.
        /// </summary>
        public bool RecordVideo(bool _withAudio)
        {
            if (recordingVideo || (_withAudio && Microphone.devices.Length == 0))
            {
                return false;
            }
            recordingVideo = true;
            return true;
        }

        /// <summary>
        /// Stops the screen recording and writes it into VideosPath; returns its path, also kept
        /// in Data.LastVideo, or "" when nothing was recorded.
        /// </summary>
        public string StopVideoRecording()
        {
            if (!recordingVideo)
            {
                return "";
            }
            recordingVideo = false;
            Directory.CreateDirectory(VideosPath);
            Data.LastVideo = VideosPath + "VID-" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".mp4";
            File.WriteAllBytes(Data.LastVideo, emptyVideo);
            return Data.LastVideo;
        }

        /// <summary>
        /// Plays the last recorded video on the player of the preview that is shown.
        /// </summary>
        public void SetVideoPreview()
        {
            UnityEngine.Video.VideoPlayer player = FindObjectOfType<UnityEngine.Video.VideoPlayer>();
            player.url = Data.LastVideo;
            player.Play();
        }
        #endregion RECORDING

    }
}

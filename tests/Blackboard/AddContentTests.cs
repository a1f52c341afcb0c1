/*
 * Runs the content loader end to end through a Board fixture. Each test picks a path with
 * Board.Pick, then either starts one of the loader's coroutines or calls its direct Load or Save
 * method, and advances the engine with Host.RunFrame, RunFrames or RunUntil. It then checks the
 * items stored in Data.Archive, the objects in board.Loaded, and the text the modal shows.
 * PlayerPrefs and Data.CurrentContentType are set inside a test wherever the outcome depends on
 * them.
 */
using System;
using System.IO;
using com.pelvania.common.data;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Tests.Blackboard
{
    public class AddContentTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// Board.
        /// </summary>
        private readonly Board board = new Board();
        private readonly string archive = Utils.local_server_archive;

        /// <summary>
        /// Assertions compare against localized text from keys, so they hold in whatever language
        /// is current.
        /// </summary>
        private static string Text(string _key) => LanguageHandler.Instance.GetString(_key);

        [Fact]
        public void FileBrowserMarkerIsArchivedAndBuiltOnTheMarker()
        {
            Board.Pick(board.Picture("tree.png"));
            board.Loader.StartCoroutine(board.Loader.LoadMarkerCoroutine());
            Host.RunFrame();

            // A marker picked from the browser is archived as a concept, and tree.png is split
            // into name tree and extension png.
            Assert.Equal(("concept", "tree", "png"), (board.Last.type, board.Last.name, board.Last.extension));
            GameObject marker = Assert.Single(board.Loaded);
            Assert.Same(board.View3D.markers[0], marker.transform.parent);
            Assert.Equal(4, marker.GetComponent<RawImage>().texture.width);
        }

        [Fact]
        public void ImagesGifsAndVideosKeepTheirFirstFrameAsThumbnail()
        {
            Data.CurrentContentType = Data.ContentType.image;
            // spin.gif is given explicit file bytes rather than a picture made by Board.Picture.
            Board.Pick(board.File("spin.gif", Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7")));
            board.Loader.StartCoroutine(board.Loader.LoadImageCoroutine());
            Board.Pick(board.Picture("leaf.png"));
            board.Loader.StartCoroutine(board.Loader.LoadImageCoroutine());
            Data.CurrentContentType = Data.ContentType.video;
            Board.Pick(board.File("clip.mp4"));
            board.Loader.StartCoroutine(board.Loader.LoadVideoCoroutine());
            Host.RunFrame();

            // Loaded follows the order the loads were started, and each thumbnail keeps the base
            // name with a png extension, so clip.mp4 becomes clip.png.
            Assert.Equal(new[] { "gif", "image", "video" }, board.Loaded.ConvertAll(_go => FilesHelper.GetType(_go.name)));
            Assert.Equal(new[] { "spin.png", "leaf.png", "clip.png" }, Array.ConvertAll(Data.Archive.items, _i => _i.thumbnail));
            // The player's url points at the archive copy under videos/, not at the picked file.
            Assert.Equal(archive + "videos/clip.mp4", board.Loaded[2].GetComponent<VideoPlayer>().url);
        }

        [Fact]
        public void GalleryAndPickersRefuseOtherFormatsWithAWarningAndUnreadableFilesFailWithAnError()
        {
            // Each picker checks the extension before reading anything: gif is refused for
            // markers, bmp for images and avi for videos, each with only its format warning.
            Board.Pick(board.Picture("marker.gif"));
            board.Loader.LoadMarker();
            Assert.Equal(Text("message_format_markers"), board.AcceptMessage());
            Board.Pick(board.Picture("photo.bmp"));
            board.Loader.LoadImage();
            Assert.Equal(Text("message_format_images"), board.AcceptMessage());
            Board.Pick(board.File("film.avi"));
            board.Loader.LoadVideo();
            Assert.Equal(Text("message_format_videos"), board.AcceptMessage());
            // With the model reminder set to 1, an unreadable model shows the error text followed
            // by the model format list.
            PlayerPrefs.SetInt(Prefs.PPrefs_modelTypes, 1);
            Board.Pick(board.File("notes.txt"));
            board.Loader.LoadModel();
            Assert.Equal(Text("error_format") + Text("message_format_models"), board.AcceptMessage());

            // Refused before it is stored.
            Board.Pick(board.File("broken.png"));
            board.Loader.LoadImage();
            Assert.Equal(Text("error_loading_check"), board.AcceptMessage());
            Assert.Empty(Data.Archive.items);

            // Stored, then reported by id.
            Board.Pick(board.Source + "broken.png");
            // A full source path goes through the marker coroutine, which archives the item before
            // the failure, so Failed holds that item's id.
            board.Loader.StartCoroutine(board.Loader.LoadMarkerCoroutine());
            Host.RunFrame();
            Assert.Equal(new[] { board.Last.id }, board.Failed);

            // Dropped without a message.
            Data.LastVideo = board.Source + "gone.mp4";
            board.Loader.SaveVideo();
            Host.RunFrame();
            // The single item is the broken marker from above; the missing video adds nothing to
            // the archive or to Loaded.
            Assert.Single(Data.Archive.items);
            Assert.Empty(board.Loaded);
        }

        [Fact]
        public void AudioComesFromBrowserPickerAndRecordings()
        {
            Data.CurrentContentType = Data.ContentType.audio;
            Board.Pick(board.File("song.mp3"));
            board.Loader.StartCoroutine(board.Loader.LoadAudioCoroutine());
            // Audio loads over several frames, so the test runs frames until the count grows
            // rather than running a fixed number.
            Host.RunUntil(() => board.Loaded.Count == 1);
            Board.Pick(board.File("bell.wav"));
            board.Loader.LoadAudio();
            Host.RunUntil(() => board.Loaded.Count == 2);

            // A clip of 3 samples, 2 channels and 8000 Hz; invoking onFinished hands it to the
            // loader as a finished recording.
            AudioClip clip = AudioClip.Create("REC-1", 3, 2, 8000, false);
            Directory.CreateDirectory(Utils.audio_path);
            // A leftover file in the recordings folder, which the loader is expected to clear once
            // the recording is stored.
            File.WriteAllText(Utils.audio_path + "old.wav", "");
            MultimediaHelper.Instance.onFinished.Invoke(clip);
            Host.RunUntil(() => board.Loaded.Count == 3);

            Assert.Equal(new[] { "song.mp3", "bell.wav", "REC-1.wav" }, board.Loaded.ConvertAll(_go => _go.name));
            Assert.Empty(Directory.GetFiles(Utils.audio_path));
            byte[] wav = File.ReadAllBytes(archive + "audios/REC-1.wav");
            // In a canonical WAV header, bytes 22 to 23 hold the channel count and bytes 24 to 27
            // the sample rate, so the expected values are 2 and 8000.
            Assert.Equal((2, 8000), (BitConverter.ToInt16(wav, 22), BitConverter.ToInt32(wav, 24)));

            // A destroyed loader stores no more recordings.
            UnityEngine.Object.Destroy(board.Loader.gameObject);
            // A frame is run so the destruction takes effect before the recording is raised again.
            Host.RunFrame();
            MultimediaHelper.Instance.onFinished.Invoke(clip);
            Assert.Equal(3, Data.Archive.items.Length);
        }

        [Fact]
        public void ModelCountsAsLoadedOnceItsPreviewIsSavedAndThePickerRemindsTheFormatsUntilToldNotTo()
        {
            Data.CurrentContentType = Data.ContentType.model;
            Board.Pick(board.File("robot.obj"));
            board.Loader.StartCoroutine(board.Loader.LoadModelCoroutine());
            // RunUntil returns true only if a frame came when Camera.main was null, and at that
            // point the model does not yet count as loaded.
            Assert.True(Host.RunUntil(() => Camera.main == null));
            Assert.Empty(board.Loaded);

            Host.RunUntil(() => board.Loaded.Count == 1);
            Assert.Same(board.View3D.markers[0], board.Loaded[0].transform.parent);
            Assert.NotNull(Camera.main);
            // After the preview the model's holder is hidden again, the View canvas is enabled and
            // the main camera is back.
            Assert.False(board.Loader.modelRoot.parent.gameObject.activeSelf);
            Assert.True(GameObject.Find("View").GetComponent<Canvas>().enabled);
            Assert.Equal("robot.png", board.Last.thumbnail);
            Assert.True(File.Exists(archive + "models/obj/thumbnails/robot.png"));

            // A value of 0 means the format reminder is still due, so LoadModel shows it before it
            // loads anything.
            PlayerPrefs.SetInt(Prefs.PPrefs_modelTypes, 0);
            Board.Pick(board.File("car.glb.bin"));
            board.Loader.LoadModel();
            Assert.Equal(Text("message_format_models"), board.AcceptMessage());
            // Ticking the toggle under the don't-show button before Accept stores 1, and the load
            // then goes ahead.
            board.Modal.dontShowButton.GetComponentInChildren<Toggle>().isOn = true;
            board.Modal.Accept();
            Host.RunUntil(() => board.Loaded.Count == 2);
            Assert.Equal(1, PlayerPrefs.GetInt(Prefs.PPrefs_modelTypes, 0));
            // car.glb.bin loads under the name car.glb with a gltf thumbnail, and no car.glb file
            // is left in the local path.
            Assert.Equal("car.glb", board.Loaded[1].name);
            Assert.True(File.Exists(archive + "models/gltf/thumbnails/car.png"));
            Assert.False(File.Exists(Utils.local_path + "car.glb"));
        }

        [Fact]
        public void CapturesAreStoredAsConceptImageVideoOrScenePicture()
        {
            Texture2D picture = null;
            // Captured before any content type is set in this test, this picture is expected to be
            // archived as a concept.
            board.Loader.StartCoroutine(MultimediaHelper.Instance.TakePicture(_t => picture = _t));
            Host.RunFrame();
            board.Loader.SavePicture();
            Data.CurrentContentType = Data.ContentType.image;
            board.Loader.StartCoroutine(MultimediaHelper.Instance.TakePicture(_t => picture = _t));
            Host.RunFrame();
            board.Loader.SavePicture();
            Data.LastVideo = board.File("VID-1.mp4");
            Data.CurrentContentType = Data.ContentType.video;
            board.Loader.SaveVideo();
            Host.RunFrame();

            Assert.Equal(new[] { "concept", "image", "video" }, Array.ConvertAll(Data.Archive.items, _i => _i.type));
            // Only the image capture gets an ElementDataHandler, not the concept capture.
            Assert.Null(board.Loaded[0].GetComponent<ElementDataHandler>());
            Assert.NotNull(board.Loaded[1].GetComponent<ElementDataHandler>());

            // Saving a scene thumbnail is expected to return true and to archive a scene item
            // named Scene3 for scene id 3.
            Assert.True(board.Loader.SaveSceneThumbnail(picture));
            Assert.Equal((3, "scene", "Scene3"), (Data.CurrentScene.id, board.Last.type, board.Last.name));
        }

        [Fact]
        public void WithSeveralMarkersTheElementWaitsForItsMarkerUntilCancelled()
        {
            // With one marker a cancelled pick changes nothing.
            board.View3D.WaitingForMarker = true;
            // An empty path stands for a pick that was cancelled.
            Board.Pick("");
            board.Loader.LoadMarker();
            Assert.True(board.View3D.WaitingForMarker);

            // This board has two markers, so a marker load leaves the element waiting until
            // CancelLoading is called.
            Board two = new Board(2);
            Board.Pick(two.Picture("a.png"));
            two.Loader.StartCoroutine(two.Loader.LoadMarkerCoroutine());
            // Frames run on both sides of CancelLoading, so the cancel arrives during the load and
            // has time to take effect.
            Host.RunFrames(3);
            two.Loader.CancelLoading();
            Host.RunFrames(3);
            Assert.False(two.View3D.WaitingForMarker);
            Assert.Empty(two.Loaded);
        }
    }
}

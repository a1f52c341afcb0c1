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
        private readonly Board board = new Board();
        private readonly string archive = Utils.local_server_archive;

        private static string Text(string _key) => LanguageHandler.Instance.GetString(_key);

        [Fact]
        public void FileBrowserMarkerIsArchivedAndBuiltOnTheMarker()
        {
            Board.Pick(board.Picture("tree.png"));
            board.Loader.StartCoroutine(board.Loader.LoadMarkerCoroutine());
            Host.RunFrame();

            Assert.Equal(("concept", "tree", "png"), (board.Last.type, board.Last.name, board.Last.extension));
            GameObject marker = Assert.Single(board.Loaded);
            Assert.Equal("tree.png", marker.name);
            Assert.Same(board.View3D.markers[0], marker.transform.parent);
            Assert.Equal(4, marker.GetComponent<RawImage>().texture.width);
            Assert.Null(marker.GetComponent<ElementDataHandler>());
        }

        [Fact]
        public void ImagesGifsAndVideosKeepTheirFirstFrameAsThumbnail()
        {
            Data.CurrentContentType = Data.ContentType.image;
            Board.Pick(board.File("spin.gif", Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7")));
            board.Loader.StartCoroutine(board.Loader.LoadImageCoroutine());
            Board.Pick(board.Picture("leaf.png"));
            board.Loader.StartCoroutine(board.Loader.LoadImageCoroutine());
            Data.CurrentContentType = Data.ContentType.video;
            Board.Pick(board.File("clip.mp4", new byte[] { 1, 2, 3 }));
            board.Loader.StartCoroutine(board.Loader.LoadVideoCoroutine());
            Host.RunFrame();

            Assert.Equal(new[] { "gif", "image", "video" }, board.Loaded.ConvertAll(_go => FilesHelper.GetType(_go.name)));
            Assert.Equal(new[] { "spin.png", "leaf.png", "clip.png" }, Array.ConvertAll(Data.Archive.items, _i => _i.thumbnail));
            Texture2D thumb = new Texture2D(2, 2);
            Assert.True(thumb.LoadImage(File.ReadAllBytes(archive + "images/thumbnails/leaf.png")));
            Assert.Equal((4, 2), (thumb.width, thumb.height));
            Assert.True(File.Exists(archive + "videos/thumbnails/clip.png"));
            Assert.Equal(archive + "videos/clip.mp4", board.Loaded[2].GetComponent<VideoPlayer>().url);
            Assert.False(board.Loaded[2].GetComponent<VideoDataHandler>().Loop);
        }

        [Fact]
        public void GalleryAndPickersRefuseOtherFormatsWithAWarning()
        {
            Board.Pick(board.Picture("marker.gif"));
            board.Loader.LoadMarker();
            Assert.Equal(Text("message_format_markers"), board.Accept());
            Board.Pick(board.Picture("photo.bmp"));
            board.Loader.LoadImage();
            Assert.Equal(Text("message_format_images"), board.Accept());
            Board.Pick(board.File("film.avi", new byte[1]));
            board.Loader.LoadVideo();
            Assert.Equal(Text("message_format_videos"), board.Accept());
            PlayerPrefs.SetInt(Prefs.PPrefs_modelTypes, 1);
            Board.Pick(board.File("notes.txt", new byte[1]));
            board.Loader.LoadModel();
            Assert.Equal(Text("error_format") + Text("message_format_models"), board.Accept());
            Host.RunFrame();

            Assert.Empty(Data.Archive.items);
            Assert.Empty(board.Loaded);
        }

        [Fact]
        public void UnreadableFilesFailWithAnError()
        {
            // A still that can't be decoded is refused before it is stored.
            Board.Pick(board.File("broken.png", new byte[] { 1, 2, 3 }));
            board.Loader.LoadImage();
            Assert.Equal(Text("error_loading_check"), board.Accept());
            Assert.Empty(Data.Archive.items);

            // A marker is stored first; when it can't be built its id is reported.
            Board.Pick(board.Source + "broken.png");
            board.Loader.StartCoroutine(board.Loader.LoadMarkerCoroutine());
            Host.RunFrame();
            Assert.Equal(new[] { board.Last.id }, board.Failed);

            // A video that can't be read is dropped without a message.
            Data.LastVideo = board.Source + "gone.mp4";
            board.Loader.SaveVideo();
            Host.RunFrame();
            Assert.Single(Data.Archive.items);
            Assert.Empty(board.Loaded);
        }

        [Fact]
        public void AudioComesFromBrowserPickerAndRecordings()
        {
            Data.CurrentContentType = Data.ContentType.audio;
            Board.Pick(board.File("song.mp3", new byte[] { 9, 9 }));
            board.Loader.StartCoroutine(board.Loader.LoadAudioCoroutine());
            Host.RunUntil(() => board.Loaded.Count == 1);
            Board.Pick(board.File("bell.wav", new byte[] { 9 }));
            board.Loader.LoadAudio();
            Host.RunUntil(() => board.Loaded.Count == 2);

            AudioClip clip = AudioClip.Create("REC-1", 3, 2, 8000, false);
            clip.SetData(new[] { 0f, 1f, -1f, 0.5f, 2f, -0.25f }, 0);
            Directory.CreateDirectory(Utils.audio_path);
            File.WriteAllText(Utils.audio_path + "old.wav", "");
            MultimediaHelper.Instance.onFinished.Invoke(clip);
            Host.RunUntil(() => board.Loaded.Count == 3);

            Assert.Equal(new[] { "song.mp3", "bell.wav", "REC-1.wav" }, board.Loaded.ConvertAll(_go => _go.name));
            Assert.All(board.Loaded, _go => Assert.False(_go.GetComponent<AudioDataHandler>().Loop));
            Assert.Equal("REC-1", board.Loaded[2].GetComponent<AudioSource>().clip.name);
            Assert.Empty(Directory.GetFiles(Utils.audio_path));
            // 16-bit PCM, 2 channels at 8000 Hz, samples clamped to -1..1
            byte[] wav = File.ReadAllBytes(archive + "audios/REC-1.wav");
            BinaryReader reader = new BinaryReader(new MemoryStream(wav, 22, wav.Length - 22));
            Assert.Equal((2, 8000), ((int)reader.ReadInt16(), reader.ReadInt32()));
            reader.BaseStream.Position = 44 - 22 - 4;
            Assert.Equal(12, reader.ReadInt32());
            short[] samples = new short[6];
            for (int i = 0; i < 6; i++)
                samples[i] = reader.ReadInt16();
            Assert.Equal(new short[] { 0, 32767, -32767, 16383, 32767, -8191 }, samples);
        }

        [Fact]
        public void ModelCountsAsLoadedOnceItsPreviewIsSaved()
        {
            Data.CurrentContentType = Data.ContentType.model;
            Board.Pick(board.File("robot.obj", new byte[] { 1 }));
            board.Loader.StartCoroutine(board.Loader.LoadModelCoroutine());
            Assert.True(Host.RunUntil(() => Camera.main == null));
            Assert.Empty(board.Loaded);

            Host.RunUntil(() => board.Loaded.Count == 1);
            GameObject model = board.Loaded[0];
            Assert.Same(board.View3D.markers[0], model.transform.parent);
            Assert.NotNull(Camera.main);
            Assert.False(board.Loader.modelRoot.parent.gameObject.activeSelf);
            Assert.True(GameObject.Find("View").GetComponent<Canvas>().enabled);
            Assert.Equal("robot.png", board.Last.thumbnail);
            Texture2D preview = new Texture2D(2, 2);
            preview.LoadImage(File.ReadAllBytes(archive + "models/obj/thumbnails/robot.png"));
            Assert.Equal((1080, 1080), (preview.width, preview.height));
        }

        [Fact]
        public void ModelPickerRemindsTheFormatsUntilToldNotTo()
        {
            Data.CurrentContentType = Data.ContentType.model;
            PlayerPrefs.SetInt(Prefs.PPrefs_modelTypes, 0);
            Board.Pick(board.File("car.gltf.bin", new byte[] { 1 }));
            board.Loader.LoadModel();
            Assert.Equal(Text("message_format_models"), board.Accept());
            board.Modal.dontShowButton.GetComponentInChildren<Toggle>().isOn = true;
            board.Modal.Accept();
            Host.RunUntil(() => board.Loaded.Count == 1);

            Assert.Equal(1, PlayerPrefs.GetInt(Prefs.PPrefs_modelTypes, 0));
            Assert.Equal("car.gltf", board.Loaded[0].name);
            Assert.True(File.Exists(archive + "models/gltf/car.gltf"));
            Assert.False(File.Exists(Utils.local_path + "car.gltf"));

            Board.Pick(board.File("van.glb", new byte[] { 1 }));
            board.Loader.LoadModel();
            Host.RunUntil(() => board.Loaded.Count == 2);
            Assert.True(File.Exists(archive + "models/gltf/thumbnails/van.png"));
        }

        [Fact]
        public void CapturesAreStoredAsConceptImageVideoOrScenePicture()
        {
            Texture2D picture = null;
            MultimediaHelper.Instance.ChangeAspectRatio(2);
            board.Loader.StartCoroutine(MultimediaHelper.Instance.TakePicture(_t => picture = _t));
            Host.RunFrame();
            Assert.Equal((1440, 1080), (picture.width, picture.height));

            board.Loader.SavePicture();
            Data.CurrentContentType = Data.ContentType.image;
            board.Loader.StartCoroutine(MultimediaHelper.Instance.TakePicture(_t => picture = _t));
            Host.RunFrame();
            board.Loader.SavePicture();
            Directory.CreateDirectory(MultimediaHelper.VideosPath);
            Data.LastVideo = MultimediaHelper.VideosPath + "VID-1.mp4";
            File.WriteAllBytes(Data.LastVideo, new byte[] { 1 });
            Data.CurrentContentType = Data.ContentType.video;
            board.Loader.SaveVideo();
            Host.RunFrame();

            Assert.Equal(new[] { "concept", "image", "video" }, Array.ConvertAll(Data.Archive.items, _i => _i.type));
            Assert.Null(board.Loaded[0].GetComponent<ElementDataHandler>());
            Assert.NotNull(board.Loaded[1].GetComponent<ElementDataHandler>());
            Assert.NotNull(board.Loaded[2].GetComponent<VideoPlayer>());
            Assert.Empty(Directory.GetFiles(MultimediaHelper.PicturesPath));
            Assert.Empty(Directory.GetFiles(MultimediaHelper.VideosPath));

            // The scene's picture takes the next archive id as the scene's.
            Assert.True(board.Loader.SaveSceneThumbnail(picture));
            Assert.Equal((3, "scene", "Scene3"), (Data.CurrentScene.id, board.Last.type, board.Last.name));
            Assert.True(File.Exists(archive + "scenes/Scene3.jpg"));
        }

        [Fact]
        public void WithSeveralMarkersTheElementWaitsForItsMarkerUntilCancelled()
        {
            // A cancelled pick with one marker leaves the board as it is.
            board.View3D.WaitingForMarker = true;
            Board.Pick("");
            board.Loader.LoadMarker();
            Assert.True(board.View3D.WaitingForMarker);

            Board two = new Board(2);
            int requested = 0;
            two.View3D.onMarkerRequested.AddListener(() => requested++);
            Board.Pick(two.Picture("a.png"));
            two.Loader.StartCoroutine(two.Loader.LoadMarkerCoroutine());
            Host.RunFrames(3);
            Assert.True(two.View3D.WaitingForMarker);
            Assert.Empty(two.Loaded);

            two.View3D.CurrentMarker = 1;
            two.View3D.OnMarkerSelected();
            Host.RunFrame();
            Assert.Same(two.View3D.markers[1], Assert.Single(two.Loaded).transform.parent);

            Board.Pick(two.Picture("b.png"));
            two.Loader.StartCoroutine(two.Loader.LoadMarkerCoroutine());
            Host.RunFrames(3);
            two.Loader.CancelLoading();
            Host.RunFrames(3);
            Assert.Equal(2, requested);
            Assert.False(two.View3D.WaitingForMarker);
            Assert.Single(two.Loaded);
            Assert.Equal(0, two.View3D.markers[1].childCount - 1);
        }
    }
}

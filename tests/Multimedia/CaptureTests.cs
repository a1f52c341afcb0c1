using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using Tests.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static easyar.ARSession;

namespace Tests.Multimedia
{
    /// <summary>
    /// J22: pictures, audio and video captured on the Multimedia screen, files imported through its
    /// loader, and the screen's own rules.
    /// </summary>
    public class CaptureTests
    {
        private readonly MultimediaScene scene;
        private readonly TMP_InputField field;

        public CaptureTests()
        {
            MultimediaScene.Prepare();
            scene = new MultimediaScene();
            field = StartScene.Go("NameField", null, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        }

        private static Vector2 Bar(MultimediaScene _scene, string _name)
        {
            return _scene.View.cameraPanel.transform.Find(_name).GetComponent<RectTransform>().sizeDelta;
        }

        [Fact]
        public void APictureFromTheCameraIsArchivedAsTheOpenTypeOrDropped()
        {
            scene.Main.MarkerPicture();
            Assert.True(scene.Session.gameObject.activeSelf);
            Assert.Equal(ARHorizontalFlipMode.None, scene.Session.HorizontalFlipFront);
            Assert.False(scene.View.mainPanel.activeSelf);
            Assert.True(scene.View.aspectRatioPanel.activeSelf);

            // Square pictures: 420 wide side bars on a 1920x1080 screen, each bar keeping its other side.
            scene.Main.ChangeAspectRatio(1);
            Assert.Equal(new Vector2(420, 7), Bar(scene, "BlackLeft"));
            Assert.Equal(new Vector2(7, 0), Bar(scene, "BlackTop"));
            scene.Main.TakePicture();
            Assert.True(Host.RunUntil(() => scene.View.screenshotPanel.activeSelf, 10));
            RawImage shot = scene.View.screenshotPanel.GetComponentInChildren<RawImage>();
            Assert.Equal(new Vector2(1080, 1080), shot.GetComponent<RectTransform>().sizeDelta);

            scene.Main.SavePicture();
            Host.RunFrame();
            ArchiveContent marker = Data.ArchiveConcepts.Single();
            Assert.True(File.Exists(FilesHelper.GetContentURL(marker)));
            Assert.Empty(Directory.GetFiles(MultimediaHelper.PicturesPath));
            Assert.Equal(ARHorizontalFlipMode.Target, scene.Session.HorizontalFlipFront);
            Assert.False(scene.Session.gameObject.activeSelf);
            Assert.True(scene.View.mainPanel.activeSelf);
            Assert.Equal(new[] { marker.id.ToString() }, scene.Elements().Select(_e => _e.name));

            // Cancel after a picture goes back to the camera; cancel there drops the pictures.
            scene.Main.ImagePicture();
            scene.Main.TakePicture();
            Host.RunFrame();
            scene.Main.CancelPicture(true);
            Assert.False(scene.View.screenshotPanel.activeSelf);
            Assert.True(scene.View.cameraPanel.activeSelf);
            scene.Main.CancelPicture(false);
            Assert.Equal("", Data.LastScreenshot);
            Assert.Empty(Directory.GetFiles(MultimediaHelper.PicturesPath));
            Assert.True(scene.View.mainPanel.activeSelf);
            Assert.Single(Data.Archive.items);
        }

        [Fact]
        public void RecordedAudioIsReplayedNamedAndArchivedAsWav()
        {
            scene.Open(2);
            scene.Main.AudioRecord();
            Assert.True(scene.View.audioPanel.activeSelf);
            scene.Main.StartAudioRecording();
            Host.RunFrames(50);
            scene.Main.StopAudioRecording();
            Host.RunFrames(5);

            scene.Main.ReplayAudio();
            AudioSource source = scene.View.audioPanel.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal(1f, source.clip.length, 3);
            scene.Main.StopAudio();
            Assert.False(source.isPlaying);

            scene.Main.SetAudioName(field);
            Assert.Matches(new Regex(@"^REC-\d{8}_\d{4}$"), field.text);
            scene.Main.SaveAudio(field);
            Host.RunFrame();
            ArchiveContent audio = Data.ArchiveAudios.Single();
            Assert.Equal(field.text, audio.name);
            Assert.Equal(44 + source.clip.samples * 2, new FileInfo(FilesHelper.GetContentURL(audio)).Length);
            Assert.Empty(Directory.GetFiles(Utils.audio_path));
            Assert.Equal(new[] { audio.id.ToString() }, scene.Elements().Select(_e => _e.name));
        }

        [Fact]
        public void CancelledAudioOrNoMicrophoneArchivesNothing()
        {
            scene.Main.StartAudioRecording();
            Host.RunFrames(5);
            scene.Main.CancelAudio();
            field.text = "talk";
            scene.Main.SaveAudio(field);

            Host.MicrophoneConnected = false;
            scene.Main.StartAudioRecording();
            Assert.Contains("no microphones", Host.Errors);
            Host.RunFrames(5);
            scene.Main.SaveAudio(field);
            Host.RunFrame();
            Assert.Empty(Data.Archive.items);
        }

        [Fact]
        public void RecordedVideoIsPreviewedRenamedAndArchived()
        {
            scene.Open(3);
            scene.Main.ChangeAspectRatio(2);
            scene.Main.VideoRecord();
            Assert.True(scene.Session.gameObject.activeSelf);
            Assert.False(scene.View.cameraButton.activeSelf);
            Assert.False(scene.View.aspectRatioPanel.activeSelf);
            Assert.Equal(new Vector2(0, 7), Bar(scene, "BlackRight"));
            Assert.Equal(new Vector2(7, 0), Bar(scene, "BlackBottom"));

            scene.Main.StartVideoRecording();
            Host.RunFrames(10);
            scene.Main.StopVideoRecording();
            VideoPlayer preview = scene.View.videoPreviewPanel.GetComponent<VideoPlayer>();
            Assert.True(scene.View.videoPreviewPanel.activeSelf);
            Assert.True(preview.isPlaying);
            Assert.Equal(Data.LastVideo, preview.url);
            scene.Main.SetVideoName(field);
            Assert.Equal(Path.GetFileNameWithoutExtension(Data.LastVideo), field.text);

            field.text = "trip";
            scene.Main.SaveVideo(field);
            Assert.True(Host.RunUntil(() => Data.ArchiveVideos.Count == 1, 20));
            ArchiveContent video = Data.ArchiveVideos[0];
            Assert.Equal("trip", video.name);
            Assert.True(File.Exists(FilesHelper.GetContentURL(video)));
            Assert.True(File.Exists(FilesHelper.GetThumbnailURL(video)));
            Assert.Empty(Directory.GetFiles(MultimediaHelper.VideosPath));
            Assert.False(scene.Session.gameObject.activeSelf);
            Assert.True(scene.View.mainPanel.activeSelf);
        }

        [Fact]
        public void ARecorderThatIsNotReadyOrRecordedNothingReturnsOrWarns()
        {
            scene.Main.VideoRecord();
            scene.Main.StartVideoRecording();
            // A second start while recording fails: back to the main panel.
            scene.Main.StartVideoRecording();
            Assert.True(scene.View.mainPanel.activeSelf);
            Assert.False(scene.Session.gameObject.activeSelf);
            Assert.Contains("Recording Error: not ready \n", Host.Errors);

            scene.Main.StopVideoRecording();
            scene.Main.CancelVideo();
            Assert.Empty(Directory.GetFiles(MultimediaHelper.VideosPath));
            scene.Main.StopVideoRecording();
            Assert.Equal("The video could not be recorded.", MultimediaScene.Shown(scene.Modal.acceptWindow));
        }

        [Fact]
        public void EachLoaderArchivesThePickedFileAsTheOpenType()
        {
            string[] files =
            {
                MultimediaScene.Picture("marker.png"), MultimediaScene.Picture("pic.gif", 30, 30),
                MultimediaScene.Picked + "song.mp3", MultimediaScene.Picked + "clip.mp4", MultimediaScene.Picked + "car.obj",
            };
            for (int i = 2; i < 5; i++)
                File.WriteAllText(files[i], "data");
            System.Console.SetIn(new StringReader(string.Join("\n", files)));
            System.Action[] loaders = { scene.Main.LoadMarker, scene.Main.LoadImage, scene.Main.LoadAudio, scene.Main.LoadVideo, scene.Main.LoadModel };

            for (int i = 0; i < 5; i++)
            {
                scene.Open(i);
                loaders[i]();
                Assert.True(Host.RunUntil(() => scene.Elements().Count == 1, 20));
                ArchiveContent item = Data.Archive.items.Last();
                Assert.Equal(Data.CurrentContentType.ToString(), item.type);
                Assert.Equal(Path.GetFileNameWithoutExtension(files[i]), item.name);
                Assert.True(File.Exists(FilesHelper.GetContentURL(item)));
            }
            // Images and videos keep their first frame as the thumbnail.
            Assert.Equal(new[] { "", "pic.png", "", "clip.png", "" }, Data.Archive.items.Select(_i => _i.thumbnail));
            Assert.True(File.Exists(FilesHelper.GetThumbnailURL(Data.ArchiveImages[0])));
        }

        [Fact]
        public void ACancelledPickArchivesNothingAndAnUnreadableImageShowsTheError()
        {
            File.WriteAllText(MultimediaScene.Picked + "broken.png", "not a picture");
            System.Console.SetIn(new StringReader("\n" + MultimediaScene.Picked + "broken.png\n"));
            scene.Open(1);
            scene.Main.LoadImage();
            Host.RunFrame();
            Assert.Contains("Canceled", Host.Logs);

            scene.Main.LoadImage();
            Host.RunFrame();
            Assert.Equal("The file could not be loaded. Please check the file.", MultimediaScene.Shown(scene.Modal.acceptWindow));
            Assert.Empty(Data.Archive.items);
        }

        [Fact]
        public void EscapeGoesHomeAndTheIntroShowsUntilDontShowIsTicked()
        {
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            Assert.Equal(new[] { "0 - Home" }, Host.LoadedScenes);

            foreach (bool dontShow in new[] { false, true })
            {
                MultimediaScene.Prepare();
                PlayerPrefs.SetInt(Prefs.PPrefs_multimedia, 0);
                MultimediaScene next = new MultimediaScene();
                Assert.Equal("Take pictures, record audio and video, and manage your files here.", MultimediaScene.Shown(next.Modal.acceptWindow));
                next.Modal.dontShowButton.GetComponentInChildren<Toggle>().isOn = dontShow;
                next.Modal.Accept();
                Host.RunFrame();
                Assert.Equal(dontShow ? 1 : 0, PlayerPrefs.GetInt(Prefs.PPrefs_multimedia));
            }
        }
    }
}

/*
 * Drives the capture side of the multimedia screen: camera pictures, microphone audio, video
 * recording and file loaders, each ending in a new archive entry of the open type or in nothing.
 * Each fact builds a fresh `MultimediaScene` from `Prepare`'s empty archive, plus a loose name
 * field for the audio and video calls that take one. Work goes through `MMainHandler` calls in the
 * order a user would tap. `Host` frames, screen size, microphone state and standard input stand in
 * for time, the device and the file picker. Checks read the AR session, the panels, the black bar
 * sizes, the pictures and videos folders, and `Data`.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using Tests.Projects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static easyar.ARSession;
using static Tests.Home.HomeServerScene;
using static Tests.Multimedia.MultimediaScene;

namespace Tests.Multimedia
{
    public class CaptureTests
    {
        private readonly MultimediaScene scene;
        private readonly TMP_InputField field;

        public CaptureTests()
        {
            Prepare();
            scene = new MultimediaScene();
            // The name field is created outside the view and passed to the audio and video naming
            // calls.
            field = Build.Add<TMP_InputField>("NameField", null);
        }

        /// <summary>
        /// Returns a black bar's size, which shows how the aspect ratio cropping set that side.
        /// </summary>
        private Vector2 Bar(string _name)
        {
            return scene.View.cameraPanel.transform.Find(_name).GetComponent<RectTransform>().sizeDelta;
        }

        [Fact]
        public void APictureFromTheCameraIsArchivedAsTheOpenTypeOrDropped()
        {
            scene.Main.MarkerPicture();
            // Taking a marker picture turns the AR session on with no front flip.
            Assert.True(scene.Session.gameObject.activeSelf);
            Assert.Equal(ARHorizontalFlipMode.None, scene.Session.HorizontalFlipFront);

            // Square pictures; each bar keeps its other side.
            scene.Main.ChangeAspectRatio(1);
            // Only the cropped side of a bar changes; the other side keeps the 7 the scene set.
            Assert.Equal(new Vector2(420, 7), Bar("BlackLeft"));
            Host.ScreenWidth = 1080;
            Host.ScreenHeight = 1920;
            scene.Main.ChangeAspectRatio(1);
            // In portrait, 1080 by 1920, a square picture leaves (1920 - 1080) / 2 = 420 pixels
            // for the top bar.
            Assert.Equal(new Vector2(7, 420), Bar("BlackTop"));
            scene.Main.TakePicture();
            Assert.True(Host.RunUntil(() => scene.View.screenshotPanel.activeSelf, 10));
            // The preview is square at the screen width, 1080 by 1080.
            Assert.Equal(new Vector2(1080, 1080), scene.View.screenshotPanel.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().sizeDelta);

            scene.Main.SavePicture();
            Host.RunFrame();
            // Saving moves the picture into the archive and leaves the pictures folder empty.
            Assert.Empty(Directory.GetFiles(MultimediaHelper.PicturesPath));
            // Leaving the camera restores the front flip to `Target` and turns the session off.
            Assert.Equal(ARHorizontalFlipMode.Target, scene.Session.HorizontalFlipFront);
            Assert.False(scene.Session.gameObject.activeSelf);
            // The open type is the first one, markers, so the picture is stored as a concept.
            Assert.Equal(new[] { Data.ArchiveConcepts.Single().id.ToString() }, scene.Elements().Select(_e => _e.name));

            // Cancel after a picture goes back to the camera; cancel there drops the pictures.
            scene.Main.ImagePicture();
            scene.Main.TakePicture();
            Host.RunFrame();
            // `true` only goes back from the preview to the camera; `false` leaves capture and
            // drops the unsaved pictures.
            scene.Main.CancelPicture(true);
            Assert.False(scene.View.screenshotPanel.activeSelf);
            scene.Main.CancelPicture(false);
            Assert.Equal("", Data.LastScreenshot);
            Assert.Empty(Directory.GetFiles(MultimediaHelper.PicturesPath));
            Assert.True(scene.View.mainPanel.activeSelf);
            // The cancelled image adds nothing, so the archive still holds only the marker.
            Assert.Single(Data.Archive.items);
        }

        [Fact]
        public void RecordedAudioIsReplayedNamedAndArchivedAsWavUnlessCancelledOrWithoutMicrophone()
        {
            scene.Open(2);
            scene.Main.AudioRecord();
            scene.Main.StartAudioRecording();
            // The host's microphone records over these frames; the clip checked below is one
            // second long, to three decimals.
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
            // The suggested name is "REC-", eight digits, an underscore and four digits.
            Assert.Matches(new Regex(@"^REC-\d{8}_\d{4}$"), field.text);
            scene.Main.SaveAudio(field);
            Host.RunFrame();
            ArchiveContent audio = Data.ArchiveAudios.Single();
            Assert.Equal(field.text, audio.name);
            // The stored WAV is a 44-byte header plus two bytes per sample.
            Assert.Equal(44 + source.clip.samples * 2, new FileInfo(FilesHelper.GetContentURL(audio)).Length);
            Assert.Equal(new[] { audio.id.ToString() }, scene.Elements().Select(_e => _e.name));

            scene.Main.StartAudioRecording();
            Host.RunFrames(5);
            // A cancelled recording is not saved, even when a name is given afterwards.
            scene.Main.CancelAudio();
            field.text = "talk";
            scene.Main.SaveAudio(field);

            Host.MicrophoneConnected = false;
            scene.Main.StartAudioRecording();
            // With no microphone, starting logs an error and records nothing, so the save below
            // adds no entry.
            Assert.Contains("no microphones", Host.Errors);
            Host.RunFrames(5);
            scene.Main.SaveAudio(field);
            Host.RunFrame();
            Assert.Single(Data.Archive.items);
        }

        [Fact]
        public void RecordedVideoIsPreviewedRenamedAndArchivedAndARecorderThatIsNotReadyOrRecordedNothingReturnsOrWarns()
        {
            scene.Open(3);
            // Choosing ratio 2 before recording sets the bars, and recording then hides the ratio
            // panel.
            scene.Main.ChangeAspectRatio(2);
            scene.Main.VideoRecord();
            Assert.False(scene.View.aspectRatioPanel.activeSelf);
            // A width of 0 on the right bar means no bar on that side for this ratio.
            Assert.Equal(new Vector2(0, 7), Bar("BlackRight"));

            scene.Main.StartVideoRecording();
            Host.RunFrames(10);
            scene.Main.StopVideoRecording();
            // The preview plays the file just recorded.
            Assert.Equal(Data.LastVideo, scene.View.videoPreviewPanel.GetComponent<VideoPlayer>().url);
            scene.Main.SetVideoName(field);
            // The default name is the recording's file name without extension.
            Assert.Equal(Path.GetFileNameWithoutExtension(Data.LastVideo), field.text);

            // An earlier recording of that name is replaced.
            File.WriteAllText(MultimediaHelper.VideosPath + "trip.mp4", "");
            field.text = "trip";
            scene.Main.SaveVideo(field);
            Assert.True(Host.RunUntil(() => Data.ArchiveVideos.Count == 1, 20));
            Assert.Equal("trip", Data.ArchiveVideos[0].name);
            // The file is moved into the archive and the older "trip.mp4" is removed, which leaves
            // the videos folder empty.
            Assert.Empty(Directory.GetFiles(MultimediaHelper.VideosPath));

            scene.Main.VideoRecord();
            scene.Main.StartVideoRecording();
            // A second start while recording fails: back to the main panel.
            scene.Main.StartVideoRecording();
            Assert.True(scene.View.mainPanel.activeSelf);
            // The recorder logs its error text, trailing space and newline included, and the
            // screen returns to the main panel.
            Assert.Contains("Recording Error: not ready \n", Host.Errors);

            scene.Main.StopVideoRecording();
            scene.Main.CancelVideo();
            // Cancel removes the files of the stopped recording.
            Assert.Empty(Directory.GetFiles(MultimediaHelper.VideosPath));
            scene.Main.StopVideoRecording();
            // Stopping with nothing recorded shows a warning instead of a preview.
            Assert.Equal("The video could not be recorded.", Shown(scene.Modal.acceptWindow));
        }

        [Fact]
        public void EachLoaderArchivesThePickedFileAsTheOpenTypeACancelledPickNothingAndAnUnreadableImageShowsTheError()
        {
            // One file per type, in type order: marker, image, audio, video, model.
            string[] files =
            {
                Picture("marker.png"), Picture("pic.gif", 30, 30),
                Picked + "song.mp3", Picked + "clip.mp4", Picked + "car.obj",
            };
            for (int i = 2; i < 5; i++)
                File.WriteAllText(files[i], "data");
            File.WriteAllText(Picked + "broken.png", "not a picture");
            // Each line of standard input answers one file pick in turn: the five paths, an empty
            // line for a cancelled pick, then the broken picture.
            System.Console.SetIn(new StringReader(string.Join("\n", files) + "\n\n" + Picked + "broken.png"));
            System.Action[] loaders = { scene.Main.LoadMarker, scene.Main.LoadImage, scene.Main.LoadAudio, scene.Main.LoadVideo, scene.Main.LoadModel };

            for (int i = 0; i < 5; i++)
            {
                scene.Open(i);
                loaders[i]();
                // Each type's grid has to show exactly one element, the file just loaded.
                Assert.True(Host.RunUntil(() => scene.Elements().Count == 1, 20));
                ArchiveContent item = Data.Archive.items.Last();
                Assert.Equal(Data.CurrentContentType.ToString(), item.type);
                Assert.Equal(Path.GetFileNameWithoutExtension(files[i]), item.name);
            }
            // Images and videos keep their first frame as the thumbnail.
            Assert.Equal(new[] { "", "pic.png", "", "clip.png", "" }, Data.Archive.items.Select(_i => _i.thumbnail));

            scene.Main.LoadImage();
            Host.RunFrame();
            // The first load reads the empty line and adds nothing; this one reads the unreadable
            // png.
            scene.Main.LoadImage();
            Host.RunFrame();
            Assert.Equal("The file could not be loaded. Please check the file.", Shown(scene.Modal.acceptWindow));
            // Neither the cancelled pick nor the broken file adds an entry.
            Assert.Equal(5, Data.Archive.items.Length);
        }

        [Fact]
        public void EscapeGoesHomeAndTheIntroShowsUntilDontShowIsTicked()
        {
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            // Escape loads the home scene by its scene name.
            Assert.Equal(new[] { "0 - Home" }, Host.LoadedScenes);

            foreach (bool dontShow in new[] { false, true })
            {
                Prepare();
                // A setting of 0 makes the intro window show on start.
                PlayerPrefs.SetInt(Prefs.PPrefs_multimedia, 0);
                MultimediaScene next = new MultimediaScene();
                Assert.Equal("Take pictures, record audio and video, and manage your files here.", Shown(next.Modal.acceptWindow));
                next.Modal.dontShowButton.GetComponentInChildren<Toggle>().isOn = dontShow;
                next.Modal.Accept();
                Host.RunFrame();
                // Only a ticked box stores 1; otherwise the intro stays on for later starts.
                Assert.Equal(dontShow ? 1 : 0, PlayerPrefs.GetInt(Prefs.PPrefs_multimedia));
            }
        }
    }
}

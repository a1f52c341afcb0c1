using System.IO;
using System.IO.Compression;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using Tests.Home;
using Tests.Projects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Home.HomeServerScene;
using static Tests.Multimedia.MultimediaScene;

namespace Tests.Multimedia
{
    public class ArchiveBrowserTests
    {
        /// <summary>
        /// Cat is 200 by 100 pixels with a 10 by 10 thumbnail, so the grid can show which picture
        /// it uses.
        /// </summary>
        private readonly ArchiveContent cat;
        /// <summary>
        /// Dog has the default picture size and no thumbnail.
        /// </summary>
        private readonly ArchiveContent dog;

        public ArchiveBrowserTests()
        {
            Prepare();
            cat = Stored(Data.ContentType.image, Picture("cat.png", 200, 100), Picture("cat_thumb.png", 10, 10));
            dog = Stored(Data.ContentType.image, Picture("dog.png"));
            // A concept entry is stored too, so the first type, which opens by itself, has exactly
            // one element.
            Stored(Data.ContentType.concept, Picture("marker.png"));
        }

        [Fact]
        public void TypeButtonsFillTheGridWithThatTypesThumbnailsAndNamesAndRenameMovesTheFileAddsACounterOnAClashAndRestoresAnEmptyName()
        {
            MultimediaScene scene = new MultimediaScene();
            // The first type (markers) opens by itself.
            Assert.Single(scene.Elements());

            scene.Open(1);
            Assert.Equal(Data.ContentType.image, Data.CurrentContentType);
            // Of the 11 fixed grid buttons, only indices 2 and 3 are active for the image type.
            Assert.Equal(new[] { 2, 3 }, Enumerable.Range(0, 11).Where(_i => scene.Grid.GetChild(_i).gameObject.activeSelf));
            // Elements are named by archive id, and dog's element comes before cat's although cat
            // was stored first.
            Assert.Equal(new[] { dog.id.ToString(), cat.id.ToString() }, scene.Elements().Select(_e => _e.name));
            GameObject element = scene.Element(cat);
            Assert.Equal("cat", element.GetComponentInChildren<TMP_InputField>().text);
            // A width of 10 shows that the thumbnail is used, not the 200-wide picture.
            Assert.Equal(10, element.GetComponentInChildren<RawImage>().texture.width);
            // The element takes the colour of type button 1, whose background is (1 / 4, 1, 0, 1)
            // = (0.25, 1, 0, 1).
            Assert.Equal(new Color(0.25f, 1, 0, 1), element.GetComponent<Image>().color);

            // The open type again keeps the grid.
            scene.Types[1].onClick.Invoke();
            Host.RunFrame();
            // `Assert.Same` shows that clicking the open type again does not rebuild the grid.
            Assert.Same(element, scene.Element(cat));

            // Once stored, dog occupies `dog.png`, and this copy occupies `dog1.png`, so renaming
            // cat to "dog" has to go on to the counter 2.
            File.Copy(Picked + "dog.png", Utils.local_server_archive + "images/dog1.png");
            TMP_InputField field = element.GetComponentInChildren<TMP_InputField>();

            field.text = "dog";
            scene.Selection.ChangeElementName(field);
            // The field, the archive entry and the file name all take the name with the counter.
            Assert.Equal("dog2", field.text);
            Assert.Equal("dog2", cat.name);
            Assert.True(File.Exists(Utils.local_server_archive + "images/dog2.png"));
            Assert.False(File.Exists(Utils.local_server_archive + "images/cat.png"));
            // The new name is found only after decrypting the archive data file, which shows the
            // rename was saved encrypted.
            Assert.Contains("\"dog2\"", Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_server_archive + Utils.archive_data), Utils.encryption_key_archive, Utils.encryption_auth_archive, 0));

            field.text = "";
            scene.Selection.ChangeElementName(field);
            // An empty name is refused and the field goes back to the previous name.
            Assert.Equal("dog2", field.text);

            // Audio items show the bundled blank picture and their names.
            File.WriteAllBytes(Picked + "song.mp3", new byte[1]);
            File.WriteAllBytes(Picked + "rec.wav", new byte[1]);
            Stored(Data.ContentType.audio, Picked + "song.mp3");
            Stored(Data.ContentType.audio, Picked + "rec.wav");
            scene.Open(2);
            // The audio labels come in the order rec, then song.
            Assert.Equal(new[] { "rec", "song" }, scene.Elements().Select(_e => _e.GetComponentInChildren<TMP_InputField>().text));
            Assert.All(scene.Elements(), _e => Assert.Equal(1, _e.GetComponentInChildren<RawImage>().texture.width));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SelectionHoldsOneItemOrManyWithCheckboxesAndClearsOnEmptyClickAndDeleteAsksFirstThenRemovesEntriesAndFilesAndRefillsTheGrid()
        {
            MultimediaScene scene = new MultimediaScene();
            scene.Open(1);
            // The element prefab wires each checkbox to the handler.
            foreach (Toggle toggle in scene.Grid.GetComponentsInChildren<Toggle>())
                toggle.onValueChanged.AddListener(_on => scene.Selection.OnTogglePressed(toggle));
            GameObject catGo = scene.Element(cat), dogGo = scene.Element(dog);
            string catFile = FilesHelper.GetContentURL(cat), catThumb = FilesHelper.GetThumbnailURL(cat);

            scene.Selection.OnButtonPressed(catGo.GetComponent<Button>());
            scene.Selection.OnButtonPressed(dogGo.GetComponent<Button>());
            // In single mode a second press replaces the first selection instead of adding to it.
            Assert.Equal(new[] { dogGo }, scene.Selection.SelectedItems);
            Assert.True(scene.Selection.buttonsP.activeSelf);
            // A mouse button going down during a frame, outside any element, clears the selection
            // and hides the action buttons.
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            Assert.Empty(scene.Selection.SelectedItems);
            Assert.False(scene.Selection.buttonsP.activeSelf);

            // A long press shows the checkboxes with the pressed item checked; presses then flip them.
            scene.Selection.multipleSel.ShowCheckBoxes(catGo.GetComponent<Button>());
            scene.Selection.OnButtonPressed(dogGo.GetComponent<Button>());
            // After a long press on cat, pressing dog adds it, and pressing cat again removes cat.
            Assert.Equal(new[] { catGo, dogGo }, scene.Selection.SelectedItems);
            scene.Selection.OnButtonPressed(catGo.GetComponent<Button>());
            Assert.Equal(new[] { dogGo }, scene.Selection.SelectedItems);
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            // With checkboxes showing, the same empty click keeps the selection.
            Assert.Single(scene.Selection.SelectedItems);

            scene.Main.DeleteElements();
            // The question counts the selected elements and uses the singular for one.
            Assert.Equal("Delete 1 selected element?", Shown(scene.Modal.cancelOkWindow));
            scene.Modal.Cancel();
            Host.RunFrame();
            Assert.Empty(scene.Selection.SelectedItems);
            // Cancelling only clears the selection; all three entries remain.
            Assert.Equal(3, Data.Archive.items.Length);

            scene.Selection.multipleSel.ShowCheckBoxes(catGo.GetComponent<Button>());
            scene.Selection.OnButtonPressed(dogGo.GetComponent<Button>());
            scene.Main.DeleteElements();
            Assert.Equal("Delete 2 selected elements?", Shown(scene.Modal.cancelOkWindow));
            scene.Modal.Accept();
            // Two frames let the deletion and the grid refill finish.
            Host.RunFrames(2);
            Assert.Equal(new[] { "marker" }, Data.Archive.items.Select(_i => _i.name));
            // The content files and cat's thumbnail are removed along with the entries.
            Assert.False(File.Exists(catFile) || File.Exists(catThumb) || File.Exists(FilesHelper.GetContentURL(dog)));
            // The open image type has nothing left, and the marker belongs to another type.
            Assert.Empty(scene.Elements());
        }

        [Fact]
        public void StarterKitShowsTheServersDemoModelsAndImportsThePickedOne()
        {
            using StandInServer server = new StandInServer();
            // Demo files live under the server's `demo3D` folder: a JSON name list, a picture per
            // name and, for Car only, a zip holding an obj model.
            string demos = Path.Combine(server.Content, "demo3D");
            server.Write("demo3D/demo3D.json", "{\"items\":[{\"name\":\"Car\"},{\"name\":\"Tree\"}]}");
            Build.Picture(Path.Combine(demos, "Car.png"), 30, 30);
            Build.Picture(Path.Combine(demos, "Tree.png"), 20, 20);
            using (ZipArchive zip = ZipFile.Open(Path.Combine(demos, "Car.zip"), ZipArchiveMode.Create))
            using (StreamWriter obj = new StreamWriter(zip.CreateEntry("models/obj/Car.obj").Open()))
                obj.Write("v 0 0 0\n");
            // Demos start hidden, and the starter kit setting already holds one name ending in
            // "//".
            PlayerPrefs.SetInt(Prefs.PPrefs_hideDemoModels, 1);
            PlayerPrefs.SetString(Prefs.PPrefs_starterKit, "Boat//");
            MultimediaScene scene = new MultimediaScene();
            // The demo handler loads the list and both thumbnails over several frames, so the test
            // waits for two before opening the model type.
            Assert.True(Host.RunUntil(() => Singleton<Demo3DModelHandler>.Instance.Thumbnails?.Count == 2));
            scene.Open(4);
            Image icon = scene.Selection.starterKitButton.transform.GetChild(0).GetComponent<Image>();

            scene.Selection.OnDemoModelsShowHidePressed();
            Assert.Equal(0, PlayerPrefs.GetInt(Prefs.PPrefs_hideDemoModels));
            // Showing the demos sets the setting to 0 and swaps the button icon to the hide
            // sprite.
            Assert.Same(scene.Selection.hideDemos, icon.sprite);
            // Demo elements are named after the demo names, not archive ids.
            Assert.Equal(new[] { "Car", "Tree" }, scene.Elements().Select(_e => _e.name));
            Assert.Equal(20, scene.Elements()[1].GetComponentInChildren<RawImage>().texture.width);

            // The server has no zip for Tree.
            scene.Elements()[1].GetComponent<Button>().onClick.Invoke();
            // Tree has no zip, so the download fails and an accept window reports it.
            Assert.True(Host.RunUntil(() => Shown(scene.Modal.acceptWindow) == "The starter kit could not be downloaded."));
            scene.Modal.Accept();

            scene.Elements()[0].GetComponent<Button>().onClick.Invoke();
            // The imported name is put in front of the stored list: "Car//" + "Boat//".
            Assert.True(Host.RunUntil(() => PlayerPrefs.GetString(Prefs.PPrefs_starterKit) == "Car//Boat//"));
            Host.RunFrames(2);
            Assert.Null(Shown(scene.Modal.messageWindow));
            ArchiveContent car = Data.ArchiveModels.Single();
            // After the import the grid holds only the archived model, named by its id.
            Assert.Equal(new[] { car.id.ToString() }, scene.Elements().Select(_e => _e.name));

            // Hiding after the refill leaves the imported model in the grid.
            scene.Selection.OnDemoModelsShowHidePressed();
            Host.RunFrame();
            Assert.Same(scene.Selection.showDemos, icon.sprite);
            // Hiding swaps the icon back, and the archived model remains.
            Assert.Equal(new[] { car.id.ToString() }, scene.Elements().Select(_e => _e.name));
        }
    }
}

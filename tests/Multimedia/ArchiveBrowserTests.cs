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

namespace Tests.Multimedia
{
    /// <summary>
    /// J21: the archive browser of the Multimedia screen.
    /// </summary>
    public class ArchiveBrowserTests
    {
        private readonly ArchiveContent cat;
        private readonly ArchiveContent dog;

        public ArchiveBrowserTests()
        {
            MultimediaScene.Prepare();
            string thumb = MultimediaScene.Picture("cat_thumb.png", 10, 10);
            cat = MultimediaScene.Stored(Data.ContentType.image, MultimediaScene.Picture("cat.png", 200, 100), thumb);
            dog = MultimediaScene.Stored(Data.ContentType.image, MultimediaScene.Picture("dog.png"));
            MultimediaScene.Stored(Data.ContentType.concept, MultimediaScene.Picture("marker.png"));
        }

        // The fixed buttons shown.
        private static int[] Fixed(MultimediaScene _scene)
        {
            return Enumerable.Range(0, 11).Where(_i => _scene.Grid.GetChild(_i).gameObject.activeSelf).ToArray();
        }

        // The host wires each element's checkbox to the handler, as the element prefab does.
        private static void WireToggles(MultimediaScene _scene)
        {
            foreach (GameObject element in _scene.Elements())
            {
                Toggle toggle = element.GetComponentInChildren<Toggle>();
                toggle.onValueChanged.AddListener(_on => _scene.Selection.OnTogglePressed(toggle));
            }
        }

        [Fact]
        public void TypeButtonsFillTheGridWithThatTypesThumbnailsAndNames()
        {
            MultimediaScene scene = new MultimediaScene();
            // The first type (markers) opens by itself.
            Assert.Equal(Data.ContentType.concept, Data.CurrentContentType);
            Assert.Equal(new[] { 0, 1 }, Fixed(scene));
            Assert.Single(scene.Elements());

            scene.Open(1);
            Assert.Equal(Data.ContentType.image, Data.CurrentContentType);
            Assert.Equal(new[] { 2, 3 }, Fixed(scene));
            // Each element goes right after the fixed buttons, so the last stored comes first.
            Assert.Equal(new[] { dog.id.ToString(), cat.id.ToString() }, scene.Elements().Select(_e => _e.name));
            GameObject element = scene.Element(cat);
            Assert.Equal("cat", element.GetComponentInChildren<TMP_InputField>().text);
            Assert.Equal(10, element.GetComponentInChildren<RawImage>().texture.width);
            Assert.Equal(new Color(0.25f, 1, 0, 1), element.GetComponent<Image>().color);
            Assert.Equal(40, scene.Element(dog).GetComponentInChildren<RawImage>().texture.width);

            // The open type again keeps the grid.
            scene.Types[1].onClick.Invoke();
            Host.RunFrame();
            Assert.Same(element, scene.Element(cat));
        }

        [Fact]
        public void RenameMovesTheFileAddsACounterOnAClashAndRestoresAnEmptyName()
        {
            MultimediaScene scene = new MultimediaScene();
            scene.Open(1);
            File.Copy(MultimediaScene.Picked + "dog.png", Utils.local_server_archive + "images/dog1.png");
            TMP_InputField field = scene.Element(cat).GetComponentInChildren<TMP_InputField>();

            field.text = "dog";
            scene.Selection.ChangeElementName(field);
            Assert.Equal("dog2", field.text);
            Assert.Equal("dog2", cat.name);
            Assert.True(File.Exists(Utils.local_server_archive + "images/dog2.png"));
            Assert.False(File.Exists(Utils.local_server_archive + "images/cat.png"));
            string saved = Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_server_archive + Utils.archive_data), Utils.encryption_key_archive, Utils.encryption_auth_archive, 0);
            Assert.Contains("\"dog2\"", saved);

            field.text = "";
            scene.Selection.ChangeElementName(field);
            Assert.Equal("dog2", field.text);
        }

        [Fact]
        public void SelectionHoldsOneItemOrManyWithCheckboxesAndClearsOnEmptyClick()
        {
            MultimediaScene scene = new MultimediaScene();
            scene.Open(1);
            WireToggles(scene);
            GameObject catGo = scene.Element(cat), dogGo = scene.Element(dog);

            scene.Selection.OnButtonPressed(catGo.GetComponent<Button>());
            scene.Selection.OnButtonPressed(dogGo.GetComponent<Button>());
            Assert.Equal(new[] { dogGo }, scene.Selection.SelectedItems);
            Assert.True(scene.Selection.buttonsP.activeSelf);
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            Assert.Empty(scene.Selection.SelectedItems);
            Assert.False(scene.Selection.buttonsP.activeSelf);

            // A long press shows the checkboxes with the pressed item checked; presses then flip them.
            scene.Selection.multipleSel.ShowCheckBoxes(catGo.GetComponent<Button>());
            scene.Selection.OnButtonPressed(dogGo.GetComponent<Button>());
            Assert.Equal(new[] { catGo, dogGo }, scene.Selection.SelectedItems);
            scene.Selection.OnButtonPressed(catGo.GetComponent<Button>());
            Assert.Equal(new[] { dogGo }, scene.Selection.SelectedItems);
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            Assert.Single(scene.Selection.SelectedItems);

            scene.Selection.OnCancelPressed();
            Assert.Empty(scene.Selection.SelectedItems);
            Assert.False(dogGo.GetComponentInChildren<Toggle>().isOn);
            Assert.Equal(0, dogGo.GetComponentInChildren<CanvasGroup>().alpha);
        }

        [Fact]
        public void DeleteAsksFirstThenRemovesEntriesAndFilesAndRefillsTheGrid()
        {
            MultimediaScene scene = new MultimediaScene();
            scene.Open(1);
            WireToggles(scene);
            string catFile = FilesHelper.GetContentURL(cat), catThumb = FilesHelper.GetThumbnailURL(cat);

            scene.Selection.OnButtonPressed(scene.Element(cat).GetComponent<Button>());
            scene.Main.DeleteElements();
            Assert.Equal("Delete 1 selected element?", MultimediaScene.Shown(scene.Modal.cancelOkWindow));
            scene.Modal.Cancel();
            Host.RunFrame();
            Assert.Empty(scene.Selection.SelectedItems);
            Assert.Equal(3, Data.Archive.items.Length);

            scene.Selection.multipleSel.ShowCheckBoxes(scene.Element(cat).GetComponent<Button>());
            scene.Selection.OnButtonPressed(scene.Element(dog).GetComponent<Button>());
            scene.Main.DeleteElements();
            Assert.Equal("Delete 2 selected elements?", MultimediaScene.Shown(scene.Modal.cancelOkWindow));
            scene.Modal.Accept();
            Host.RunFrames(2);
            Assert.Equal(new[] { "marker" }, Data.Archive.items.Select(_i => _i.name));
            Assert.False(File.Exists(catFile) || File.Exists(catThumb) || File.Exists(FilesHelper.GetContentURL(dog)));
            Assert.Empty(scene.Elements());
        }

        [Fact]
        public void StarterKitShowsTheServersDemoModelsAndImportsThePickedOne()
        {
            using StandInServer server = new StandInServer();
            string demos = Path.Combine(server.Content, "demo3D");
            Directory.CreateDirectory(demos);
            server.Write("demo3D/demo3D.json", "{\"items\":[{\"name\":\"Car\"},{\"name\":\"Tree\"}]}");
            Build.Picture(Path.Combine(demos, "Car.png"), 30, 30);
            Build.Picture(Path.Combine(demos, "Tree.png"), 20, 20);
            using (ZipArchive zip = ZipFile.Open(Path.Combine(demos, "Car.zip"), ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(MultimediaScene.Picked + "dog.png", "models/obj/thumbnails/Car.png");
                using (StreamWriter obj = new StreamWriter(zip.CreateEntry("models/obj/Car.obj").Open()))
                    obj.Write("v 0 0 0\n");
            }
            PlayerPrefs.SetInt(Prefs.PPrefs_hideDemoModels, 0);
            PlayerPrefs.SetString(Prefs.PPrefs_starterKit, "Boat//");
            MultimediaScene scene = new MultimediaScene();
            Demo3DModelHandler handler = Singleton<Demo3DModelHandler>.Instance;
            Assert.True(Host.RunUntil(() => handler.Thumbnails != null && handler.Thumbnails.Count == 2));
            scene.Open(4);

            // Shown until the first press, which hides them.
            scene.Selection.OnDemoModelsShowHidePressed();
            Assert.Equal(1, PlayerPrefs.GetInt(Prefs.PPrefs_hideDemoModels));
            Assert.Same(scene.ShowIcon, scene.Selection.starterKitButton.transform.GetChild(0).GetComponent<Image>().sprite);
            Assert.Empty(scene.Elements());
            scene.Selection.OnDemoModelsShowHidePressed();
            Assert.Same(scene.HideIcon, scene.Selection.starterKitButton.transform.GetChild(0).GetComponent<Image>().sprite);
            Assert.Equal(new[] { "Car", "Tree" }, scene.Elements().Select(_e => _e.name));
            Assert.Equal(20, scene.Elements()[1].GetComponentInChildren<RawImage>().texture.width);
            Assert.Equal("Tree", scene.Elements()[1].GetComponentInChildren<TextMeshProUGUI>().text);

            // The server has no zip for Tree.
            scene.Elements()[1].GetComponent<Button>().onClick.Invoke();
            Assert.True(Host.RunUntil(() => MultimediaScene.Shown(scene.Modal.acceptWindow) != null));
            Assert.Equal("The starter kit could not be downloaded.", MultimediaScene.Shown(scene.Modal.acceptWindow));
            scene.Modal.Accept();

            scene.Elements()[0].GetComponent<Button>().onClick.Invoke();
            Assert.True(Host.RunUntil(() => PlayerPrefs.GetString(Prefs.PPrefs_starterKit) == "Car//Boat//"));
            Host.RunFrames(2);
            ArchiveContent car = Data.ArchiveModels.Single();
            Assert.Equal("Car", car.name);
            Assert.True(File.Exists(Utils.local_server_archive + "models/obj/Car.obj"));
            Assert.Equal(new[] { car.id.ToString() }, scene.Elements().Select(_e => _e.name));

            // Hiding after the refill leaves the imported model in the grid.
            scene.Selection.OnDemoModelsShowHidePressed();
            Host.RunFrame();
            Assert.Equal(new[] { car.id.ToString() }, scene.Elements().Select(_e => _e.name));
        }
    }
}

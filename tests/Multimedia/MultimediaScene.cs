/*
 * Builds the "5 - Multimedia" scene from plain objects for tests, wiring `MViewHandler`,
 * `SelectionHandler`, `MMainHandler`, an AR session and a modal handler as the screen expects.
 * Objects are created inactive and switched on only after every field is set, then three frames
 * let their start-up finish. The archive grid begins with 11 fixed buttons, and archive elements
 * are appended after them, each named by its content id. Five type buttons call `OnSelection`, and
 * `Open` invokes one and waits for the labels. The static helpers reset state, write picture files
 * to the picked folder and store them as archive entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.pelvania.arvr;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using com.pelvania.multimedia;
using easyar;
using Tests.Home;
using Tests.Projects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Tests.Multimedia
{
    // Scene "5 - Multimedia" as the host builds it; the archive grid starts with 11 fixed buttons.
    public class MultimediaScene
    {
        /// <summary>
        /// The modal handler comes from the home scene builder, so both scenes use the same
        /// windows.
        /// </summary>
        public readonly ModalWindowHandler Modal = HomeServerScene.Modal();
        public readonly MViewHandler View;
        public readonly MMainHandler Main;
        public readonly SelectionHandler Selection;
        public readonly ARSession Session;
        public readonly List<Button> Types = new List<Button>();
        public readonly Transform Grid;

        /// <summary>
        /// Tests write the files that are later picked or stored into this folder.
        /// </summary>
        public static readonly string Picked = Utils.local_path + "picked/";

        public MultimediaScene()
        {
            // The EventSystem is needed for the UI components created below.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The view stays inactive until all its fields are wired, so its Unity start-up
            // callbacks see a complete scene.
            GameObject view = Build.Go("View", null, false);
            View = view.AddComponent<MViewHandler>();
            Build.Go("SceneChanger", view, false);
            View.mainPanel = Build.Go("MainPanel", view);
            View.cameraPanel = Build.Go("CameraPanel", view, false);
            foreach (string bar in new[] { "BlackTop", "BlackBottom", "BlackRight", "BlackLeft" })
                Build.Go(bar, View.cameraPanel).GetComponent<RectTransform>().sizeDelta = new Vector2(7, 7);
            foreach (string name in new[] { "cameraButton", "videoButton", "stopButton", "aspectRatioPanel" })
                typeof(MViewHandler).GetField(name).SetValue(View, Build.Go(name, View.cameraPanel));
            View.screenshotPanel = Build.Go("Screenshot", view, false);
            Build.Add<RawImage>("Picture", View.screenshotPanel);
            View.videoPreviewPanel = Build.Go("VideoPreview", view, false);
            View.videoPreviewPanel.AddComponent<VideoPlayer>();
            View.audioPanel = Build.Go("AudioPanel", view, false);
            View.audioPanel.AddComponent<AudioSource>();

            GameObject easyAR = Build.Go("EasyAR", null, false);
            Session = easyAR.AddComponent<ARSession>();
            // The AR scene handler gets the EasyAR object, which stays inactive until a capture
            // turns it on.
            new GameObject("ARVR").AddComponent<ARVRSceneHandler>().easyARHandler = easyAR;

            Selection = Build.Go("Selection", view).AddComponent<SelectionHandler>();
            GameObject browser = Build.Go("Browser", view);
            Selection.multipleSel = browser.AddComponent<MultipleSelection>();
            GameObject scroll = Build.Go("ScrollView", browser);
            Selection.selectionSVRect = scroll.AddComponent<ScrollRect>();
            // `Grid` and `selectionSV` are the same Content transform, which is where elements are
            // added.
            Grid = Selection.selectionSV = Build.Go("Content", Build.Go("Viewport", scroll)).transform;
            // The 11 fixed buttons come first; `Elements` skips them by count.
            for (int i = 0; i < 11; i++)
                Build.Add<Button>("Fixed" + i, Grid.gameObject);
            for (int i = 0; i < 5; i++)
            {
                Button type = Build.Add<Button>("Type" + i, view);
                // The background colours run (0, 1, 0, 1), (0.25, 1, 0, 1), up to (1, 1, 0, 1), so
                // each type has its own colour.
                Build.Add<Image>("bg", type.gameObject).color = new Color(i / 4f, 1, 0, 1);
                // `type` is declared inside the loop, so each listener passes its own button.
                type.onClick.AddListener(() => Selection.OnSelection(type.gameObject));
                Types.Add(type);
            }
            Selection.selectionButtons = Types.Select(_type => _type.gameObject).ToList();
            // The element template is inactive and holds an image, a name field and a checkbox,
            // which the tests look up by component.
            GameObject element = Build.Go("Element", view, false);
            element.AddComponent<Image>();
            element.AddComponent<Button>();
            Build.Go("image", element).AddComponent<RawImage>().gameObject.AddComponent<RawImageFitter>();
            Build.Add<TMP_InputField>("Name", element);
            Build.Add<CanvasGroup>("Check", element).gameObject.AddComponent<Toggle>();
            Selection.elementGO = element;
            // The demo template carries a label instead of a name field.
            Selection.modelDemoElementGO = Build.Go("Demo", view, false);
            Selection.modelDemoElementGO.AddComponent<Button>();
            Build.Add<RawImage>("image", Selection.modelDemoElementGO);
            Build.Add<TextMeshProUGUI>("Label", Selection.modelDemoElementGO);
            Selection.buttonsP = Build.Go("Actions", view);
            Selection.starterKitButton = Build.Add<Button>("StarterKit", view);
            Build.Add<Image>("Icon", Selection.starterKitButton.gameObject);
            // Two separate sprites let the tests compare the icon by reference.
            Selection.showDemos = new Sprite();
            Selection.hideDemos = new Sprite();

            GameObject main = Build.Go("Main", null, false);
            Main = main.AddComponent<MMainHandler>();
            main.AddComponent<SceneHelper>();
            Main.viewHandler = View;
            Main.selectionHandler = Selection;
            view.SetActive(true);
            main.SetActive(true);
            // Three frames let the handlers' start-up run before a test acts.
            Host.RunFrames(3);
        }

        public List<GameObject> Elements()
        {
            // Only the grid's children after the 11 fixed buttons are archive elements.
            return Grid.Cast<Transform>().Skip(11).Select(_t => _t.gameObject).ToList();
        }

        public GameObject Element(ArchiveContent _content)
        {
            // An element's name is its archive id, so it is found by id.
            return Grid.Find(_content.id.ToString()).gameObject;
        }

        // Opens a type and waits until every element shows its label.
        public void Open(int _type)
        {
            Types[_type].onClick.Invoke();
            Host.RunFrame();
            // Waits up to 500 frames for each element to get a non-empty label and does not check
            // whether they all did.
            Host.RunUntil(() => Elements().All(_e => _e.GetComponentInChildren<TMP_InputField>().text != ""), 500);
        }

        // Starts from an empty archive and the screen's intro already dismissed.
        public static void Prepare()
        {
            // The host is reset first, so the archive and settings written next are the only
            // state.
            Host.Reset();
            Build.Store(new Archive { items = new ArchiveContent[0] });
            // A setting of 1 keeps the intro window from showing.
            PlayerPrefs.SetInt(Prefs.PPrefs_multimedia, 1);
            foreach (string dir in new[] { Picked, MultimediaHelper.PicturesPath, MultimediaHelper.VideosPath })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            // Only the picked folder is recreated; the pictures and videos folders are removed.
            Directory.CreateDirectory(Picked);
        }

        public static string Picture(string _name, int _width = 40, int _height = 20)
        {
            // Writes a picture of the given size, 40 by 20 by default, into the picked folder.
            Build.Picture(Picked + _name, _width, _height);
            return Picked + _name;
        }

        public static ArchiveContent Stored(Data.ContentType _type, string _path, string _thumbnail = "")
        {
            // The content type is set before saving, because that is the type the new entry gets.
            Data.CurrentContentType = _type;
            FilesHelper.SaveFileToServer(_path, _thumbnail);
            // The last archive entry is taken to be the one just stored.
            return Data.Archive.items.Last();
        }
    }
}

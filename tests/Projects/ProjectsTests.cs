/*
 * Tests the project editing screen against real files. The constructor stores two projects, Other
 * (id 2) and then Cells (id 4). It also writes pictures for scenes 10 and 11 plus the markers PDF
 * of Cells, and makes Cells current. Open builds the PViewHandler hierarchy while inactive, wires
 * it to a PMainHandler and activates both. Each test then drives main or view and checks the scene
 * grid, labels, button states, archive entries, files on disk and the stored copy from Saved.
 * Saved()[1] is Cells because it was stored second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using com.pelvania.projects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Projects.Build;

namespace Tests.Projects
{
    public class ProjectsTests
    {
        private readonly ModalWindowHandler modal;
        /// <summary>
        /// The same instance is stored, made current and changed by the tests, so a change to its
        /// fields shows up wherever the screen reads Data.CurrentProject.
        /// </summary>
        private readonly Project project = new Project { id = 4, name = "Cells", type = 1, tags = new[] { "math" }, scenes = new[] { new Scene { id = 10, type = 5 }, new Scene { id = 11, type = 5 } } };
        private readonly string scenes = Utils.local_server_archive + "scenes/";
        /// <summary>
        /// Renaming Cells and deleting its scenes are both expected to remove this file.
        /// </summary>
        private readonly string pdf = Utils.pdf_path + "Cells4_markers.pdf";
        private PViewHandler view;
        private PMainHandler main;

        public ProjectsTests()
        {
            Host.Reset();
            // Emptied so the rename test sees only the entry queued during that test.
            PlayerPrefs.SetString(Prefs.PPrefs_pdfsToDelete, "");
            // Storing ids 2 and 4 is why a new project is expected to get 5. The order of the two
            // projects puts Cells at index 1 of Saved.
            Store(new Archive { items = new[] { new ArchiveContent(10, "scene", "Scene10", "jpg", ""), new ArchiveContent(11, "scene", "Scene11", "jpg", "") } }, new Project { id = 2, name = "Other", scenes = new[] { new Scene { id = 1 } } }, project);
            Picture(scenes + "Scene10.jpg", 100, 50);
            Picture(scenes + "Scene11.jpg", 100, 50);
            // Only the existence of the file is checked, not its contents.
            File.WriteAllText(pdf, "pdf");
            Data.CurrentProject = project;
            modal = Modal();
        }

        private static string Text(string _key) => LanguageHandler.Instance.GetString(_key);

        private void Open()
        {
            // Left inactive until every field below is assigned, so the handler starts with a
            // complete hierarchy.
            GameObject root = Go("View", null, false);
            view = root.AddComponent<PViewHandler>();
            Go("SceneChanger", root, false);
            view.projTitle = Add<TMP_InputField>("Title", root);
            view.projImage = Add<RawImage>("Image", root);
            view.projImage.gameObject.AddComponent<RawImageFitter>();
            view.noScenesMessage = Go("NoScenes", root, false);
            view.scenesSV = Go("Scenes", root);
            Go("Templates", view.scenesSV);
            view.sceneButton = Go("SceneButton", root);
            Add<RawImage>("Thumb", view.sceneButton);
            view.tagsPanel = Go("Tags", root);
            // The tags panel starts out not blocking raycasts; the first ShowHideTags call is
            // expected to turn blocking on.
            view.tagsPanel.AddComponent<CanvasGroup>().blocksRaycasts = false;
            foreach (string tag in new[] { "math", "art" })
            {
                Toggle toggle = Add<Toggle>("Tag_" + tag, view.tagsPanel);
                Add<TextMeshProUGUI>("Label", toggle.gameObject).text = Text("tag_" + tag);
                // The lambda reads the main field when the toggle changes, not now. main is still
                // null at this point and only gets set a few lines below.
                toggle.onValueChanged.AddListener(_on => main.ChangeTag(toggle));
            }
            Button tagsButton = Add<Button>("TagsButton", root);
            // Starts disabled so the first test can show that opening a project with tags enables
            // it.
            tagsButton.interactable = false;
            view.tagsText = Add<TextMeshProUGUI>("Text", tagsButton.gameObject);
            view.markerButtons = new List<Button> { Add<Button>("Marker", root) };
            view.markerlessButtons = new List<Button> { Add<Button>("Markerless", root) };
            GameObject mainGo = Go("Main", null, false);
            main = mainGo.AddComponent<PMainHandler>();
            main.viewHandler = view;
            // The view is activated before the main handler that refers to it.
            root.SetActive(true);
            mainGo.SetActive(true);
            Host.RunFrame();
            // A new project has no scenes, so the wait ends on that condition; a stored project
            // waits until its thumbnail texture is loaded.
            Host.RunUntil(() => view.projImage.texture != null || Data.CurrentProject.scenes == null);
        }

        /// <summary>
        /// Child names in sibling order, with the fixed Templates child first.
        /// </summary>
        private string[] Grid() => view.scenesSV.transform.Cast<Transform>().Select(_t => _t.name).ToArray();

        /// <summary>
        /// Only the first button of each list is checked.
        /// </summary>
        private bool Active(List<Button> _buttons) => _buttons[0].gameObject.activeSelf;

        private Toggle Tag(string _tag) => view.tagsPanel.transform.Find("Tag_" + _tag).GetComponent<Toggle>();

        [Fact]
        public void OpenSavedProjectMakesItsThumbnailAndShowsScenesAndTags()
        {
            Open();

            // The generated thumbnail is expected to be 60 pixels wide, unlike the 100-pixel scene
            // pictures it is made from. It is also registered as a "project" archive entry and
            // saved with Cells.
            Assert.Equal(60, view.projImage.texture.width);
            Assert.True(File.Exists(Utils.local_server_archive + "projects/project_4.jpg"));
            Assert.Equal("project", Data.Archive.items.Single(_i => _i.id == project.thumbnail).type);
            Assert.Equal(project.thumbnail, Saved()[1].thumbnail);
            Assert.Equal("Cells", view.projTitle.text);
            // Scenes appear after Templates in the reverse of their stored order: 11, then 10.
            Assert.Equal(new[] { "Templates", "11", "10" }, Grid());
            Assert.Equal(100, view.scenesSV.transform.GetChild(1).GetComponentInChildren<RawImage>().texture.width);
            Assert.True(Tag("math").isOn);
            Assert.False(Tag("art").isOn);
            // Each selected tag label is followed by one space.
            Assert.Equal(Text("tag_math") + " ", view.tagsText.text);
            Assert.True(view.tagsText.GetComponentInParent<Button>().interactable);
            // Cells has type 1, which shows only the markerless buttons; the type-0 project in the
            // next test shows only the marker buttons.
            Assert.False(Active(view.markerButtons));
            Assert.True(Active(view.markerlessButtons));
        }

        [Fact]
        public void NewProjectGetsTheNextIdAndTheEmptyMessageAndTemplatesSetTheTypeOfNewAndEmptyProjectsOnly()
        {
            Data.CurrentProject = new Project();
            Open();

            // The highest stored id is 4, so the new project is given 5.
            Assert.Equal(5, Data.CurrentProject.id);
            Assert.Equal(Text("new_project"), view.projTitle.text);
            Assert.True(view.noScenesMessage.activeSelf);
            Assert.Equal(new[] { "Templates" }, Grid());
            Assert.True(Active(view.markerButtons) && Active(view.markerlessButtons));
            Assert.True(view.Initialized);

            // On the new, empty project, template 5 sets the project type to 1 and the scene type
            // to 5, and template 2 sets the project type back to 0. On Cells, which has scenes,
            // template 2 changes only the scene type. Every one of the three calls loads the
            // Blackboard scene.
            main.SelectTemplate(5);
            Assert.Equal(1, Data.CurrentProject.type);
            Assert.Equal(5, Data.CurrentScene.type);
            main.SelectTemplate(2);
            Assert.Equal(0, Data.CurrentProject.type);

            Data.CurrentProject = project;
            main.SelectTemplate(2);
            Assert.Equal(1, project.type);
            Assert.Equal(2, Data.CurrentScene.type);
            Assert.Equal(Enumerable.Repeat("4 - Blackboard", 3), Host.LoadedScenes);
        }

        [Fact]
        public void StoredThumbnailIsShownAndSceneWithoutPictureIsReported()
        {
            // A 30-pixel-wide picture is registered as archive entry 20 and set as the thumbnail,
            // so no thumbnail should be generated.
            Picture(Utils.local_server_archive + "projects/own.jpg", 30, 20);
            Data.Archive.items = Data.Archive.items.Append(new ArchiveContent(20, "project", "own", "jpg", "")).ToArray();
            project.thumbnail = 20;
            project.type = 0;
            // With its picture gone, scene 11 is expected to be reported as corrupted and left out
            // of the grid.
            File.Delete(scenes + "Scene11.jpg");
            Open();

            Assert.Equal(30, view.projImage.texture.width);
            Assert.Equal(Text("error_scene_corrupted"), AcceptMessage(modal));
            Assert.Equal(new[] { "Templates", "10" }, Grid());
            Assert.True(Active(view.markerButtons));
            Assert.False(Active(view.markerlessButtons));
        }

        [Fact]
        public void RenamingDeletesTheOldPdfOrQueuesItAndSaves()
        {
            Open();
            // An immutable file makes the deletion fail (needs root).
            Process.Start("chattr", "+i " + pdf).WaitForExit();
            try
            {
                main.ChangeProjectName(view.projTitle);
            }
            finally
            {
                // Done in finally so the file can be changed again even if the rename throws.
                Process.Start("chattr", "-i " + pdf).WaitForExit();
            }
            // The undeletable PDF is expected to be queued as its path followed by ";;".
            Assert.Equal(pdf + ";;", PlayerPrefs.GetString(Prefs.PPrefs_pdfsToDelete));

            // With the file now changeable, renaming deletes the PDF right away and saves the new
            // name.
            view.projTitle.text = "Tissues";
            main.ChangeProjectName(view.projTitle);
            Assert.False(File.Exists(pdf));
            Assert.Equal("Tissues", Saved()[1].name);
        }

        [Fact]
        public void SavedProjectWithoutNameCannotLeave()
        {
            Open();
            project.name = "";
            // Escape on a stored project with an empty name shows the name error instead of
            // leaving.
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            Assert.Equal(Text("error_project_name"), AcceptMessage(modal));

            // A project that is not stored yet leaves even without a name.
            Data.CurrentProject = new Project { id = 9 };
            // This call and the Escape frame below produce the two expected scene loads, in that
            // order.
            main.CheckProjectName(1);

            Data.CurrentProject = project;
            project.name = "Cells";
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            // Viewer first, from CheckProjectName on the unstored id-9 project; then Inventor,
            // from Escape once the name is back.
            Assert.Equal(new[] { "1 - Viewer", "2 - Inventor" }, Host.LoadedScenes);
        }

        [Fact]
        public void PictureFromTheFileBrowserBecomesTheThumbnail()
        {
            Open();
            int old = project.thumbnail;
            Picture(Utils.local_path + "picked.png", 40, 10);
            // The picked path is supplied on standard input, where the test expects
            // ChangeProjectImage to read the chosen file.
            Console.SetIn(new StringReader(Utils.local_path + "picked.png"));
            main.ChangeProjectImage();
            // The thumbnail changes later, so the test waits for the id to differ from the old
            // one.
            Assert.True(Host.RunUntil(() => project.thumbnail != old));

            ArchiveContent entry = Data.Archive.items.Single(_i => _i.id == project.thumbnail);
            Assert.Equal("project", entry.type);
            Assert.True(File.Exists(Utils.local_server_archive + "projects/" + entry.name + ".png"));
            // The replaced thumbnail's archive entry and its generated project_4.jpg are both
            // expected to be removed, while the new file keeps the .png extension.
            Assert.DoesNotContain(Data.Archive.items, _i => _i.id == old);
            Assert.False(File.Exists(Utils.local_server_archive + "projects/project_4.jpg"));
            Assert.Equal(40, view.projImage.texture.width);
            Assert.Equal(project.thumbnail, Saved()[1].thumbnail);
        }

        [Fact]
        public void PictureThatCannotBeCopiedIsReported()
        {
            Data.CurrentProject = new Project();
            Open();
            // A file where the projects folder should be makes the copy fail.
            File.WriteAllText(Utils.local_server_archive + "projects", "");
            Picture(Utils.local_path + "picked.jpg", 4, 4);
            Console.SetIn(new StringReader(Utils.local_path + "picked.jpg"));
            main.ChangeProjectImage();

            Assert.Equal(Text("error_loading"), AcceptMessage(modal));
            // The new project keeps its -1 thumbnail when the copy fails.
            Assert.Equal(-1, Data.CurrentProject.thumbnail);
        }

        [Fact]
        public void DeletingScenesRemovesTheirFilesThePdfAndAnEmptiedProject()
        {
            Open();
            // Scene 11 is selected by its grid name, and the frame after deletion lets the grid
            // update.
            main.SelectScene(view.scenesSV.transform.Find("11").gameObject);
            main.DeleteScene();
            Host.RunFrame();

            Assert.DoesNotContain(Data.Archive.items, _i => _i.id == 11);
            Assert.False(File.Exists(scenes + "Scene11.jpg"));
            // Deleting a scene also removes the project's markers PDF.
            Assert.False(File.Exists(pdf));
            Assert.Equal(new[] { 10 }, Saved()[1].scenes.Select(_s => _s.id));
            Assert.Equal(new[] { "Templates", "10" }, Grid());

            // Editing removes the scene too; the project left empty leaves the stored list.
            main.SelectScene(view.scenesSV.transform.Find("10").gameObject);
            main.EditScene();
            // Only Other (id 2) remains stored after Cells lost its last scene.
            Assert.Equal(new[] { 2 }, Saved().Select(_p => _p.id));
            Assert.True(Active(view.markerButtons));
            Assert.Equal(new[] { "4 - Blackboard" }, Host.LoadedScenes);
        }

        [Fact]
        public void TagsAreSwitchedListedAndSaved()
        {
            Open();
            CanvasGroup group = view.tagsPanel.GetComponent<CanvasGroup>();
            // Setting isOn fires onValueChanged, which reaches main.ChangeTag through the listener
            // added in Open.
            Tag("art").isOn = true;
            Assert.Equal(Text("tag_math") + " " + Text("tag_art") + " ", view.tagsText.text);
            Tag("math").isOn = false;

            Assert.Equal(new[] { "art" }, project.tags);
            Assert.Equal(Text("tag_art") + " ", view.tagsText.text);
            Assert.Equal(new[] { "art" }, Saved()[1].tags);

            // Opening another project starts from a clear panel.
            Data.CurrentProject = new Project { id = 2, tags = new[] { "math" } };
            // Initialize(true) with a different project clears the art toggle and lists only that
            // project's tags.
            view.Initialize(true);
            Assert.Equal((Text("tag_math") + " ", false), (view.tagsText.text, Tag("art").isOn));

            // The first call shows the panel, so it blocks raycasts; the second hides it, with
            // alpha 0.
            view.ShowHideTags();
            Assert.True(group.blocksRaycasts);
            view.ShowHideTags();
            Assert.Equal(0, group.alpha);
        }

        [Fact]
        public void SavedProjectWithoutTagsTakesOne()
        {
            // A stored project with an empty tag array gains the switched-on tag and saves it.
            project.tags = new string[0];
            Open();
            Tag("art").isOn = true;

            Assert.Equal(new[] { "art" }, project.tags);
            Assert.Equal(new[] { "art" }, Saved()[1].tags);
            Assert.Equal(Text("tag_art") + " ", view.tagsText.text);
        }
    }
}

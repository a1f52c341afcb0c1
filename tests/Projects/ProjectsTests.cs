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

namespace Tests.Projects
{
    public class ProjectsTests
    {
        private readonly ModalWindowHandler modal;
        // A saved markerless project with two pictured scenes, tagged "math", without a thumbnail.
        private readonly Project project = new Project { id = 4, name = "Cells", type = 1, tags = new[] { "math" }, scenes = new[] { new Scene { id = 10, type = 5 }, new Scene { id = 11, type = 5 } } };
        private readonly string scenes = Utils.local_server_archive + "scenes/";
        private readonly string pdf = Utils.pdf_path + "Cells4_markers.pdf";
        private PViewHandler view;
        private PMainHandler main;

        public ProjectsTests()
        {
            Host.Reset();
            PlayerPrefs.SetString(Prefs.PPrefs_pdfsToDelete, "");
            Archive archive = new Archive { items = new[] { new ArchiveContent(10, "scene", "Scene10", "jpg", ""), new ArchiveContent(11, "scene", "Scene11", "jpg", "") } };
            Build.Store(archive, new Project { id = 2, name = "Other", scenes = new[] { new Scene { id = 1 } } }, project);
            Build.Picture(scenes + "Scene10.jpg", 100, 50);
            Build.Picture(scenes + "Scene11.jpg", 100, 50);
            File.WriteAllText(pdf, "pdf");
            Data.CurrentProject = project;
            modal = Build.Modal();
        }

        private static string Text(string _key) => LanguageHandler.Instance.GetString(_key);

        // Builds scene "3 - Projects" as the inspector wires it and runs until the screen is filled.
        private void Open()
        {
            GameObject root = Build.Go("View", null, false);
            view = root.AddComponent<PViewHandler>();
            Build.Go("SceneChanger", root, false);
            view.projTitle = Build.Add<TMP_InputField>("Title", root);
            view.projImage = Build.Add<RawImage>("Image", root);
            view.projImage.gameObject.AddComponent<RawImageFitter>();
            view.noScenesMessage = Build.Go("NoScenes", root, false);
            view.scenesSV = Build.Go("Scenes", root);
            Build.Go("Templates", view.scenesSV);
            view.sceneButton = Build.Go("SceneButton", root);
            Build.Add<RawImage>("Thumb", view.sceneButton);
            view.tagsPanel = Build.Go("Tags", root);
            CanvasGroup group = view.tagsPanel.AddComponent<CanvasGroup>();
            group.alpha = 0;
            group.blocksRaycasts = false;
            foreach (string tag in new[] { "math", "art" })
            {
                Toggle toggle = Build.Add<Toggle>("Tag_" + tag, view.tagsPanel);
                Build.Add<TextMeshProUGUI>("Label", toggle.gameObject).text = Text("tag_" + tag);
                toggle.onValueChanged.AddListener(_on => main.ChangeTag(toggle));
            }
            Button tagsButton = Build.Add<Button>("TagsButton", root);
            tagsButton.interactable = false;
            view.tagsText = Build.Add<TextMeshProUGUI>("Text", tagsButton.gameObject);
            view.markerButtons = new List<Button> { Build.Add<Button>("Marker", root) };
            view.markerlessButtons = new List<Button> { Build.Add<Button>("Markerless", root) };
            GameObject mainGo = Build.Go("Main", null, false);
            main = mainGo.AddComponent<PMainHandler>();
            main.viewHandler = view;
            root.SetActive(true);
            mainGo.SetActive(true);
            Host.RunFrame();
            Host.RunUntil(() => view.projImage.texture != null || Data.CurrentProject.scenes == null);
        }

        private string[] Grid() => view.scenesSV.transform.Cast<Transform>().Select(_t => _t.name).ToArray();

        private bool Active(List<Button> _buttons) => _buttons[0].gameObject.activeSelf;

        [Fact]
        public void OpenSavedProjectMakesItsThumbnailAndShowsScenesAndTags()
        {
            Open();

            // The thumbnail is the first scene's picture cropped to 60%, stored and archived.
            Assert.Equal(60, view.projImage.texture.width);
            Assert.True(File.Exists(Utils.local_server_archive + "projects/project_4.jpg"));
            Assert.Equal("project", Data.Archive.items.Single(_i => _i.id == project.thumbnail).type);
            Assert.Equal(project.thumbnail, Build.Saved()[1].thumbnail);
            Assert.Equal("Cells", view.projTitle.text);
            Assert.Equal(new[] { "Templates", "11", "10" }, Grid());
            Assert.Equal(100, view.scenesSV.transform.GetChild(1).GetComponentInChildren<RawImage>().texture.width);
            Assert.True(view.tagsPanel.transform.Find("Tag_math").GetComponent<Toggle>().isOn);
            Assert.False(view.tagsPanel.transform.Find("Tag_art").GetComponent<Toggle>().isOn);
            Assert.Equal(Text("tag_math") + " ", view.tagsText.text);
            Assert.True(view.tagsText.GetComponentInParent<Button>().interactable);
            Assert.False(Active(view.markerButtons));
            Assert.True(Active(view.markerlessButtons));
        }

        [Fact]
        public void NewProjectGetsTheNextIdAndTheEmptyMessage()
        {
            Data.CurrentProject = new Project();
            Open();

            Assert.Equal(5, Data.CurrentProject.id);
            Assert.Equal(Text("new_project"), view.projTitle.text);
            Assert.True(view.noScenesMessage.activeSelf);
            Assert.Equal(new[] { "Templates" }, Grid());
            Assert.True(Active(view.markerButtons) && Active(view.markerlessButtons));
            Assert.False(view.Initialized);
        }

        [Fact]
        public void StoredThumbnailIsShownAndSceneWithoutPictureIsReported()
        {
            Build.Picture(Utils.local_server_archive + "projects/own.jpg", 30, 20);
            Data.Archive.items = Data.Archive.items.Append(new ArchiveContent(20, "project", "own", "jpg", "")).ToArray();
            project.thumbnail = 20;
            project.type = 0;
            File.Delete(scenes + "Scene11.jpg");
            Open();

            Assert.Equal(30, view.projImage.texture.width);
            Assert.Equal(Text("error_scene_corrupted"), Build.Accept(modal));
            Assert.Equal(new[] { "Templates", "10" }, Grid());
            Assert.True(Active(view.markerButtons));
            Assert.False(Active(view.markerlessButtons));
        }

        [Fact]
        public void RenamingDeletesTheOldPdfAndSaves()
        {
            Open();
            view.projTitle.text = "Tissues";
            main.ChangeProjectName(view.projTitle);

            Assert.False(File.Exists(pdf));
            Assert.Equal("Tissues", Build.Saved()[1].name);
            Assert.Equal("", PlayerPrefs.GetString(Prefs.PPrefs_pdfsToDelete));
        }

        [Fact]
        public void PdfThatCannotBeDeletedIsQueued()
        {
            Open();
            Process.Start("chattr", "+i " + pdf).WaitForExit();
            try
            {
                view.projTitle.text = "Tissues";
                main.ChangeProjectName(view.projTitle);
            }
            finally
            {
                Process.Start("chattr", "-i " + pdf).WaitForExit();
            }

            Assert.True(File.Exists(pdf));
            Assert.Equal(pdf + ";;", PlayerPrefs.GetString(Prefs.PPrefs_pdfsToDelete));
            Assert.Equal("Tissues", Build.Saved()[1].name);
        }

        [Fact]
        public void SavedProjectWithoutNameCannotLeave()
        {
            Open();
            project.name = "";
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            Assert.Equal(Text("error_project_name"), Build.Accept(modal));
            Assert.Empty(Host.LoadedScenes);

            // A project that is not stored yet leaves even without a name.
            Data.CurrentProject = new Project { id = 9 };
            main.CheckProjectName(1);

            Data.CurrentProject = project;
            project.name = "Cells";
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            Assert.Equal(new[] { "1 - Viewer", "2 - Inventor" }, Host.LoadedScenes);
        }

        [Fact]
        public void PictureFromTheFileBrowserBecomesTheThumbnail()
        {
            Open();
            int old = project.thumbnail;
            string picked = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(picked, new Texture2D(40, 10).EncodeToPNG());
            Console.SetIn(new StringReader(picked + "\n"));
            main.ChangeProjectImage();
            Assert.True(Host.RunUntil(() => project.thumbnail != old));

            ArchiveContent entry = Data.Archive.items.Single(_i => _i.id == project.thumbnail);
            Assert.Equal("project", entry.type);
            Assert.True(File.Exists(Utils.local_server_archive + "projects/" + entry.name + ".png"));
            Assert.DoesNotContain(Data.Archive.items, _i => _i.id == old);
            Assert.False(File.Exists(Utils.local_server_archive + "projects/project_4.jpg"));
            Assert.Equal(40, view.projImage.texture.width);
            Assert.Equal(project.thumbnail, Build.Saved()[1].thumbnail);
        }

        [Fact]
        public void PictureThatCannotBeCopiedIsReported()
        {
            Data.CurrentProject = new Project();
            Open();
            // A file where the projects folder should be makes the copy fail.
            File.WriteAllText(Utils.local_server_archive + "projects", "");
            string picked = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(picked, new Texture2D(4, 4).EncodeToJPG());
            Console.SetIn(new StringReader(picked + "\n"));
            main.ChangeProjectImage();

            Assert.Equal(Text("error_loading"), Build.Accept(modal));
            Assert.Equal(-1, Data.CurrentProject.thumbnail);
        }

        [Fact]
        public void TemplatesSetTheTypeOfNewAndEmptyProjectsOnly()
        {
            Data.CurrentProject = new Project();
            Open();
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
        public void DeletingScenesRemovesTheirFilesThePdfAndAnEmptiedProject()
        {
            Open();
            main.SelectScene(view.scenesSV.transform.Find("11").gameObject);
            Assert.Same(project.scenes[1], Data.CurrentScene);
            main.DeleteScene();
            Host.RunFrame();

            Assert.DoesNotContain(Data.Archive.items, _i => _i.id == 11);
            Assert.False(File.Exists(scenes + "Scene11.jpg"));
            Assert.False(File.Exists(pdf));
            Assert.Equal(new[] { 10 }, Build.Saved()[1].scenes.Select(_s => _s.id));
            Assert.Equal(new[] { "Templates", "10" }, Grid());

            // Editing removes the scene too; the project left empty leaves the stored list.
            main.SelectScene(view.scenesSV.transform.Find("10").gameObject);
            main.EditScene();
            Assert.False(File.Exists(scenes + "Scene10.jpg"));
            Assert.Empty(project.scenes);
            Assert.Equal(new[] { 2 }, Build.Saved().Select(_p => _p.id));
            Assert.True(Active(view.markerButtons));
            Assert.Equal(new[] { "4 - Blackboard" }, Host.LoadedScenes);
        }

        [Fact]
        public void TagsAreSwitchedListedAndSaved()
        {
            Open();
            view.tagsPanel.transform.Find("Tag_art").GetComponent<Toggle>().isOn = true;
            Assert.Equal(Text("tag_math") + " " + Text("tag_art") + " ", view.tagsText.text);
            view.tagsPanel.transform.Find("Tag_math").GetComponent<Toggle>().isOn = false;

            Assert.Equal(new[] { "art" }, project.tags);
            Assert.Equal(Text("tag_art") + " ", view.tagsText.text);
            Assert.Equal(new[] { "art" }, Build.Saved()[1].tags);

            view.ShowHideTags();
            Assert.Equal(1, view.tagsPanel.GetComponent<CanvasGroup>().alpha);
            Assert.True(view.tagsPanel.GetComponent<CanvasGroup>().blocksRaycasts);
            view.ShowHideTags();
            Assert.False(view.tagsPanel.GetComponent<CanvasGroup>().interactable);
        }
    }
}

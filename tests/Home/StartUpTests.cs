using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using Xunit;
using static Tests.Home.HomeServerScene;

namespace Tests.Home
{
    using Projects = com.pelvania.common.server.Projects;

    // HMainHandler's start-up, first and later runs, with the server down; its update check first.
    public class StartUpTests
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so `Clean` runs before each test and no test
        /// sees another's files or settings.
        /// </summary>
        public StartUpTests()
        {
            Clean();
        }

        [Fact]
        public void FirstRun_UnpacksTheBundledServer_AndLoadsAnEmptyArchiveAndProjects()
        {
            StartUp();

            // The update check with the server down: the error is logged and no update is offered.
            Assert.Contains("Cannot connect to destination host", Host.Errors);
            // `Shown` yields null here, so the cancel/OK window is not displayed and no update is
            // offered.
            Assert.Null(Shown(ModalWindowHandler.Instance.cancelOkWindow));
            Assert.Contains("SERVER NOT FOUND", Host.Errors);
            // The bundled server zip must be gone after unpacking.
            Assert.False(File.Exists(Utils.local_server_zip));
            // The projects file is read back through its own key pair, which shows it was written
            // encrypted.
            Assert.Empty(Read<Projects>(Utils.local_server + Utils.project_data, Utils.encryption_key_projs, Utils.encryption_auth_projs).projects);
            Assert.Empty(Data.AllProjects.projects);
            Assert.True(Directory.Exists(Utils.pdf_path));
            // The bundled archive is empty; the corrections add the default project picture.
            ArchiveContent logo = Assert.Single(Data.Archive.items);
            Assert.Equal(("project", "aclass_logo_solo", "jpg"), (logo.type, logo.name, logo.extension));
            // The logo's URL comes from its id through `FilesHelper`, so the entry and its file
            // path agree.
            Assert.Equal(Utils.local_server_archive + "projects/aclass_logo_solo.jpg", FilesHelper.GetProjectURL(logo.id));
            Assert.Single(Read<Archive>(Utils.local_server_archive + Utils.archive_data, Utils.encryption_key_archive, Utils.encryption_auth_archive).items);
        }

        [Fact]
        public void NewerVersion_AsksToUpdate_AndOkOpensTheDownload()
        {
            using StandInServer server = new StandInServer();
            // 4.10.0 pads to 041000, above 4.2.8's 040208, though it sorts lower as text.
            server.Write("version.txt", "4.10.0");
            BuildHome();
            ModalWindowHandler modal = ModalWindowHandler.Instance;

            // The version check runs over several frames, so the test waits for the window instead
            // of checking at once.
            Assert.True(Host.RunUntil(() => Shown(modal.cancelOkWindow) != null));
            Assert.Equal(L("update_available"), Message(modal.cancelOkWindow, "title"));
            modal.Accept();
            Assert.True(Host.RunUntil(() => Host.OpenedUrls.Count > 0));
            // OK opens exactly one address, the Windows download in `Utils.win_exe`.
            Assert.Equal(new[] { Utils.win_exe }, Host.OpenedUrls);
        }

        [Fact]
        public void StartWithoutServerSetting_TakesNoLocalFileForTheServers()
        {
            // The start (example) in a folder holding a newer version file, with no server setting.
            string folder = Path.Combine(Path.GetTempPath(), "app-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, Utils.version_file), "99.0.0");
            // Going three levels up from the test output folder reaches the tests project folder.
            string tests = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../.."));
            // The example's DLL is expected at the same relative output path under the sibling
            // `example` project.
            string dll = Path.Combine(tests, "../example", Path.GetRelativePath(tests, AppContext.BaseDirectory), "Example.dll");
            // `DOTNET_HOST_PATH` points to the running dotnet host when set; otherwise `dotnet` is
            // looked up on the PATH.
            ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", dll) { RedirectStandardOutput = true, WorkingDirectory = folder };
            // Removing the variable guarantees the child starts with no server setting, whatever
            // the test environment holds.
            info.Environment.Remove("APP_SERVER_URL");
            // Persistent data goes into the temporary folder, so the run cannot touch the tests'
            // own data.
            info.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(folder, "data");
            using Process start = Process.Start(info);
            // Standard output is read to the end before `WaitForExit`, so a full pipe cannot block
            // the child while the test waits.
            string output = start.StandardOutput.ReadToEnd();
            start.WaitForExit();
            // The folder is deleted before the asserts, so a failing assert still leaves no files
            // behind.
            Directory.Delete(folder, true);

            // The update check reaches no server: its error is logged and the start-up goes on.
            Assert.Contains("Cannot resolve destination host", output);
            Assert.Contains("Start-up done", output);
        }

        [Fact]
        public void LaterRun_EncryptsLegacyJson_AndCorrectsOnce()
        {
            // The legacy layout holds plain JSON files and a PDF loose in `local_path`, which
            // start-up has to convert and move.
            Directory.CreateDirectory(Utils.local_server_archive);
            File.WriteAllText(Utils.local_path + "old.pdf", "pdf");
            File.WriteAllText(Utils.local_server_archive + Utils.archive_json, JsonUtility.ToJson(new Archive
            {
                items = new[] { new ArchiveContent(1, "model", "car", "glb", ""), new ArchiveContent(2, "model", "box", "obj", "") }
            }));
            Concept concept = new Concept();
            // Model 7 has no archive entry, so it shows what happens to a model of unknown type.
            concept.farContents.modelContents = new[] { new ModelContent { id = 1, ry = 90 }, new ModelContent { id = 2, ry = 90 }, new ModelContent { id = 7, ry = 90 } };
            concept.closeContents.textContents = new[] { new TextContent { rx = 10, rz = 5 } };
            Projects legacy = new Projects { projects = new[] { new Project { id = 0, scenes = new[] { new Scene { id = 3, concepts = new[] { concept } } } } } };
            File.WriteAllText(Utils.local_server + Utils.project_json, JsonUtility.ToJson(legacy));

            StartUp();

            // Both JSON files are removed once their contents are written to the encrypted data
            // files.
            Assert.False(File.Exists(Utils.local_server + Utils.project_json));
            Assert.False(File.Exists(Utils.local_server_archive + Utils.archive_json));
            Assert.True(File.Exists(Utils.pdf_path + "old.pdf"));
            // Only glTF/GLB models turn by -180; texts get +90 on X and +180 on Z; all saved.
            Concept saved = Read<Projects>(Utils.local_server + Utils.project_data, Utils.encryption_key_projs, Utils.encryption_auth_projs).projects[0].scenes[0].concepts[0];
            // Model 1 is a glb: 90 - 180 = -90. Model 2 is an obj and keeps 90. Model 7 has no
            // entry and keeps 90.
            Assert.Equal(new[] { -90f, 90f, 90f }, saved.farContents.modelContents.Select(m => m.ry));
            // 10 + 90 = 100 on X and 5 + 180 = 185 on Z.
            Assert.Equal((100f, 185f), (saved.closeContents.textContents[0].rx, saved.closeContents.textContents[0].rz));
            // Ids 1 and 2 come from the legacy archive, and start-up adds a third entry.
            Assert.Equal(new[] { 1, 2, 3 }, Data.Archive.items.Select(i => i.id));
            Assert.Equal(2, Data.ArchiveModels.Count);

            // The next start finds the flag set and leaves the rotations alone.
            Host.Reset();
            Data.Archive = null;
            Data.AllProjects = null;
            StartUp();
            // The value stays -90, not -270, so the rotation correction is not applied a second
            // time.
            Assert.Equal(-90f, Data.AllProjects.projects[0].scenes[0].concepts[0].farContents.modelContents[0].ry);
            // Still three items, so the added entry is not duplicated.
            Assert.Equal(3, Data.Archive.items.Length);
        }

        [Fact]
        public void LaterRun_WithoutArchiveFile_UnpacksTheServerAgain_AndKeepsTheProjects()
        {
            // The projects folder exists with saved projects but no archive file, which sends
            // start-up back to unpacking.
            Directory.CreateDirectory(Utils.local_server);
            Directory.CreateDirectory(Utils.local_path + "Other");
            Data.AllProjects = new Projects { projects = new[] { new Project { id = 5 } } };
            Data.SaveProjects();
            Data.AllProjects = null;
            // A stored app version marks this as a later run rather than a first one.
            PlayerPrefs.SetFloat(Prefs.PPrefs_AppVersion4, 4);

            StartUp();

            Assert.Contains("NO ARCHIVE FILE", Host.Errors);
            // Unpacking again leaves unrelated folders under `local_path` in place.
            Assert.True(Directory.Exists(Utils.local_path + "Other"));
            Assert.Equal(5, Assert.Single(Data.AllProjects.projects).id);
            // Unlike the first run, the archive stays empty here, with no logo entry.
            Assert.Empty(Data.Archive.items);
        }
    }

    // The encrypted data files (Data.Save*, HMainHandler, CodeValidator) rest on Encryption.
    public class EncryptionTests
    {
        [Fact]
        public void TamperedShortOrBrokenText_GivesNull()
        {
            // The same key pair that `Data` uses for the archive seals a small JSON text.
            string sealedText = Encryption.SimpleEncrypt("{\"items\":[]}", Utils.encryption_key_archive, Utils.encryption_auth_archive);
            byte[] bytes = System.Convert.FromBase64String(sealedText);
            // Flipping one bit inside the decoded payload must make authentication fail, so
            // decryption returns null rather than altered text.
            bytes[20] ^= 1;

            Assert.Null(Encryption.SimpleDecrypt(System.Convert.ToBase64String(bytes), Utils.encryption_key_archive, Utils.encryption_auth_archive, 0));
            // Forty base64 characters are too short to hold a complete sealed message.
            Assert.Null(Encryption.SimpleDecrypt(sealedText.Substring(0, 40), Utils.encryption_key_archive, Utils.encryption_auth_archive, 0));
            // Plain JSON is not valid base64.
            Assert.Null(Encryption.SimpleDecrypt("{\"items\":[]}", Utils.encryption_key_archive, Utils.encryption_auth_archive, 0));
            Assert.Null(Encryption.SimpleDecrypt("", Utils.encryption_key_archive, Utils.encryption_auth_archive, 0));
        }
    }
}

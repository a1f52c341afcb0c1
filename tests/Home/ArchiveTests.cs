/*
 * Checks where FilesHelper stores picked files, how it picks ids and free names, how the archive
 * index is saved, and how ProjectsImporter brings a shared zip into the archive. Every fact starts
 * from Clean, an empty Data.Archive and a picked folder. Test files hold their own name or entry
 * path as text, so reading a stored file tells where it came from.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using com.pelvania.inventor;
using UnityEngine;
using Xunit;
using static Tests.Home.HomeServerScene;

namespace Tests.Home
{
    // The archive layout that ElementLoader, PMainHandler, the grids and the importer share.
    public class ArchiveTests
    {
        public ArchiveTests()
        {
            // Clean runs first, then the archive is set to an empty item array, so the first
            // stored file gets id 0.
            Clean();
            Data.Archive = new Archive { items = new ArchiveContent[0] };
            Directory.CreateDirectory(Utils.local_path + "picked");
        }

        /// <summary>
        /// Writes a small file whose text is its own name and returns its path.
        /// </summary>
        private static string Picked(string _name)
        {
            string path = Utils.local_path + "picked/" + _name;
            File.WriteAllText(path, _name);
            return path;
        }

        [Fact]
        public void StoredFiles_GoToTheirTypeFolder_WithFreeNames_AndTheArchiveIsSaved_MissingOnesAreNot()
        {
            Data.CurrentContentType = Data.ContentType.audio;
            // A source that does not exist gives id −1 and an empty path, or −1 from
            // SaveFileToArchive; either way no archive item is added and an error is logged.
            Data.ContentInfo missing = FilesHelper.SaveFileToServer(Utils.local_path + "picked/none.mp3");
            Assert.Equal((-1, ""), (missing.id, missing.path));
            Assert.Equal(-1, FilesHelper.SaveFileToArchive(Utils.local_path + "none.jpg"));
            Assert.Empty(Data.Archive.items);
            Assert.NotEmpty(Host.Errors);

            Data.CurrentContentType = Data.ContentType.model;
            Data.ContentInfo first = FilesHelper.SaveFileToServer(Picked("car.glb"), Picked("preview.png"));
            Data.ContentInfo second = FilesHelper.SaveFileToServer(Picked("car.glb"));
            Data.CurrentContentType = Data.ContentType.image;
            Data.ContentInfo image = FilesHelper.SaveFileToServer(Picked("cat.PNG"), "");

            // .glb goes with .gltf, where ElementLoader writes model previews.
            Assert.Equal((0, Utils.local_server_archive + "models/gltf/car.glb"), (first.id, first.path));
            // The second car.glb gets the next id, 1, and the free name car1.glb; the image keeps
            // its name, but its extension is lowercased.
            Assert.Equal((1, Utils.local_server_archive + "models/gltf/car1.glb"), (second.id, second.path));
            Assert.Equal(Utils.local_server_archive + "images/cat.png", image.path);
            // A model's thumbnail goes to the thumbnails folder beside it; an image saved with an
            // empty preview uses itself as its thumbnail.
            Assert.Equal(Utils.local_server_archive + "models/gltf/thumbnails/preview.png", FilesHelper.GetThumbnailURL(Data.Archive.items[0]));
            Assert.True(File.Exists(FilesHelper.GetThumbnailURL(Data.Archive.items[0])));
            Assert.Equal(image.path, FilesHelper.GetThumbnailURL(Data.Archive.items[2]));
            Assert.Equal(second.path, FilesHelper.GetContentURL(Data.Archive.items[1]));
            Assert.Equal(2, Data.ArchiveModels.Count);
            Assert.Single(Data.ArchiveImages);
            // Reading the saved index back with the archive key and auth finds all three items.
            Assert.Equal(3, Read<Archive>(Utils.local_server_archive + Utils.archive_data, Utils.encryption_key_archive, Utils.encryption_auth_archive).items.Length);

            // An element's name gives its tool set.
            Assert.Equal(new[] { "image", "gif", "audio", "video", "model", "model", "text", "" },
                new[] { "a.JPG", "b.gif", "c.wav", "d.mp4", "e.glb", "f.zip", "Text", "g.doc" }.Select(FilesHelper.GetType));
        }

        [Fact]
        public void SharedZip_IsImportedWithNewIds_OrReportsFailure()
        {
            // An existing item with id 4 makes the imported ones 5 and 6; of the five zip entries,
            // only the model and the image become items.
            Data.Archive.items = new[] { new ArchiveContent(4, "image", "old", "png", "") };
            using (ZipArchive zip = ZipFile.Open(Utils.local_path + "shared.zip", ZipArchiveMode.Create))
            {
                foreach (string entry in new[] { "models/gltf/car.glb", "models/gltf/car.bin", "models/gltf/thumbnails/car.png", "images/cat.png", "readme.txt" })
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                        writer.Write(entry);
                }
            }
            Modal();
            int result = -1;
            ProjectsImporter importer = ProjectsImporter.Instance;
            // The import reports through its callback, 1 on success and 0 on failure, so −1 marks
            // that no result has come yet.
            importer.StartCoroutine(importer.ImportArchiveFiles(r => result = r));
            Assert.True(Host.RunUntil(() => result != -1));

            Assert.Equal(1, result);
            Assert.Equal(new[] { 4, 5, 6 }, Data.Archive.items.Select(i => i.id));
            ArchiveContent model = Data.ArchiveModels[0];
            // Each entry's text is its own path, so these reads show which zip entry ended up at
            // each archive location.
            Assert.Equal("models/gltf/car.glb", File.ReadAllText(FilesHelper.GetContentURL(model)));
            Assert.Equal("models/gltf/thumbnails/car.png", File.ReadAllText(FilesHelper.GetThumbnailURL(model)));
            Assert.False(File.Exists(Utils.local_path + "shared.zip"));

            // With shared.zip deleted by the first import, running the import again reports 0.
            result = -1;
            importer.StartCoroutine(importer.ImportArchiveFiles(r => result = r));
            Assert.True(Host.RunUntil(() => result != -1));
            Assert.Equal(0, result);
        }
    }
}

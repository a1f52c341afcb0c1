/*
 * Tests three data tools and a JSON helper, each test starting from an empty persistent data
 * folder. A tool is added as a component on a new GameObject, and one Host.RunFrame runs its
 * start-up code. The tests then read back what the tool wrote: a plain banner list in persistent
 * data, or encrypted project and archive files decrypted through HomeServerScene.Read.
 */
using System.IO;
using com.pelvania.common.banners;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using Xunit;
using static Tests.Home.HomeServerScene;

namespace Tests.Home
{
    using Projects = com.pelvania.common.server.Projects;

    // The data tools BannersTest, EncriptExample, DecriptExample and JsonHelper.
    public class DataToolsTests
    {
        public DataToolsTests()
        {
            // Clean empties persistent data and resets Host, so files or logs left by another test
            // can't satisfy these assertions.
            Clean();
        }

        [Fact]
        public void BannersTest_WritesTheBannerList_DecriptExampleOnlyLogs()
        {
            GameObject tool = new GameObject("Tool");
            tool.AddComponent<BannersTest>();
            tool.AddComponent<DecriptExample>();
            // One frame runs the start-up of both components; the exact log list below means the
            // two together logged only "finished".
            Host.RunFrame();

            Banners banners = JsonUtility.FromJson<Banners>(File.ReadAllText(Application.persistentDataPath + "/banners.json"));
            Assert.Equal(0, banners.version);
            Assert.Equal(new[] { 1, 2, 3, 4 }, System.Array.ConvertAll(banners.items, b => b.id));
            Assert.Equal(new[] { "finished" }, Host.Logs);
        }

        [Fact]
        public void EncriptExample_EncryptsTheLegacyFilesAsTheStartUpReadsThem()
        {
            // WriteAllText doesn't create folders, so the archive folder has to exist before the
            // plain archive list is written into it.
            Directory.CreateDirectory(Utils.local_server_archive);
            File.WriteAllText(Utils.local_server + Utils.project_json, "{\"projects\":[{\"id\":5,\"name\":\"Cells\"}]}");
            File.WriteAllText(Utils.local_server_archive + Utils.archive_json, "{\"items\":[{\"id\":2,\"type\":\"image\",\"name\":\"cell\",\"extension\":\"png\"}]}");
            new GameObject("Tool").AddComponent<EncriptExample>();
            Host.RunFrame();

            Assert.Contains("finished", Host.Logs);
            Assert.Equal("Cells", Read<Projects>(Utils.local_server + Utils.project_data, Utils.encryption_key_projs, Utils.encryption_auth_projs).projects[0].name);
            Assert.Equal("cell", Read<Archive>(Utils.local_server_archive + Utils.archive_data, Utils.encryption_key_archive, Utils.encryption_auth_archive).items[0].name);
        }

        [Fact]
        public void JsonHelper_WrapsArraysInItems()
        {
            // The array is serialized inside a wrapping object under "Items", because JsonUtility
            // can't serialize a bare top-level array; FromJson reads the same wrapper back.
            string json = JsonHelper.ToJson(new[] { new ArchiveContent(1, "audio", "song", "mp3", "") });

            Assert.StartsWith("{\"Items\":[", json);
            Assert.Equal("song", JsonHelper.FromJson<ArchiveContent>(json)[0].name);
        }
    }
}

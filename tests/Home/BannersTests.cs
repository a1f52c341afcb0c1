using System.IO;
using com.pelvania.common.banners;
using com.pelvania.common.utils;
using com.pelvania.home;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Home.HomeServerScene;

namespace Tests.Home
{
    // The start-up stores the banners (bundled, or the server's when newer) and the home view shows them.
    public class BannersTests
    {
        public BannersTests()
        {
            Clean();
        }

        [Fact]
        public void FirstRunCopiesTheBundledBanners_ServerBannersAreTakenOnlyWhenTheirVersionIsHigher()
        {
            using StandInServer server = new StandInServer();
            // Images i.png of i x 1 pixels; 4.png is missing, so its download fails.
            for (int i = 1; i < 4; i++)
            {
                server.Write("banners/" + i + ".png", new Texture2D(i, 1).EncodeToPNG());
            }
            Banners served = new Banners { version = 0, items = new[] { new Banner { id = 7 } } };
            server.Write("banners/banners.json", JsonUtility.ToJson(served));
            // The same version offers no update.
            server.Write("version.txt", Application.version);

            HMainHandler main = BuildHome();
            Assert.True(Host.RunUntil(() => StartedUp(main)));
            Assert.Null(Shown(ModalWindowHandler.Instance.cancelOkWindow));
            foreach (string name in new[] { "banners.json", "1.png", "2.png", "3.png", "4.png" })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "Banners", name)), File.ReadAllBytes(Utils.banners_path + name));
            }
            Assert.Equal(4, Data.Banners.items.Length);
            foreach (GameObject banner in main.viewer.banners)
            {
                // The blank 4x1 image, fitted into its 400x200 box.
                RawImage image = banner.GetComponentInChildren<RawImage>();
                Assert.Equal(4, image.texture.width);
                Assert.Equal(new Vector2(400, 100), image.GetComponent<RectTransform>().rect.size);
            }

            // A higher version at the next start: stored, and its images replace the ones that download.
            served.version = 1;
            server.Write("banners/banners.json", JsonUtility.ToJson(served));
            Host.Reset();
            main = BuildHome();
            Assert.True(Host.RunUntil(() => StartedUp(main)));
            Assert.Equal(7, Data.Banners.items[0].id);
            Assert.Equal(1, JsonUtility.FromJson<Banners>(File.ReadAllText(Utils.banners_path + Utils.banners_json)).version);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(i < 3 ? i + 1 : 4, main.viewer.banners[i].GetComponentInChildren<RawImage>().texture.width);
            }
        }
    }
}

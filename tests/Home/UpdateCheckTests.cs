using com.pelvania.common.utils;
using com.pelvania.home;
using UnityEngine;
using Xunit;
using static Tests.Home.HomeServerScene;

namespace Tests.Home
{
    // J2: the start-up asks the server for its version first.
    public class UpdateCheckTests
    {
        public UpdateCheckTests()
        {
            StartScene.Clean();
        }

        [Fact]
        public void NewerVersion_AsksToUpdate_AndOkOpensTheDownload()
        {
            using StandInServer server = new StandInServer();
            // 4.10.0 pads to 041000, above 4.2.8's 040208, though it sorts lower as text.
            server.Write("version.txt", "4.10.0");
            BuildHome();
            ModalWindowHandler modal = ModalWindowHandler.Instance;

            Assert.True(Host.RunUntil(() => Shown(modal.cancelOkWindow) != null));
            Assert.Equal(L("update_available"), StartScene.Message(modal.cancelOkWindow, "title"));
            modal.Accept();
            Assert.True(Host.RunUntil(() => Host.OpenedUrls.Count > 0));
            Assert.Equal(new[] { Utils.win_exe }, Host.OpenedUrls);
        }

        [Fact]
        public void SameVersion_ShowsNothing()
        {
            using StandInServer server = new StandInServer();
            server.Write("version.txt", Application.version);
            HMainHandler main = BuildHome();

            Assert.True(Host.RunUntil(() => StartedUp(main)));
            Assert.Null(Shown(ModalWindowHandler.Instance.cancelOkWindow));
        }

        [Fact]
        public void NoServer_LogsTheError_AndTheStartUpGoesOn()
        {
            HMainHandler main = BuildHome();

            Assert.True(Host.RunUntil(() => StartedUp(main)));
            Assert.Contains("Cannot connect to destination host", Host.Errors);
            Assert.Null(Shown(ModalWindowHandler.Instance.cancelOkWindow));
        }
    }
}

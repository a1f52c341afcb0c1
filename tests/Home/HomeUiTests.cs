/*
 * Drives the home handlers directly, without a server: links and exit, scene loading, a
 * self-removing overlay, and the modal window host. Host records what the engine would do (opened
 * URLs, loaded scenes, quit requests, logs) and steps frames at a set DeltaTime. Each test calls
 * handler methods, then compares those records. ModalWindowTests builds a new modal host in its
 * constructor and runs one frame before any window is shown, and answers are collected in one
 * string so their order is checked too.
 */
using com.pelvania.common.utils;
using com.pelvania.home;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Home.HomeServerScene;

namespace Tests.Home
{
    // Links and exit, scene change, DestroyByTime.
    public class HomeUiTests
    {
        public HomeUiTests()
        {
            // Only the host is reset; no test in this class reads persistent data.
            Host.Reset();
        }

        [Fact]
        public void HomeLinks_OpenTheirAddresses_AndExitQuits()
        {
            // A bare HMainHandler with no viewer is enough for the link and exit calls; no frame
            // runs, so its Start never does.
            HMainHandler main = Go("Main", null).AddComponent<HMainHandler>();
            for (int i = 0; i < 6; i++)
                main.OpenLink(i);
            for (int i = 0; i < 3; i++)
                main.OnBannerClicked(i);
            main.OnInAppsClicked();
            main.OnLogoClick();
            main.OnAClassLogoClick();
            main.Exit();

            // Twelve addresses in call order: six from OpenLink, three from banners, then in-apps,
            // logo and the second logo; OpenLink(1) and OpenLink(4) record empty strings, and Exit
            // adds none.
            Assert.Equal(new[]
            {
                "https://www.facebook.com/exampleoutreach/", "", "https://twitter.com/exampleoutreach",
                "https://www.instagram.com/exampleoutreach/", "", "mailto:contact@outreach.example",
                "http://www.studio.example/arapp/beta/index.php", "http://arapp.example/tutorials.html",
                "http://www.studio.example/arapp/resources.html", "https://outreach.example/contact/",
                "https://outreach.example", "http://arapp-education.example/",
            }, Host.OpenedUrls);
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void LoadScene_ShowsTheChanger_AndLoadsTheNamedScene()
        {
            GameObject view = Go("View", null);
            GameObject changer = Go("SceneChanger", view);
            changer.SetActive(false);
            ViewHandler handler = view.AddComponent<ViewHandler>();

            // The enum entry loads "3 - Projects", and the changer is already active once the call
            // returns.
            handler.LoadScene(ViewHandler.SCENES.Projects);
            Assert.True(changer.activeSelf);
            // Loading by index: 7 records "7 - Printer" while 8 records an empty name.
            handler.LoadScene(7);
            handler.LoadScene(8);

            Assert.Equal(new[] { "3 - Projects", "7 - Printer", "" }, Host.LoadedScenes);
        }

        [Fact]
        public void DestroyByTime_RemovesItsObjectAfterTheLoadingLimit()
        {
            // One second per frame, so the number of frames run equals the seconds elapsed.
            Host.DeltaTime = 1f;
            GameObject overlay = new GameObject("Loading");
            overlay.AddComponent<DestroyByTime>();

            // After max_loading_time - 1 seconds the object still exists; two more frames pass the
            // limit, and it is gone and its name is logged.
            Host.RunFrames((int)Utils.max_loading_time - 1);
            // Unity's overloaded equality is used, so a destroyed object compares equal to null
            // while the reference is still held.
            Assert.True(overlay != null);
            Host.RunFrames(2);
            Assert.True(overlay == null);
            Assert.Contains("Loading", Host.Logs);
        }
    }

    // The one persistent modal window host.
    public class ModalWindowTests
    {
        /// <summary>
        /// A new host for each test; the constructor runs one frame so its start-up is done before
        /// any window is shown.
        /// </summary>
        private readonly ModalWindowHandler modal;
        /// <summary>
        /// Answer callbacks append here, so the final string shows which ran and in what order.
        /// </summary>
        private string answer = "";

        public ModalWindowTests()
        {
            Host.Reset();
            modal = Modal();
            Host.RunFrame();
        }

        [Fact]
        public void MessageWindow_ClosesWhenFinished_AndAppendsExtraToTheLastMessage()
        {
            modal.ShowMessageWindow("Title", "Loading");
            // Empty title and message keep the earlier ones, and the extra replaces the previous
            // extra, so the result is "Loading 60%", not "Loading 50% 60%".
            modal.UpdateMessageWindow("", "", " 50%");
            modal.UpdateMessageWindow("", "", " 60%");
            Assert.Equal("Loading 60%", Message(modal.messageWindow));
            Assert.Equal(1, modal.mainPanel.GetComponent<CanvasGroup>().alpha);

            // Once Finished is set, the next frames close the message window and return the
            // backdrop alpha to 0.
            modal.Finished = true;
            Host.RunFrames(2);
            Assert.Null(Shown(modal.messageWindow));
            Assert.Equal(0, modal.mainPanel.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void MessageWindow_TimesOutWithAnError()
        {
            // At half a second per frame, max_loading_time is reached after twice as many frames,
            // and the timeout then swaps in the localized error title and message.
            Host.DeltaTime = 0.5f;
            modal.ShowMessageWindow("", "Loading");
            Assert.True(Host.RunUntil(() => Message(modal.messageWindow) == L("error_time_limit")));
            Assert.True(Time.time >= Utils.max_loading_time);
            Assert.Equal(L("error"), Message(modal.messageWindow, "title"));

            // After the error has shown, the window closes by itself and Finished is true.
            Assert.True(Host.RunUntil(() => Shown(modal.messageWindow) == null));
            Assert.True(modal.Finished);
        }

        [Fact]
        public void CancelOkWindow_HasCaptionsAndIcon_AndRunsTheChosenAnswer_OpeningAWindowDropsTheOneShowing()
        {
            // Captions "keep" and "" with icon index 1: per the assertions, the cancel caption
            // becomes KEEP, the empty ok caption becomes OK, and the icon becomes the second
            // sprite.
            modal.ShowCancelOkWindow("T", "M", () => answer += "cancel", () => answer += "ok", "keep", "", 1);
            // Localized defaults come from the bundled strings file; an unknown key stays as it is.
            Assert.Equal(("KEEP", "OK", "no_such_key"), (modal.cancelButtonText2.text, modal.okButtonText.text, L("no_such_key")));
            Assert.Same(modal.cancelIconImages[1], modal.cancelIcon.sprite);
            // Cancel runs the cancel callback; one frame lets that window close before the next
            // one opens.
            modal.Cancel();
            Host.RunFrame();

            // Opening a window drops the one showing (ok: StartUpTests).
            modal.ShowCancelOkWindow("T", "M", () => answer += "cancel", () => answer += "ok");
            Assert.Equal(L("modal_cancel"), modal.cancelButtonText.text);
            // The accept window hides the cancel/ok window without running either of its
            // callbacks, so only " accepted" follows "cancel".
            modal.ShowAcceptWindow("T", "M", () => answer += " accepted");
            Assert.Null(Shown(modal.cancelOkWindow));
            modal.Accept();
            Host.RunFrames(2);

            Assert.Equal("cancel accepted", answer);
        }

        [Fact]
        public void DontShowOption_IsHandedToTheAnswer()
        {
            // The WithButton variant activates the don't-show button and hands its Toggle's isOn
            // value to the callback.
            modal.ShowAcceptWindowWithButton("T", "M", (dontShow) => answer += "accept:" + dontShow);
            Assert.True(modal.dontShowButton.activeSelf);
            modal.dontShowButton.GetComponentInChildren<Toggle>().isOn = true;
            modal.Accept();
            Host.RunFrame();

            // This window's Toggle was never turned on, so cancel receives False; the Toggle set
            // above belongs to the accept window.
            modal.ShowCancelOkWindowWithButton("T", "M", (dontShow) => answer += " cancel:" + dontShow, (dontShow) => answer += " ok:" + dontShow);
            modal.Cancel();
            Host.RunFrame();

            // true activates the up/down tip; accepting hands False because the tips window's
            // Toggle is untouched.
            modal.ShowARVRTipsWindow(true, (dontShow) => answer += " tips:" + dontShow);
            Assert.True(modal.upDownTip.activeSelf);
            modal.Accept();
            Host.RunFrame();

            Assert.Equal("accept:True cancel:False tips:False", answer);
        }

        [Fact]
        public void TapWindow_AcceptsOnAClick_AndARCoreDimsTheBackdrop()
        {
            modal.ShowARCoreWindow(() => answer += "arcore");
            // The ARCore window dims the backdrop to alpha 100 of 255; accepting restores 180.
            Assert.Equal(100, ((Color32)modal.mainPanel.GetComponent<Image>().color).a);
            modal.Accept();
            Host.RunFrame();
            Assert.Equal(180, ((Color32)modal.mainPanel.GetComponent<Image>().color).a);

            modal.ShowTapWindow(() => answer += " tap");
            // This frame has no click, so the tap answer has not run yet.
            Host.RunFrame();
            Assert.Equal("arcore", answer);
            // With the left button down, the next frames run the tap answer.
            Host.MouseButtonsDown[0] = true;
            Host.RunFrames(2);

            Assert.Equal("arcore tap", answer);

            // Another window closes the tap window and brings the backdrop back.
            modal.ShowTapWindow(() => answer += " again");
            // The message window hides the open tap window (alpha 0) without running its answer,
            // and the backdrop is back at 180.
            modal.ShowMessageWindow("", "M");
            Assert.Equal((0f, 180), (modal.tipsTapWindow.GetComponent<CanvasGroup>().alpha, ((Color32)modal.mainPanel.GetComponent<Image>().color).a));
        }

        [Fact]
        public void OnlyTheFirstHostSurvives_SceneLoads()
        {
            // A second ModalWindowHandler's object is destroyed by the time AddComponent returns,
            // because a host already exists.
            GameObject second = new GameObject("ModalWindow");
            second.AddComponent<ModalWindowHandler>();
            Assert.True(second == null);
            // The first host has to outlive a scene load and remain ModalWindowHandler.Instance.
            SceneManager.LoadScene("1 - Viewer");
            Host.RunFrame();

            Assert.Same(modal, ModalWindowHandler.Instance);
            Assert.True(modal != null);
        }
    }
}

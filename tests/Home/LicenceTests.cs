/*
 * Exercises CodeValidator and HMainHandler.ReleaseCode, either with no server at all or with
 * StandInServer, whose answers the tests treat as refusals. Each test starts from Clean, so no
 * code file exists unless StoreCode writes one, and StartLogin builds the modal host and login
 * panel and runs one frame for their start-up. Requests complete over later frames, so results are
 * awaited with RunUntil or NextWindow, which waits up to 2000 frames for a window to show. The
 * code file is decrypted and split on ';' to check how a stored code is rewritten.
 */
using System;
using System.IO;
using com.pelvania.common.utils;
using com.pelvania.home;
using UnityEngine;
using Xunit;
using static Tests.Home.HomeServerScene;

namespace Tests.Home
{
    // The licence code gate, against the refusing stand-in server or no server at all.
    public class LicenceTests
    {
        /// <summary>
        /// Path of the encrypted code file that StoreCode writes and CodeValidator rewrites.
        /// </summary>
        private readonly string codeFile = Utils.local_path + Utils.code_data;
        private ModalWindowHandler modal;
        private CodeValidator login;

        public LicenceTests()
        {
            Clean();
        }

        // The login panel's Start runs on the first frame.
        private void StartLogin()
        {
            modal = Modal();
            // The panel gets a CanvasGroup because the tests read its alpha: 1 means the gate is
            // still up.
            login = LoginPanel(Go("LoginPanel", null, typeof(CanvasGroup)));
            Host.RunFrame();
        }

        // The window's message once it shows, or null (frames wait for a pending request).
        private string NextWindow(GameObject _window)
        {
            // The result of RunUntil is ignored: after a timeout Shown returns null, which callers
            // assert to mean nothing showed.
            Host.RunUntil(() => Shown(_window) != null, 2000);
            return Shown(_window);
        }

        [Fact]
        public void Validate_EmptySendsNothing_NoServerIsAnInternetError_RefusedIsIncorrect()
        {
            StartLogin();
            // No code file: the panel stays up.
            Assert.Equal(1, login.GetComponent<CanvasGroup>().alpha);
            // With no code entered, Validate sends nothing, so no accept window appears.
            login.Validate();
            Assert.Null(NextWindow(modal.acceptWindow));

            // With a code but no server listening, the request fails and the internet error shows.
            login.SetRegistrationCode(Field("ABCD-1234"));
            login.Validate();
            Assert.Equal(L("error_internet"), NextWindow(modal.acceptWindow));
            modal.Accept();

            using StandInServer server = new StandInServer();
            // The same code, now refused by the server, sets the inline error text instead of
            // opening a window, leaves the user logged out and writes no code file.
            login.Validate();
            Assert.True(Host.RunUntil(() => login.errorTextValidate.text != ""));
            Assert.Equal(L("error_code_incorrect"), login.errorTextValidate.text);
            Assert.False(Utils.logged);
            Assert.False(File.Exists(codeFile));
            Assert.Equal(1, login.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void StoredExpiredCode_NoServer_IsRefused_AndStaysExpired()
        {
            // Expired yesterday, last checked 40 days ago, next check due 10 days ago.
            DateTime expiration = DateTime.Today.AddDays(-1);
            StoreCode(expiration, DateTime.Today.AddDays(-40), DateTime.Today.AddDays(-10));
            StartLogin();

            // With no server, the stored expiry decides: the expired code shows an error and the
            // panel stays at alpha 1.
            Assert.Equal(L("error_code_expired"), NextWindow(modal.acceptWindow));
            Assert.False(Utils.logged);
            Assert.Equal(1, login.GetComponent<CanvasGroup>().alpha);
            // Rewritten with today's check; the next check is pulled back to two days before expiry.
            string[] stored = Encryption.SimpleDecrypt(File.ReadAllText(codeFile), Utils.encryption_key_code, Utils.encryption_auth_code, 0).Split(';');
            // If today is the 10th, the stored fields read expiry 9th, last check 10th, next check
            // 7th: the expiry is kept and the next check is set to two days before it.
            Assert.Equal(expiration.ToString("yyyy-MM-dd"), stored[1]);
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), stored[2]);
            Assert.Equal(expiration.AddDays(-2).ToString("yyyy-MM-dd"), stored[3]);
        }

        [Fact]
        public void StoredCodeDueForCheck_NoServer_AsksForTheCheck_ThenValidates()
        {
            // Valid for a year with a check due today, so the validator asks for an online check
            // first.
            StoreCode(DateTime.Today.AddYears(1), DateTime.Today.AddMonths(-1), DateTime.Today);
            StartLogin();

            Assert.Equal(L("error_code_check"), NextWindow(modal.acceptWindow));
            // Accepting starts that check, which with no server ends in the internet error, still
            // logged out.
            modal.Accept();
            Assert.True(Host.RunUntil(() => Shown(modal.acceptWindow) == L("error_internet")));
            Assert.False(Utils.logged);
        }

        [Fact]
        public void InvitationCode_Refused_ShowsTheErrorText()
        {
            using StandInServer server = new StandInServer();
            // The server is started before the panel, so the invitation check reaches it.
            StartLogin();
            login.SetInvitationCode(Field("INVITE-1"));
            login.CheckInvitationCode();
            // A checking message shows while the request is pending.
            Assert.Equal(L("checking_code"), NextWindow(modal.messageWindow));

            // The refusal goes to the register error text; the message window then closes and the
            // registration form stays hidden.
            Assert.True(Host.RunUntil(() => login.errorTextRegister.text != ""));
            Assert.Equal(L("error_code_incorrect"), login.errorTextRegister.text);
            Assert.True(Host.RunUntil(() => Shown(modal.messageWindow) == null));
            Assert.False(login.registrationPanel.activeSelf);
        }

        [Fact]
        public void RegisterWithAFieldEmpty_AndRecoverWithoutEmail_SendNothing_RecoverRefusedIsNotRegistered()
        {
            StartLogin();
            // Three of the four form fields are filled; school is left empty.
            login.SetInvitationCode(Field("INVITE-1"));
            login.SetUserName(Field("Ana"));
            login.SetEmail(Field("ana@school.example"));
            login.Register();
            Assert.Equal(L("registering_user"), NextWindow(modal.messageWindow));
            // The school is empty: the message closes, and no request meets the missing server.
            Assert.True(Host.RunUntil(() => Shown(modal.messageWindow) == null));
            Assert.Null(NextWindow(modal.acceptWindow));

            // An empty recovery e-mail also sends nothing, so no window appears.
            login.RecoverCode(Field(""));
            Assert.Null(NextWindow(modal.acceptWindow));

            using StandInServer server = new StandInServer();
            // Recovery with an address the server refuses shows the not-registered error.
            login.RecoverCode(Field("ana@school.example"));
            Assert.Equal(L("error_email_not_registered"), NextWindow(modal.acceptWindow));
        }

        [Fact]
        public void Buttons_FollowTheirFields()
        {
            StartLogin();
            login.SetInvitationCode(Field(""));
            login.SetRegistrationCode(Field(""));
            login.SetRecoverEmail(Field(""));
            // Each button is enabled only while its own field has text; a single character is
            // enough.
            Assert.False(login.registerButton.interactable || login.validateButton.interactable || login.recoverButton.interactable);
            login.SetInvitationCode(Field("I"));
            login.SetRegistrationCode(Field("C"));
            login.SetRecoverEmail(Field("e"));
            Assert.True(login.registerButton.interactable && login.validateButton.interactable && login.recoverButton.interactable);

            // Registration needs every field, an '@' in the e-mail and the terms on; each setter checks again.
            login.SetUserName(Field("Ana"));
            login.SetEmail(Field("ana.school.example"));
            login.SetSchool(Field("School"));
            login.termsOfUset.isOn = true;
            login.SetTermsOfUse(login.termsOfUset);
            Assert.False(login.formRegisterButton.interactable);
            login.SetEmail(Field("ana@school.example"));
            Assert.True(login.formRegisterButton.interactable);
            login.termsOfUset.isOn = false;
            login.SetTermsOfUse(login.termsOfUset);
            Assert.False(login.formRegisterButton.interactable);
            login.termsOfUset.isOn = true;
            // termsOfUset is switched back on without calling SetTermsOfUse; the empty school
            // alone then keeps the button off.
            login.SetSchool(Field(""));
            Assert.False(login.formRegisterButton.interactable);
            // Setting the user name again re-runs the check, which still fails on the empty
            // school.
            login.SetUserName(Field("Ana"));
            Assert.False(login.formRegisterButton.interactable);
        }

        [Fact]
        public void ReleaseCode_WithoutCodeFile_OrRefused_ShowsTheReleaseError_AndTheBannerFollowsThePanel()
        {
            // A full home start-up with no server: the banners are shown and there is no code
            // file.
            HMainHandler main = BuildHome();
            modal = ModalWindowHandler.Instance;
            Assert.True(Host.RunUntil(() => StartedUp(main)));
            // The release banner stays hidden while the login panel is up.
            Assert.False(main.viewer.releaseCodeBanner.activeSelf);

            main.ReleaseCode();
            // A warning asks for confirmation first; accepting it tries the release, which fails
            // without a code file.
            Assert.Equal(L("release_code_warning"), NextWindow(modal.cancelOkWindow));
            modal.Accept();
            Assert.Equal(L("release_code_error"), NextWindow(modal.acceptWindow));
            modal.Accept();
            Assert.True(Host.RunUntil(() => Shown(modal.acceptWindow) == null));

            // With a stored (expired) code the refusing server answers; the error is logged, the file kept.
            StoreCode(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-40), DateTime.Today.AddDays(-10));
            using StandInServer server = new StandInServer();
            // The warning is accepted at once; the server answers with no result, which is logged
            // as an error, and the stored file is kept.
            main.ReleaseCode();
            modal.Accept();
            Assert.Equal(L("release_code_error"), NextWindow(modal.acceptWindow));
            Assert.Contains("no result", Host.Errors);
            Assert.True(File.Exists(codeFile));

            // Only a validated code hides the panel; the host hides it here to check the view's rule alone.
            main.viewer.loginPanel.GetComponent<CanvasGroup>().alpha = 0;
            // One frame lets the view react to alpha 0 and activate the release banner.
            Host.RunFrame();
            Assert.True(main.viewer.releaseCodeBanner.activeSelf);
        }
    }
}

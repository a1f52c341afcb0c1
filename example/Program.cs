/*
 * Builds by hand the objects and components of the home scene that an editor would normally set
 * up, then starts it and waits for it to finish loading. The language handler comes first, then
 * the modal window tree, then the home view with its login panel and four banners, and last the
 * main handler, which is given the view. Every object is assembled through Child, which makes each
 * one a UI object parented without moving. After that, Host runs frames until the projects and
 * banners are loaded, the version-4 preference is stored and every banner shows a texture. The
 * result is printed and returned as the exit code.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using com.pelvania.home;

namespace Example
{
    /// <summary>
    /// Does the host's part for scene "0 - Home": makes the scene's objects with the project's own
    /// components, sets what the inspector would set, then runs frames until the start-up is done.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // Prints the local storage folder and the server setting, so the output shows which
            // locations this run used.
            Console.WriteLine("Persistent data: " + Application.persistentDataPath);
            Console.WriteLine("Server: " + Utils.server);

            // Made first, so it exists before any of the objects below is built.
            new GameObject("LanguageHandler").AddComponent<LanguageHandler>();
            BuildModalWindow();
            HViewHandler view = BuildView();
            // AddComponent runs Awake right away, before viewer is assigned on the next line, so
            // only Start and later calls can rely on viewer being set.
            HMainHandler main = new GameObject("Main").AddComponent<HMainHandler>();
            main.viewer = view;

            // The start-up ends with the version-4 flag set and the banner images shown.
            bool done = Host.RunUntil(() => Data.AllProjects != null && Data.Banners != null
                && PlayerPrefs.GetFloat(Prefs.PPrefs_AppVersion4, 0) == 4
                && Array.TrueForAll(view.banners, b => b.GetComponentInChildren<RawImage>().texture != null), 3000);
            // Runs these extra frames whether the wait above succeeded or not.
            Host.RunFrames(10);

            Console.WriteLine("Start-up " + (done ? "done" : "not finished") + ": " + Data.AllProjects.projects.Length + " projects, "
                + Data.Archive.items.Length + " archive items, " + Data.Banners.items.Length + " banners, "
                + Host.Errors.Count + " errors logged");
            // Exit code 0 when the start-up predicate held in time, 1 otherwise.
            return done ? 0 : 1;
        }

        // The persistent modal host (ModalWindowHandler) and its windows.
        private static void BuildModalWindow()
        {
            // The Canvas makes this the root of its own UI tree, and every window below is a child
            // of MainPanel.
            GameObject root = new GameObject("ModalWindow", typeof(RectTransform), typeof(Canvas));
            GameObject mainPanel = Child(root, "MainPanel", typeof(CanvasGroup), typeof(Image));
            GameObject messageWindow = Window(mainPanel, "MessageWindow");
            GameObject cancelOkWindow = Window(mainPanel, "CancelOkWindow");
            GameObject acceptWindow = Window(mainPanel, "AcceptWindow");

            ModalWindowHandler modal = root.AddComponent<ModalWindowHandler>();
            modal.mainPanel = mainPanel;
            modal.messageWindow = messageWindow;
            modal.cancelOkWindow = cancelOkWindow;
            modal.acceptWindow = acceptWindow;
            modal.tipsARVRWindow = WithToggle(Child(mainPanel, "TipsARVRWindow", typeof(CanvasGroup)));
            modal.stdTipsARVRWindow = WithToggle(Child(mainPanel, "StdTipsARVRWindow", typeof(CanvasGroup)));
            modal.arCoreWindow = Child(mainPanel, "ARCoreWindow", typeof(CanvasGroup));
            modal.tipsTapWindow = Child(mainPanel, "TipsTapWindow", typeof(CanvasGroup));
            // Depends on tipsARVRWindow being assigned two lines above, since that window is the
            // parent here.
            modal.upDownTip = Child(modal.tipsARVRWindow, "UpDownTip");
            modal.dontShowButton = WithToggle(Child(acceptWindow, "DontShowButton"));
            modal.dontShowButton2 = WithToggle(Child(cancelOkWindow, "DontShowButton2"));
            // AcceptWindow and CancelOkWindow each get their own "OkText" child, so the two labels
            // share a name but not a parent.
            modal.okButtonText = Child(acceptWindow, "OkText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.okButtonText2 = Child(cancelOkWindow, "OkText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.cancelButtonText = Child(cancelOkWindow, "CancelText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.cancelButtonText2 = Child(cancelOkWindow, "CancelText2", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.cancelIcon = Child(cancelOkWindow, "CancelIcon", typeof(Image)).GetComponent<Image>();
            modal.cancelIcon2 = Child(cancelOkWindow, "CancelIcon2", typeof(Image)).GetComponent<Image>();
            // An empty array rather than null, so any code that reads it finds no sprites instead
            // of a null reference.
            modal.cancelIconImages = new Sprite[0];
        }

        // The home view (HViewHandler) with its login panel (CodeValidator) and banners.
        private static HViewHandler BuildView()
        {
            GameObject root = new GameObject("View", typeof(RectTransform), typeof(Canvas));
            // Created inactive and given no components beyond its RectTransform.
            Child(root, "SceneChanger").SetActive(false);
            HViewHandler view = root.AddComponent<HViewHandler>();
            view.infoPanel = Child(root, "InfoPanel").GetComponent<RectTransform>();
            view.versionPanel = Child(root, "VersionPanel");
            view.exitButton = Child(root, "ExitButton", typeof(Button));
            view.releaseCodeBanner = Child(root, "ReleaseCodeBanner", typeof(Button));
            // The release-code banner starts hidden.
            view.releaseCodeBanner.SetActive(false);
            // Four banners named Banner1 to Banner4, the index shifted by one for the name.
            view.banners = new GameObject[4];
            for (int i = 0; i < view.banners.Length; i++)
            {
                view.banners[i] = Child(root, "Banner" + (i + 1), typeof(Button));
                // Each banner has a Button but no RawImage of its own, so GetComponentInChildren
                // in the start-up predicate finds this child's RawImage.
                Child(view.banners[i], "Image", typeof(RawImage), typeof(RawImageFitter));
            }

            GameObject login = Child(root, "LoginPanel", typeof(CanvasGroup));
            CodeValidator validator = login.AddComponent<CodeValidator>();
            validator.registerCodeIF = Child(login, "RegisterCode", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            validator.validateCodeIF = Child(login, "ValidateCode", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            validator.registerButton = Child(login, "RegisterButton", typeof(Button)).GetComponent<Button>();
            validator.validateButton = Child(login, "ValidateButton", typeof(Button)).GetComponent<Button>();
            validator.formRegisterButton = Child(login, "FormRegisterButton", typeof(Button)).GetComponent<Button>();
            validator.recoverButton = Child(login, "RecoverButton", typeof(Button)).GetComponent<Button>();
            validator.errorTextValidate = Child(login, "ErrorValidate", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            validator.errorTextRegister = Child(login, "ErrorRegister", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            // Must be assigned before the next four lines, which use it as the parent of the
            // registration fields.
            validator.registrationPanel = Child(login, "RegistrationPanel");
            validator.userNameIF = Child(validator.registrationPanel, "UserName", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            validator.emailIF = Child(validator.registrationPanel, "Email", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            validator.schoolIF = Child(validator.registrationPanel, "School", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            validator.termsOfUset = Child(validator.registrationPanel, "TermsOfUse", typeof(Toggle)).GetComponent<Toggle>();
            // The login panel is wired only after the validator's fields are filled.
            view.loginPanel = login;
            return view;
        }

        // A window with the "Texts/title" and "Texts/message" labels ModalWindowHandler fills.
        private static GameObject Window(GameObject _parent, string _name)
        {
            // Each modal window is a CanvasGroup holding a Texts child with exactly these two
            // labels.
            GameObject window = Child(_parent, _name, typeof(CanvasGroup));
            GameObject texts = Child(window, "Texts");
            Child(texts, "title", typeof(TextMeshProUGUI));
            Child(texts, "message", typeof(TextMeshProUGUI));
            return window;
        }

        /// <summary>
        /// Adds a Toggle child and returns the same object, so the call can wrap a Child call
        /// inside an assignment.
        /// </summary>
        private static GameObject WithToggle(GameObject _go)
        {
            Child(_go, "Toggle", typeof(Toggle));
            return _go;
        }

        /// <summary>
        /// Makes a UI object under _parent with RectTransform always first in its component list.
        /// For example, Child(x, "Image", typeof(RawImage), typeof(RawImageFitter)) builds
        /// {RectTransform, RawImage, RawImageFitter}, and with no extra types the list is just
        /// {RectTransform}.
        /// </summary>
        private static GameObject Child(GameObject _parent, string _name, params Type[] _components)
        {
            Type[] types = new Type[_components.Length + 1];
            types[0] = typeof(RectTransform);
            _components.CopyTo(types, 1);
            GameObject go = new GameObject(_name, types);
            // Passing false keeps the new object's local position, rotation and scale, instead of
            // adjusting them to preserve its world placement under the parent.
            go.transform.SetParent(_parent.transform, false);
            return go;
        }
    }
}

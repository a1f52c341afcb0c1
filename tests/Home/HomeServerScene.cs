/*
 * Builds, in code, the object trees the home scene's components expect, fills their public fields,
 * and gives the tests helpers to read results back. Clean resets the host and the static Data
 * before a test. BuildHome then assembles the modal host, the login panel and four banners, and
 * callers poll StartedUp or StartUp through Host.RunUntil while frames run. Windows show or hide
 * only through their CanvasGroup alpha, so Shown treats exactly 1 as visible, and Message finds
 * each text by path under the window's Texts child. Read and StoreCode pass files through
 * Encryption with keys from Utils.
 */
using System;
using System.IO;
using System.Linq;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using com.pelvania.home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Home
{
    // The host's part of scene "0 - Home", and what the tests read back from it.
    public static class HomeServerScene
    {
        // A first run: empty persistent data folder and prefs, nothing loaded.
        public static void Clean()
        {
            // Subfolders are deleted recursively, then loose files, so the persistent data folder
            // stays in place but empty.
            foreach (string dir in Directory.GetDirectories(Application.persistentDataPath))
                Directory.Delete(dir, true);
            foreach (string file in Directory.GetFiles(Application.persistentDataPath))
                File.Delete(file);
            Host.Reset();
            Data.Archive = null;
            // Data keeps the loaded archive, projects and banners in statics across tests; nulling
            // them makes the next start-up load them again from disk or server.
            Data.AllProjects = null;
            Data.Banners = null;
        }

        public static GameObject Go(string _name, GameObject _parent, params Type[] _components)
        {
            // RectTransform is put first, so the object is created as a UI element; the extra
            // component types follow in their given order.
            GameObject go = new GameObject(_name, _components.Prepend(typeof(RectTransform)).ToArray());
            // With a null parent the object stays at the scene root; false keeps its local layout
            // values instead of preserving its world position.
            if (_parent != null)
                go.transform.SetParent(_parent.transform, false);
            return go;
        }

        private static T Add<T>(string _name, GameObject _parent) where T : Component
        {
            // Go adds T when it creates the object, so GetComponent always finds it here.
            return Go(_name, _parent, typeof(T)).GetComponent<T>();
        }

        // Every window of the modal host, hidden, as the scene holds them.
        public static ModalWindowHandler Modal()
        {
            // The root carries the Canvas, and every window hangs from MainPanel, whose Image
            // alpha the tests read as the backdrop.
            GameObject root = Go("ModalWindow", null, typeof(Canvas));
            ModalWindowHandler modal = root.AddComponent<ModalWindowHandler>();
            modal.mainPanel = Go("MainPanel", root, typeof(CanvasGroup), typeof(Image));
            modal.messageWindow = Window("MessageWindow", modal.mainPanel);
            modal.cancelOkWindow = Window("CancelOkWindow", modal.mainPanel);
            modal.acceptWindow = Window("AcceptWindow", modal.mainPanel);
            modal.tipsARVRWindow = Window("TipsARVRWindow", modal.mainPanel, typeof(Toggle));
            modal.stdTipsARVRWindow = Window("StdTipsARVRWindow", modal.mainPanel, typeof(Toggle));
            modal.arCoreWindow = Window("ARCoreWindow", modal.mainPanel);
            modal.tipsTapWindow = Window("TipsTapWindow", modal.mainPanel);
            modal.upDownTip = Go("UpDownTip", modal.tipsARVRWindow);
            // Each don't-show button holds a Toggle child; DontShowOption_IsHandedToTheAnswer sets
            // that Toggle and reads its value back through the answer callback.
            modal.dontShowButton = Go("DontShow", modal.acceptWindow);
            Go("Toggle", modal.dontShowButton, typeof(Toggle));
            modal.dontShowButton2 = Go("DontShow2", modal.cancelOkWindow);
            Go("Toggle", modal.dontShowButton2, typeof(Toggle));
            modal.okButtonText = Add<TextMeshProUGUI>("Ok", modal.cancelOkWindow);
            modal.okButtonText2 = Add<TextMeshProUGUI>("Ok2", modal.cancelOkWindow);
            modal.cancelButtonText = Add<TextMeshProUGUI>("Cancel", modal.cancelOkWindow);
            modal.cancelButtonText2 = Add<TextMeshProUGUI>("Cancel2", modal.cancelOkWindow);
            modal.cancelIcon = Add<Image>("Icon", modal.cancelOkWindow);
            modal.cancelIcon2 = Add<Image>("Icon2", modal.cancelOkWindow);
            // Two sprites, so icon index 1 in the cancel/ok test selects the second one.
            modal.cancelIconImages = new[] { new Sprite(), new Sprite() };
            return modal;
        }

        private static GameObject Window(string _name, GameObject _parent, params Type[] _extra)
        {
            GameObject window = Go(_name, _parent, typeof(CanvasGroup));
            // Alpha 0 is the hidden state; Shown reports a window only while its alpha is exactly
            // 1.
            window.GetComponent<CanvasGroup>().alpha = 0;
            // title and message must sit at Texts/title and Texts/message, the paths Message looks
            // up with Transform.Find.
            GameObject texts = Go("Texts", window);
            Go("title", texts, typeof(TextMeshProUGUI));
            Go("message", texts, typeof(TextMeshProUGUI));
            // Only the two tips windows are given an Extra child carrying a Toggle.
            if (_extra.Length > 0)
                Go("Extra", window, _extra);
            return window;
        }

        // The login panel with its fields, buttons and registration form.
        public static CodeValidator LoginPanel(GameObject _panel)
        {
            CodeValidator login = _panel.AddComponent<CodeValidator>();
            GameObject form = Go("RegistrationPanel", _panel);
            // The registration form starts inactive; InvitationCode_Refused checks that a refused
            // code leaves it that way.
            form.SetActive(false);
            login.registrationPanel = form;
            login.registerCodeIF = Add<TMP_InputField>("RegisterCode", _panel);
            login.validateCodeIF = Add<TMP_InputField>("ValidateCode", _panel);
            login.registerButton = Add<Button>("Register", _panel);
            login.validateButton = Add<Button>("Validate", _panel);
            login.recoverButton = Add<Button>("Recover", _panel);
            login.errorTextValidate = Add<TextMeshProUGUI>("ErrorValidate", _panel);
            login.errorTextRegister = Add<TextMeshProUGUI>("ErrorRegister", _panel);
            login.userNameIF = Add<TMP_InputField>("UserName", form);
            login.emailIF = Add<TMP_InputField>("Email", form);
            login.schoolIF = Add<TMP_InputField>("School", form);
            login.termsOfUset = Add<Toggle>("Terms", form);
            login.formRegisterButton = Add<Button>("FormRegister", form);
            return login;
        }

        // The home scene with four 400x200 banners; HMainHandler.Start runs from the first frame.
        public static HMainHandler BuildHome()
        {
            // L reads strings through LanguageHandler.Instance, so one is created with the scene.
            new GameObject("LanguageHandler").AddComponent<LanguageHandler>();
            // The modal host isn't kept here; tests reach it through ModalWindowHandler.Instance.
            Modal();
            GameObject view = Go("View", null, typeof(Canvas));
            // An inactive SceneChanger child under the view, like the one
            // LoadScene_ShowsTheChanger expects ViewHandler to activate.
            Go("SceneChanger", view).SetActive(false);
            HViewHandler viewer = view.AddComponent<HViewHandler>();
            viewer.loginPanel = Go("LoginPanel", view, typeof(CanvasGroup));
            LoginPanel(viewer.loginPanel);
            viewer.releaseCodeBanner = Go("ReleaseCodeBanner", view);
            viewer.releaseCodeBanner.SetActive(false);
            // Four 400x200 banners, each with an Image child carrying RawImage and RawImageFitter;
            // BannersTests expects a 4x1 texture to be fitted to 400x100, since a 4:1 ratio at
            // width 400 gives height 100.
            viewer.banners = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                viewer.banners[i] = Go("Banner" + i, view);
                viewer.banners[i].GetComponent<RectTransform>().sizeDelta = new Vector2(400, 200);
                Go("Image", viewer.banners[i], typeof(RawImage), typeof(RawImageFitter));
            }
            // Start runs on the next frame, so viewer must be assigned before any frame runs.
            HMainHandler main = Go("Main", null).AddComponent<HMainHandler>();
            main.viewer = viewer;
            return main;
        }

        // The start-up has ended once every banner shows an image.
        public static bool StartedUp(HMainHandler _main)
        {
            // All four RawImages need a texture; while any one is still null the predicate stays
            // false and RunUntil keeps stepping frames.
            return _main.viewer.banners.All(_banner => _banner.GetComponentInChildren<RawImage>().texture != null);
        }

        // Runs the start-up to its end: corrections done and the banners shown.
        public static void StartUp()
        {
            HMainHandler main = BuildHome();
            // Waits both for the stored app-version preference to reach 4 and for the banners; if
            // RunUntil gives up, the host's logged errors are joined into the timeout message.
            if (!Host.RunUntil(() => PlayerPrefs.GetFloat(Prefs.PPrefs_AppVersion4, 0) == 4 && StartedUp(main)))
                throw new TimeoutException(string.Join(" | ", Host.Errors));
            // Five further frames run after the condition holds, before the caller reads any
            // state.
            Host.RunFrames(5);
        }

        public static T Read<T>(string _file, byte[] _key, byte[] _auth)
        {
            // The whole file text is decrypted with the given key and auth pair, then parsed as T
            // by JsonUtility.
            return JsonUtility.FromJson<T>(Encryption.SimpleDecrypt(File.ReadAllText(_file), _key, _auth, 0));
        }

        public static string Message(GameObject _window, string _label = "message")
        {
            // Transform.Find returns null for a missing path, so a window built without
            // Texts/<label> fails here with a null reference.
            return _window.transform.Find("Texts/" + _label).GetComponent<TextMeshProUGUI>().text;
        }

        // The message of a window while it shows, else null.
        public static string Shown(GameObject _window)
        {
            // Exactly 1, not merely above 0, so a window whose alpha lies between 0 and 1 counts
            // as hidden.
            return _window.GetComponent<CanvasGroup>().alpha == 1 ? Message(_window) : null;
        }

        public static string L(string _key)
        {
            return LanguageHandler.Instance.GetString(_key);
        }

        public static TMP_InputField Field(string _text)
        {
            // A root-level field attached to no panel; it only carries text into the CodeValidator
            // setters.
            TMP_InputField field = Add<TMP_InputField>("Field", null);
            field.text = _text;
            return field;
        }

        // A stored code as CodeValidator writes it (code;expiration;lastCheck;checkDate), one that never passes.
        public static void StoreCode(DateTime _expiration, DateTime _lastCheck, DateTime _checkDate)
        {
            // Dates are written as yyyy-MM-dd, the format LicenceTests uses when comparing the
            // rewritten fields.
            string text = "TEST-CODE;" + _expiration.ToString("yyyy-MM-dd") + ";" + _lastCheck.ToString("yyyy-MM-dd") + ";" + _checkDate.ToString("yyyy-MM-dd");
            File.WriteAllText(Utils.local_path + Utils.code_data, Encryption.SimpleEncrypt(text, Utils.encryption_key_code, Utils.encryption_auth_code));
        }
    }
}

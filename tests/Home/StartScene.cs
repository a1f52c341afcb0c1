using System;
using System.IO;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using com.pelvania.home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Home
{
    /// <summary>
    /// The host's part of scene "0 - Home" for the start-up, links and modal window tests.
    /// </summary>
    public static class StartScene
    {
        // A first run: empty persistent data folder and prefs, nothing loaded.
        public static void Clean()
        {
            foreach (string dir in Directory.GetDirectories(Application.persistentDataPath))
                Directory.Delete(dir, true);
            foreach (string file in Directory.GetFiles(Application.persistentDataPath))
                File.Delete(file);
            Host.Reset();
            Data.Archive = null;
            Data.AllProjects = null;
            Data.Banners = null;
        }

        public static GameObject Go(string _name, GameObject _parent, params Type[] _components)
        {
            Type[] types = new Type[_components.Length + 1];
            types[0] = typeof(RectTransform);
            _components.CopyTo(types, 1);
            GameObject go = new GameObject(_name, types);
            if (_parent != null)
                go.transform.SetParent(_parent.transform, false);
            return go;
        }

        // Every window of the modal host, hidden, as the scene holds them.
        public static ModalWindowHandler Modal()
        {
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
            modal.dontShowButton = Go("DontShow", modal.acceptWindow);
            Go("Toggle", modal.dontShowButton, typeof(Toggle));
            modal.dontShowButton2 = Go("DontShow2", modal.cancelOkWindow);
            Go("Toggle", modal.dontShowButton2, typeof(Toggle));
            modal.okButtonText = Go("Ok", modal.cancelOkWindow, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.okButtonText2 = Go("Ok2", modal.cancelOkWindow, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.cancelButtonText = Go("Cancel", modal.cancelOkWindow, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.cancelButtonText2 = Go("Cancel2", modal.cancelOkWindow, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            modal.cancelIcon = Go("Icon", modal.cancelOkWindow, typeof(Image)).GetComponent<Image>();
            modal.cancelIcon2 = Go("Icon2", modal.cancelOkWindow, typeof(Image)).GetComponent<Image>();
            modal.cancelIconImages = new[] { new Sprite(), new Sprite() };
            return modal;
        }

        // The home scene with one banner; HMainHandler.Start runs the start-up from the first frame.
        public static HMainHandler Home()
        {
            new GameObject("LanguageHandler").AddComponent<LanguageHandler>();
            Modal();
            GameObject view = Go("View", null, typeof(Canvas));
            Go("SceneChanger", view).SetActive(false);
            HViewHandler viewer = view.AddComponent<HViewHandler>();
            viewer.loginPanel = Go("LoginPanel", view, typeof(CanvasGroup));
            viewer.releaseCodeBanner = Go("ReleaseCodeBanner", view);
            viewer.releaseCodeBanner.SetActive(false);
            viewer.banners = new[] { Go("Banner", view) };
            Go("Image", viewer.banners[0], typeof(RawImage), typeof(RawImageFitter));
            HMainHandler main = Go("Main", null).AddComponent<HMainHandler>();
            main.viewer = view.GetComponent<HViewHandler>();
            return main;
        }

        // Runs the start-up to its end: corrections done and the banner shown.
        public static void StartUp()
        {
            HMainHandler main = Home();
            bool done = Host.RunUntil(() => PlayerPrefs.GetFloat(Prefs.PPrefs_AppVersion4, 0) == 4
                && main.viewer.banners[0].GetComponentInChildren<RawImage>().texture != null);
            Host.RunFrames(5);
            if (!done)
                throw new TimeoutException("start-up did not end: " + string.Join(" | ", Host.Errors));
        }

        public static T Read<T>(string _file, byte[] _key, byte[] _auth)
        {
            return JsonUtility.FromJson<T>(Encryption.SimpleDecrypt(File.ReadAllText(_file), _key, _auth, 0));
        }

        public static string Message(GameObject _window, string _label = "message")
        {
            return _window.transform.Find("Texts/" + _label).GetComponent<TextMeshProUGUI>().text;
        }

        public static bool Shown(GameObject _window)
        {
            return _window.GetComponent<CanvasGroup>().alpha == 1;
        }

        private static GameObject Window(string _name, GameObject _parent, params Type[] _extra)
        {
            GameObject window = Go(_name, _parent, typeof(CanvasGroup));
            window.GetComponent<CanvasGroup>().alpha = 0;
            GameObject texts = Go("Texts", window);
            Go("title", texts, typeof(TextMeshProUGUI));
            Go("message", texts, typeof(TextMeshProUGUI));
            if (_extra.Length > 0)
                Go("Extra", window, _extra);
            return window;
        }
    }
}

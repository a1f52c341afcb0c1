using System;
using System.IO;
using System.Linq;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using com.pelvania.home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Tests.Home.StartScene;

namespace Tests.Home
{
    /// <summary>
    /// StartScene's home scene with what the update check, the banners and the licence code add to it: four
    /// banners and the login panel's CodeValidator; and what the tests read back from them.
    /// </summary>
    public static class HomeServerScene
    {
        // The login panel with its fields, buttons and registration form.
        public static CodeValidator LoginPanel(GameObject _panel)
        {
            CodeValidator login = _panel.AddComponent<CodeValidator>();
            GameObject form = Go("RegistrationPanel", _panel);
            form.SetActive(false);
            login.registrationPanel = form;
            login.registerCodeIF = Go("RegisterCode", _panel, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            login.validateCodeIF = Go("ValidateCode", _panel, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            login.registerButton = Go("Register", _panel, typeof(Button)).GetComponent<Button>();
            login.validateButton = Go("Validate", _panel, typeof(Button)).GetComponent<Button>();
            login.recoverButton = Go("Recover", _panel, typeof(Button)).GetComponent<Button>();
            login.errorTextValidate = Go("ErrorValidate", _panel, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            login.errorTextRegister = Go("ErrorRegister", _panel, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            login.userNameIF = Go("UserName", form, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            login.emailIF = Go("Email", form, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            login.schoolIF = Go("School", form, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            login.termsOfUset = Go("Terms", form, typeof(Toggle)).GetComponent<Toggle>();
            login.formRegisterButton = Go("FormRegister", form, typeof(Button)).GetComponent<Button>();
            return login;
        }

        // The home scene with four 400x200 banners, and the login panel's CodeValidator.
        public static HMainHandler BuildHome()
        {
            HMainHandler main = StartScene.Home();
            HViewHandler view = main.viewer;
            LoginPanel(view.loginPanel);
            view.banners = new[] { view.banners[0], Go("Banner1", view.gameObject), Go("Banner2", view.gameObject), Go("Banner3", view.gameObject) };
            for (int i = 1; i < 4; i++)
            {
                Go("Image", view.banners[i], typeof(RawImage), typeof(RawImageFitter));
            }
            foreach (GameObject banner in view.banners)
            {
                banner.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 200);
            }
            return main;
        }

        // The start-up has ended once every banner shows an image.
        public static bool StartedUp(HMainHandler _main)
        {
            return _main.viewer.banners.All(_banner => _banner.GetComponentInChildren<RawImage>().texture != null);
        }

        public static TMP_InputField Field(string _text)
        {
            TMP_InputField field = Go("Field", null, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            field.text = _text;
            return field;
        }

        public static ModalWindowHandler Modal()
        {
            return StartScene.Modal();
        }

        // The message of a window while it shows, else null.
        public static string Shown(GameObject _window)
        {
            return StartScene.Shown(_window) ? Message(_window) : null;
        }

        public static string L(string _key)
        {
            return LanguageHandler.Instance.GetString(_key);
        }

        // A stored code that never passes the gate: expired, or due for a check that a missing or refusing
        // server fails. Same layout as CodeValidator writes: code;expiration;lastCheck;checkDate.
        public static void StoreCode(DateTime _expiration, DateTime _lastCheck, DateTime _checkDate)
        {
            string text = "TEST-CODE;" + _expiration.ToString("yyyy-MM-dd") + ";" + _lastCheck.ToString("yyyy-MM-dd") + ";" + _checkDate.ToString("yyyy-MM-dd");
            File.WriteAllText(Utils.local_path + Utils.code_data, Encryption.SimpleEncrypt(text, Utils.encryption_key_code, Utils.encryption_auth_code));
        }

        public static string[] StoredCode()
        {
            return Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_path + Utils.code_data), Utils.encryption_key_code, Utils.encryption_auth_code).Split(';');
        }
    }
}

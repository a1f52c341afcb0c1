/*
 * Runs the access-code screen. It enables buttons as fields are filled, posts invitation,
 * registration, recovery and code-validation forms to the server, and reacts to the
 * semicolon-separated replies. A validated code is saved to a local encrypted file along with its
 * expiration, the last server check and the next required check date. On Start, unless already
 * logged in, that file is read and the code is revalidated; when the server can't be reached, the
 * stored dates decide whether to log in offline. Each request runs as a coroutine that reports
 * connectivity through a callback. Success sets Utils.logged and hides the panel through its
 * CanvasGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using com.pelvania.home;
using com.pelvania.common.localization;
using com.pelvania.common.utils;


namespace com.pelvania.home
{
    /// <summary>
    /// Needs a CanvasGroup on the same GameObject: Start fetches it, and ShowPanel and HidePanel
    /// write to it without a null check.
    /// </summary>
    public class CodeValidator:MonoBehaviour
    {
        public TMP_InputField registerCodeIF, validateCodeIF;
        public Button registerButton, validateButton, formRegisterButton;
        public TextMeshProUGUI errorTextValidate, errorTextRegister;
        public GameObject registrationPanel;
        public TMP_InputField userNameIF, emailIF, schoolIF;
        public Toggle termsOfUset;
        public Button recoverButton;

        /// <summary>
        /// Mirrors of the input fields, filled by the Set* handlers and starting as "". The
        /// coroutines test these values for "" before sending, not the input fields themselves.
        /// </summary>
        private string registrationCode = "", invitationCode = "", username = "", email = "", school = "";
        private EventSystem system;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Filled only by a successful invitation check and sent again by RegisterUserCoroutine, so
        /// they are null until CheckInvitationCode has succeeded.
        /// </summary>
        private string country, contactEmail;

        private void Start()
        {
            errorTextValidate.text = "";
            errorTextRegister.text = "";
            system = EventSystem.current;

            canvasGroup = GetComponent<CanvasGroup>();

            // When a login already happened, the panel is hidden at once with no file read and no
            // request.
            if (Utils.logged)
            {
                HidePanel();
            }
            else
            {
                CheckCodeFile();
            }

        }
        private void Update()
        {
            
        }
        /// <summary>
        /// Input-field handler: stores the text and enables the register button only for non-empty
        /// text. A string of spaces counts as non-empty.
        /// </summary>
        public void SetInvitationCode(TMP_InputField _input)
        {
            invitationCode = _input.text;
            if (_input.text != "")
            {
                registerButton.interactable = true;
            }
            else
            {
                registerButton.interactable = false;
            }
        }
        public void SetRegistrationCode(TMP_InputField _input)
        {
            registrationCode = _input.text;
            if (_input.text != "")
            {
                validateButton.interactable = true;
            }
            else
            {
                validateButton.interactable = false;
            }
        }
        /// <summary>
        /// SetUserName, SetEmail, SetSchool and SetTermsOfUse share one condition, and each
        /// re-evaluates it after updating its own field. The form button therefore unlocks only
        /// when the last missing piece arrives. The email test only looks for an "@", so "a@"
        /// passes.
        /// </summary>
        public void SetUserName(TMP_InputField _input)
        {
            username = _input.text;
            if (username != "" && email != "" && email.Contains("@") && school != "" && termsOfUset.isOn)
            {
                formRegisterButton.interactable = true;
            }
            else
            {
                formRegisterButton.interactable = false;
            }
        }
        public void SetEmail(TMP_InputField _input)
        {
            email = _input.text;
            if (username != "" && email != "" && email.Contains("@") && school != "" && termsOfUset.isOn)
            {
                formRegisterButton.interactable = true;
            }
            else
            {
                formRegisterButton.interactable = false;
            }
        }
        public void SetSchool(TMP_InputField _input)
        {
            school = _input.text;
            if (username != "" && email != "" && email.Contains("@") && school != "" && termsOfUset.isOn)
            {
                formRegisterButton.interactable = true;
            }
            else
            {
                formRegisterButton.interactable = false;
            }
        }
        /// <summary>
        /// The _toggle argument is not read; the state comes from the termsOfUset field.
        /// </summary>
        public void SetTermsOfUse(Toggle _toggle)
        {
            if (username != "" && email != "" && email.Contains("@") && school != "" && termsOfUset.isOn)
            {
                formRegisterButton.interactable = true;
            }
            else
            {
                formRegisterButton.interactable = false;
            }
        }
        /// <summary>
        /// Server replies are handled inside ValidateCodeCoroutine; this callback only reports a
        /// failed connection. CheckCodeFile also calls this when the user accepts the re-check
        /// prompt.
        /// </summary>
        public void Validate()
        {
            errorTextValidate.text = "";
            StartCoroutine(ValidateCodeCoroutine(connected => {
                // If no internet
                if (!connected)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_internet"), () => { });
                }
            }));
        }
        /// <summary>
        /// Opens a "checking" message window before the request. The coroutine ends it by setting
        /// Finished or by replacing it with an accept window.
        /// </summary>
        public void CheckInvitationCode()
        {
            errorTextValidate.text = "";
            errorTextRegister.text = "";
            ResetRegisterForm();
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("checking_code"));
            StartCoroutine(CheckInvitationCodeCoroutine(connected => {
                // If no internet
                if (!connected)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_internet"), () => { });
                }
            }));
        }
        /// <summary>
        /// A success reply looks like "OK;country;contactEmail"; any other first field is an error,
        /// and its text is in the second field. A reply with no ";" throws IndexOutOfRange, which
        /// the catch below turns into the unexpected-error window.
        /// </summary>
        IEnumerator CheckInvitationCodeCoroutine(Action<bool> connected)
        {
            // With an empty code, no request is sent and connected is never invoked.
            if (invitationCode == "")
            {
               yield break;
            }
            WWWForm form = new WWWForm();
            form.AddField("hash", Utils.hash);
            form.AddField("code", invitationCode);
            using UnityWebRequest www = UnityWebRequest.Post(Utils.server + Utils.url_validate_invitation, form);
            yield return www.SendWebRequest();
            // UnityWebRequest reports HTTP error statuses as ProtocolError, so a server error
            // status also ends up in the no-internet path, not in the reply parsing.
            if (www.result != UnityWebRequest.Result.Success)
            {
                connected(false);
            }
            else
            {
                connected(true);
                // Login successfully
                try
                {
                    string json = www.downloadHandler.text;
                    string[] _datos = json.Split(';');

                    if (_datos[0] != "OK")
                    {
                        string _error = _datos[1];
                        Debug.Log(json);
                        // An unknown code is shown as inline text under the field, and the message
                        // window is closed. Any other error text gets a modal window.
                        if (_error.StartsWith("no result"))
                        {
                            errorTextRegister.text = LanguageHandler.Instance.GetString("error_code_incorrect");
                            // Not connected
                            ModalWindowHandler.Instance.Finished = true;
                        }
                        else
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                        }
                    }
                    else
                    {
                        // Login OK
                        ModalWindowHandler.Instance.Finished = true;
                        // Stored for the later registration request. The terms toggle is reset so
                        // the form button stays disabled until the user ticks it again in this
                        // panel.
                        country = _datos[1];
                        contactEmail = _datos[2];
                        Debug.Log(country + "//" + contactEmail); 
                        registrationPanel.SetActive(true);
                        termsOfUset.isOn = false;
                    }
                }
                catch(Exception e)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                }
            }
        }
        /// <summary>
        /// Opens a "registering" message window that RegisterUserCoroutine later closes or
        /// replaces.
        /// </summary>
        public void Register()
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("registering_user"));
            StartCoroutine(RegisterUserCoroutine(connected => {
                // If no internet
                if (!connected)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_internet"), () => { });
                }
            }));
        }
        /// <summary>
        /// Country and contact are not part of this guard. If the invitation check never succeeded,
        /// they are sent as null values.
        /// </summary>
        IEnumerator RegisterUserCoroutine(Action<bool> connected)
        {
            // An incomplete form closes the message window and sends nothing.
            if (username == "" || email == "" || school == "" || invitationCode == "")
            {
                ModalWindowHandler.Instance.Finished = true;
                yield break;
            }
            WWWForm form = new WWWForm();
            form.AddField("hash", Utils.hash);
            form.AddField("username", username);
            form.AddField("email", email);
            form.AddField("school", school);
            form.AddField("country", country);
            form.AddField("contact", contactEmail);
            form.AddField("invitation_code", invitationCode);
            using UnityWebRequest www = UnityWebRequest.Post(Utils.server + Utils.url_register, form);
            yield return www.SendWebRequest();
            // Unlike the other coroutines, this one also sets Finished after the no-internet
            // callback has run.
            if (www.result != UnityWebRequest.Result.Success)
            {
                connected(false);
                ModalWindowHandler.Instance.Finished = true;
            }
            else
            {
                connected(true);
                // Login successfully
                try
                {
                    string json = www.downloadHandler.text;
                    string[] _datos = json.Split(';');

                    if (_datos[0] != "OK")
                    {
                        string _error = _datos[1];
                        Debug.Log(json);
                        // Error texts are matched by prefix. Both "already registered" cases get
                        // their own message, and anything else falls through to the generic one.
                        if (_error.StartsWith("registered user"))
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_email_registered"), () => { });
                        }
                        else if (_error.StartsWith("registered temp"))
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_email_registered_temp"), () => { });
                        }
                        else
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                        }
                    }
                    else
                    {
                        // Login OK
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("user_created"), LanguageHandler.Instance.GetString("user_created_desc"), () => { });
                        // Success closes the registration form and clears the registerCodeIF text.
                        registrationPanel.SetActive(false);
                        registerCodeIF.text = "";
                    }
                }
                catch (Exception e)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                }
            }
        }
        /// <summary>
        /// Besides the code, it sends the device's unique identifier so the server can count
        /// devices per code. Any reply whose first field is not exactly "error" is treated as
        /// success, with the expiration date in field 1 and the last check date in field 2.
        /// </summary>
        IEnumerator ValidateCodeCoroutine(Action<bool> connected)
        {
            if (registrationCode == "")
            {
                yield break;
            }
            WWWForm form = new WWWForm();
            form.AddField("hash", Utils.hash);
            form.AddField("code", registrationCode);
            form.AddField("device", SystemInfo.deviceUniqueIdentifier);
            using UnityWebRequest www = UnityWebRequest.Post(Utils.server + Utils.url_validate_code, form);
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                connected(false);
            }
            else
            {
                connected(true);
                // Login successfully
                try
                {
                    string json = www.downloadHandler.text;
                    string[] _datos = json.Split(';');

                    if (_datos[0] == "error")
                    {
                        string _error = _datos[1];
                        Debug.Log(json);
                        if (_error.StartsWith("no result"))
                        {
                            errorTextValidate.text = LanguageHandler.Instance.GetString("error_code_incorrect");
                            // Not connected
                            ModalWindowHandler.Instance.Finished = true;
                        }
                        else if(_error.StartsWith("code expired"))
                        {
                            // The local code file is deleted only after the user accepts the
                            // window. The next Start then finds no file and leaves the panel
                            // shown.
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_expired"), () => {
                                if (File.Exists(Utils.local_path + Utils.code_data))
                                {
                                    File.Delete(Utils.local_path + Utils.code_data);
                                }
                            });
                        }
                        else if(_error.StartsWith("no result 2"))
                        {
                            errorTextValidate.text = LanguageHandler.Instance.GetString("error_code_incorrect");
                            // Not connected
                            ModalWindowHandler.Instance.Finished = true;
                        }
                        else if (_error.StartsWith("device limit"))
                        {
                            // Same handling as an expired code: the stored code file is removed
                            // once the message is accepted.
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_device_limit"), () => {
                                if (File.Exists(Utils.local_path + Utils.code_data))
                                {
                                    File.Delete(Utils.local_path + Utils.code_data);
                                }
                            });
                        }
                        else
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                        }
                    }
                    else
                    {
                        // Login OK
                        ModalWindowHandler.Instance.Finished = true;
                        // If either date fails to parse, WriteCodeFile throws into the catch
                        // below. That shows the unexpected-error window, and Utils.logged stays
                        // false.
                        SaveCodeFile(_datos[1], _datos[2]);
                    }
                }
                catch (Exception e)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                }
            }
        }
        public void AskForCode()
        {
            Application.OpenURL("https://contact.example/contact/");
        }
        /// <summary>
        /// Makes the panel visible and clickable and clears both code fields and both error texts.
        /// It does not change Utils.logged.
        /// </summary>
        public void ShowPanel()
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            validateCodeIF.text = "";
            registerCodeIF.text = "";
            errorTextRegister.text = "";
            errorTextValidate.text = "";
        }
        public void ResetRegisterForm()
        {
            userNameIF.text = "";
            emailIF.text = "";
            schoolIF.text = "";
        }
        /// <summary>
        /// Enables recovery only for a non-empty email field; the address format is not checked.
        /// </summary>
        public void SetRecoverEmail(TMP_InputField _email)
        {
            if(_email.text == "")
            {
                recoverButton.interactable = false;
            }
            else
            {
                recoverButton.interactable = true;
            }
        }
        /// <summary>
        /// Unlike Validate, CheckInvitationCode and Register, no message window is opened before
        /// this request.
        /// </summary>
        public void RecoverCode(TMP_InputField _email)
        {
            if(_email.text == "")
            {
                return;
            }
            StartCoroutine(RecoverCodeCoroutine(_email.text, connected => {
                // If no internet
                if (!connected)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_internet"), () => { });
                }
            }));

        }
        /// <summary>
        /// "OK" means the code was mailed. A "no email" prefix means the address is unknown, and
        /// any other reply, or one that fails to split, shows a generic error.
        /// </summary>
        IEnumerator RecoverCodeCoroutine(string _email, Action<bool> connected)
        {
            WWWForm form = new WWWForm();
            form.AddField("hash", Utils.hash);
            form.AddField("email", _email);
            using UnityWebRequest www = UnityWebRequest.Post(Utils.server + Utils.url_recover_code, form);
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                connected(false);
            }
            else
            {
                connected(true);
                // Login successfully
                try
                {
                    string json = www.downloadHandler.text;
                    string[] _datos = json.Split(';');

                    if (_datos[0] != "OK")
                    {
                        string _error = _datos[1];
                        Debug.Log(json);
                        if (_error.StartsWith("no email"))
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_email_not_registered"), () => { });
                        }
                        else
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_email_unexpected"), () => { });
                        }
                    }
                    else
                    {
                        // Login OK
                        ModalWindowHandler.Instance.ShowAcceptWindow("", LanguageHandler.Instance.GetString("message_code_sent"), () => { });
                    }
                }
                catch (Exception e)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                }
            }
        }
        /// <summary>
        /// Setting alpha to 0 alone would still let the invisible panel catch clicks. Turning off
        /// interactable and blocksRaycasts lets input reach the UI behind it.
        /// </summary>
        private void HidePanel()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        /// <summary>
        /// The file is written before logged is set, so a failed write or date parse leaves the
        /// user logged out and the panel visible.
        /// </summary>
        private void SaveCodeFile(string _expiration, string _lastCheck)
        {
            WriteCodeFile(_expiration, _lastCheck);
            Utils.logged = true;

            HidePanel();
        }

        /// <summary>
        /// Works out the next date the code must be checked with the server: the last check plus
        /// one month. If that lands after expiration, it uses two days before expiration instead.
        /// For example, a last check on the 10th with expiration on the 25th of the same month
        /// gives the 23rd. The plain text saved is "code;expiration;lastCheck;checkDate".
        /// </summary>
        private void WriteCodeFile(string _expiration, string _lastCheck)
        {
            string _lastCheckTemp, _checkDate;
            DateTime _dateLastCheck, _dateCheck;

            _lastCheckTemp = _lastCheck;

            // DateTime.Parse uses the current culture. AddMonths clamps to the end of the month,
            // so day 31 plus one month lands on the last day of a shorter month.
            _dateLastCheck = DateTime.Parse(_lastCheckTemp);
            _dateLastCheck = _dateLastCheck.AddMonths(1);
            _checkDate = _dateLastCheck.ToString("yyyy-MM-dd");
            
            // Compare returning a value above zero means the one-month date falls after the
            // expiration.
            if(DateTime.Compare(DateTime.Parse(_checkDate), DateTime.Parse(_expiration)) > 0)
            {
                _dateCheck = DateTime.Parse(_expiration);
                _dateCheck = _dateCheck.AddDays(-2);                   
                _checkDate = _dateCheck.ToString("yyyy-MM-dd");
            }

            // registrationCode must already hold the code. It is set by SetRegistrationCode for a
            // manual validation and by CheckCodeFile for a stored one.
            string _encrypted = Encryption.SimpleEncrypt(registrationCode + ";" + _expiration + ";" + _lastCheck + ";" + _checkDate, Utils.encryption_key_code, Utils.encryption_auth_code, null);

            File.WriteAllText(Utils.local_path + Utils.code_data, _encrypted);
        }
        
        /// <summary>
        /// With no stored file, the method returns and the panel stays visible. Otherwise the
        /// stored code is loaded into registrationCode so that ValidateCodeCoroutine sends it. When
        /// the server answers, that coroutine handles the reply as it would a manual validation,
        /// and this callback does nothing.
        /// </summary>
        private void CheckCodeFile()
        {
            if (!File.Exists(Utils.local_path + Utils.code_data))
            {

                return;
            }
            string _encrypted = File.ReadAllText(Utils.local_path + Utils.code_data);
            // The split must give four fields, in the order WriteCodeFile writes them: code,
            // expiration, last check, check date.
            string[] _data = Encryption.SimpleDecrypt(_encrypted, Utils.encryption_key_code, Utils.encryption_auth_code, 0).Split(';');
            registrationCode = _data[0];
            DateTime _dateExpiration, _dateLastCheck, _dateCheck;

            StartCoroutine(ValidateCodeCoroutine(connected => {
                // No internet
                if (!connected)
                {
                    // Offline path: if the stored expiration is before today, the file is
                    // rewritten with today as the last check and the expired message is shown. The
                    // panel stays up.
                    _dateExpiration = DateTime.Parse(_data[1]);
                    // Comprobar si el código sigue siendo válido
                    if(DateTime.Compare(_dateExpiration.Date, DateTime.Now.Date) < 0)
                    {
                        // Fecha de expiración desactualizada
                        // Almacenar nueva fecha de comprobación
                        WriteCodeFile(_dateExpiration.ToString("yyyy-MM-dd"), DateTime.Now.ToString("yyyy-MM-dd"));
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_expired"), () => { });                     
                    }
                    else
                    {
                        // Comprobar fecha de comprobación
                        _dateLastCheck = DateTime.Parse(_data[2]);
                        // A last check on or before today is moved forward to now. A stored last
                        // check in the future, as with a clock set back, is kept.
                        if(DateTime.Compare(_dateLastCheck.Date, DateTime.Now.Date) <= 0)
                        {
                            _dateLastCheck = DateTime.Now;
                        }
                        // If the stored check date is on or before that last check, a server check
                        // is due. For example, with the check date three days ahead, the user is
                        // logged in offline until that day comes.
                        _dateCheck = DateTime.Parse(_data[3]);
                        // Comprobar si coincide o inferior con la fecha de expiración
                        if(_dateCheck.Date <= _dateLastCheck.Date)
                        {
                            // Es necesario validar con el servidor
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_check"), () => {
                                // Accepting the prompt retries the online validation. If it is
                                // still offline, only the no-internet window appears and the panel
                                // stays.
                                Validate();
                            });
                        }
                        else
                        {
                            // No hay problema
                            // Actualizar última comprobación
                            SaveCodeFile(_dateExpiration.ToString("yyyy-MM-dd"), _dateLastCheck.ToString("yyyy-MM-dd"));
                        }
                    }
                }
            }));

        }

    }
}

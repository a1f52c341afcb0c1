/*
 * A single persistent instance shows one modal window at a time over a backdrop panel. Each Show
 * method first calls CheckOtherWindows, which stops all coroutines and hides every window. It then
 * fills the texts and makes the panel and window visible through CanvasGroup alpha and
 * blocksRaycasts. Finally it starts a coroutine that polls the ok, cancel or Finished flags every
 * frame. Accept, Cancel, a tap or an outside write to Finished sets those flags, and the coroutine
 * then hides everything and calls the caller's delegate. The message window ends instead on
 * Finished or on the SecurityLoop timeout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.pelvania.common.localization;
using com.pelvania.common.utils;

public class ModalWindowHandler : MonoBehaviour
{
    public GameObject mainPanel;
    public GameObject messageWindow;
    public GameObject cancelOkWindow;
    public GameObject acceptWindow;
    public GameObject tipsARVRWindow;
    public GameObject stdTipsARVRWindow;
    public GameObject arCoreWindow;
    public GameObject tipsTapWindow;
    public GameObject dontShowButton;
    public GameObject dontShowButton2;
    public GameObject upDownTip;
    public TextMeshProUGUI cancelButtonText;
    public TextMeshProUGUI cancelButtonText2;
    public TextMeshProUGUI okButtonText;
    public TextMeshProUGUI okButtonText2;
    public Image cancelIcon;
    public Image cancelIcon2;
    public Sprite[] cancelIconImages;
    public delegate void OnAccept();
    public delegate void OnAcceptWithOption(bool _dontShowMore);
    public delegate void OnCancel();
    public delegate void OnCancelWithOption(bool _dontShowMore);

    /// <summary>
    /// Set by the first Awake; later copies destroy themselves, so callers always reach the first
    /// instance.
    /// </summary>
    public static ModalWindowHandler Instance;

    private bool ok;
    private bool cancel;

    private IEnumerator securityLoop;
    private bool securityFinished;

    public bool Finished { get; set; }

    private bool tapOnMe;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // The object survives scene loads, so windows and pending delegates outlive the scene
            // that opened them.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            if (Instance != this)
            {
                DestroyImmediate(gameObject);
            }
        }
    }

    void Start()
    {
        HideMainPanel();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // tapOnMe is set only by ShowTapWindow and is cleared on the first press, so one left
            // press anywhere closes the tap window.
            if (tapOnMe)
            {
                ok = true;
                tapOnMe = false;
            }
        }
    }
    /// <summary>
    /// Shows the message window.
    /// </summary>
    /// <param name="_title">Title.</param>
    /// <param name="_message">Message.</param>
    public void ShowMessageWindow(string _title, string _message)
    {
        CheckOtherWindows();

        SetWindowStrings(messageWindow, _title, _message);

        // These must be cleared after CheckOtherWindows, which sets Finished to true; a stale
        // securityFinished would otherwise end this window on its first frame.
        Finished = false;
        securityFinished = false;

        ShowMainPanel();

        messageWindow.GetComponent<CanvasGroup>().alpha = 1;
        messageWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        // originalMsg is the base text that UpdateMessageWindow appends its _extra to.
        originalMsg = _message;

        StartCoroutine(ShowMessageWindowCoroutine((bool ok) => {
            messageWindow.GetComponent<CanvasGroup>().alpha = 0;
            messageWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            HideMainPanel();
        }));
    }

    /// <summary>
    /// Shows the cancel ok window.
    /// </summary>
    /// <param name="_title">Title.</param>
    /// <param name="_message">Message.</param>
    /// <param name="_onCancel">On cancel.</param>
    /// <param name="_onAccept">On accept.</param>
    /// <param name="_cancelButton">Cancel button.</param>
    /// <param name="_okButton">Ok button.</param>
    public void ShowCancelOkWindow(string _title, string _message, OnCancel onCancel, OnAccept onAccept, string _cancelButton = "", string _okButton = "", int _cancelIcon=-1)
    {
        CheckOtherWindows();

        SetWindowStrings(cancelOkWindow, _title, _message);

        // Custom labels are uppercased, while the localized defaults keyed by "modal_ok" and
        // "modal_cancel" are used as returned.
        if(_okButton != "")
        {
            okButtonText.text = okButtonText2.text = _okButton.ToUpper();
        }
        else
        {
            okButtonText.text = okButtonText2.text = LanguageHandler.Instance.GetString("modal_ok");   
        }

        if (_cancelButton != "")
        {
            cancelButtonText.text = cancelButtonText2.text = _cancelButton.ToUpper();
        }
        else
        {
            cancelButtonText.text = cancelButtonText2.text = LanguageHandler.Instance.GetString("modal_cancel");
        }

        // -1 keeps whatever sprites are already set; any other value indexes cancelIconImages and
        // must lie within it.
        if (_cancelIcon != -1)
        {
            cancelIcon.sprite = cancelIconImages[_cancelIcon];
            cancelIcon2.sprite = cancelIconImages[_cancelIcon];
        }

        // Clearing both flags keeps a press from an earlier window from closing this one at once.
        ok = false;
        cancel = false;

        // The option toggle is hidden here, and this variant's delegates take no flag.
        dontShowButton2.SetActive(false);

        ShowMainPanel();

        cancelOkWindow.GetComponent<CanvasGroup>().alpha = 1;
        cancelOkWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        StartCoroutine(ShowCancelOkWindowCoroutine((bool finished) =>
        {
            cancelOkWindow.GetComponent<CanvasGroup>().alpha = 0;
            cancelOkWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            HideMainPanel();

            // If both flags are set in the same frame, cancel wins.
            if (cancel)
            {
                onCancel();
            }
            else
            {
                onAccept();
            }

        }));
    }

    public void ShowCancelOkWindowWithButton(string _title, string _message, OnCancelWithOption onCancel, OnAcceptWithOption onAccept, string _cancelButton = "", string _okButton = "")
    {
        CheckOtherWindows();

        SetWindowStrings(cancelOkWindow, _title, _message);

        if (_okButton != "")
        {
            okButtonText.text = okButtonText2.text = _okButton.ToUpper();
        }
        else
        {
            okButtonText.text = okButtonText2.text = LanguageHandler.Instance.GetString("modal_ok");
        }

        if (_cancelButton != "")
        {
            cancelButtonText.text = cancelButtonText2.text = _cancelButton.ToUpper();
        }
        else
        {
            cancelButtonText.text = cancelButtonText2.text = LanguageHandler.Instance.GetString("modal_cancel");
        }

        ok = false;
        cancel = false;

        // The toggle is shown and reset to off; its state is read only when the window closes and
        // is passed to whichever delegate runs.
        dontShowButton2.SetActive(true);
        dontShowButton2.GetComponentInChildren<Toggle>().isOn = false;

        ShowMainPanel();

        cancelOkWindow.GetComponent<CanvasGroup>().alpha = 1;
        cancelOkWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        StartCoroutine(ShowCancelOkWindowCoroutine((bool finished) =>
        {
            cancelOkWindow.GetComponent<CanvasGroup>().alpha = 0;
            cancelOkWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            HideMainPanel();

            if (cancel)
            {
                onCancel(dontShowButton2.GetComponentInChildren<Toggle>().isOn);
            }
            else
            {
                onAccept(dontShowButton2.GetComponentInChildren<Toggle>().isOn);
            }

        }));
    }

    public void ShowAcceptWindow(string _title, string _message, OnAccept _onAccept)
    {
        CheckOtherWindows();

        SetWindowStrings(acceptWindow, _title, _message);

        // Only ok is cleared because ShowAcceptWindowCoroutine ignores cancel.
        ok = false;

        dontShowButton.SetActive(false);

        ShowMainPanel();

        acceptWindow.GetComponent<CanvasGroup>().alpha = 1;
        acceptWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        StartCoroutine(ShowAcceptWindowCoroutine((bool ok) => {
            acceptWindow.GetComponent<CanvasGroup>().alpha = 0;
            acceptWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            HideMainPanel();

            _onAccept();
        }));
    }

    public void ShowAcceptWindowWithButton(string _title, string _message, OnAcceptWithOption _onAccept)
    {
        CheckOtherWindows();

        SetWindowStrings(acceptWindow, _title, _message);

        ok = false;

        dontShowButton.SetActive(true);
        dontShowButton.GetComponentInChildren<Toggle>().isOn = false;

        ShowMainPanel();

        acceptWindow.GetComponent<CanvasGroup>().alpha = 1;
        acceptWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        StartCoroutine(ShowAcceptWindowCoroutine((bool ok) => {
            acceptWindow.GetComponent<CanvasGroup>().alpha = 0;
            acceptWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            HideMainPanel();

            _onAccept(dontShowButton.GetComponentInChildren<Toggle>().isOn);
        }));
    }

    public void ShowARVRTipsWindow(bool _isAR, OnAcceptWithOption _onAccept)
    {
        CheckOtherWindows();

        ok = false;

        // upDownTip is shown only for AR and is shared with the standalone tips window.
        if (_isAR)
        {
            upDownTip.SetActive(true);
        }
        else
        {
            upDownTip.SetActive(false);
        }

        ShowMainPanel();

        tipsARVRWindow.GetComponent<CanvasGroup>().alpha = 1;
        tipsARVRWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        // The toggle found first among the window's children is reset here and read again on
        // close.
        tipsARVRWindow.GetComponentInChildren<Toggle>().isOn = false;

        StartCoroutine(ShowAcceptWindowCoroutine((bool ok) => {
            tipsARVRWindow.GetComponent<CanvasGroup>().alpha = 0;
            tipsARVRWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            HideMainPanel();

            _onAccept(tipsARVRWindow.GetComponentInChildren<Toggle>().isOn);
        }));
    }

    public void ShowARVRStandaloneTipsWindow(bool _isAR, OnAcceptWithOption _onAccept)
    {
        CheckOtherWindows();

        ok = false;

        if (_isAR)
        {
            upDownTip.SetActive(true);
        }
        else
        {
            upDownTip.SetActive(false);
        }

        ShowMainPanel();

        stdTipsARVRWindow.GetComponent<CanvasGroup>().alpha = 1;
        stdTipsARVRWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        stdTipsARVRWindow.GetComponentInChildren<Toggle>().isOn = false;

        StartCoroutine(ShowAcceptWindowCoroutine((bool ok) => {
            stdTipsARVRWindow.GetComponent<CanvasGroup>().alpha = 0;
            stdTipsARVRWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            HideMainPanel();

            _onAccept(stdTipsARVRWindow.GetComponentInChildren<Toggle>().isOn);
        }));
    }

    public void ShowARCoreWindow(OnAccept _onAccept)
    {
        CheckOtherWindows();

        ok = false;

        ShowMainPanel();

        // The backdrop alpha is lowered from the usual 180 to 100 while this window is open; both
        // the close path and CheckOtherWindows restore 180.
        mainPanel.GetComponent<Image>().color = new Color32(0, 0, 0, 100);

        arCoreWindow.GetComponent<CanvasGroup>().alpha = 1;
        arCoreWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        StartCoroutine(ShowAcceptWindowCoroutine((bool finished) => {
            arCoreWindow.GetComponent<CanvasGroup>().alpha = 0;
            arCoreWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            mainPanel.GetComponent<Image>().color = new Color32(0, 0, 0, 180);

            HideMainPanel();

            _onAccept();
        }));
    }

    public void ShowTapWindow(OnAccept _onAccept)
    {
        CheckOtherWindows();

        ok = false;
        // Update turns the next left press into ok, so no button is needed to close this window.
        tapOnMe = true;

        ShowMainPanel();

        mainPanel.GetComponent<Image>().color = new Color32(0, 0, 0, 100);

        tipsTapWindow.GetComponent<CanvasGroup>().alpha = 1;
        tipsTapWindow.GetComponent<CanvasGroup>().blocksRaycasts = true;

        StartCoroutine(ShowAcceptWindowCoroutine((bool ok) => {
            tipsTapWindow.GetComponent<CanvasGroup>().alpha = 0;
            tipsTapWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

            mainPanel.GetComponent<Image>().color = new Color32(0, 0, 0, 180);

            HideMainPanel();

            _onAccept();
        }));
    }

    /// <summary>
    /// Updates the message window.
    /// </summary>
    /// <param name="_title">Title.</param>
    /// <param name="_message">Message.</param>
    public void UpdateMessageWindow(string _title, string _message, string _extra = "")
    {
        // If the message window is hidden, an empty one is opened first, which also starts the
        // timeout. If it is already visible, the timeout restarts, so each update grants a full
        // Utils.max_loading_time again.
        if (messageWindow.GetComponent<CanvasGroup>().alpha == 0)
        {
            ShowMessageWindow("", "");
        }
        else
        {
            if (securityLoop != null)
            {
                StopCoroutine(securityLoop);
            }

            securityLoop = SecurityLoop();
            StartCoroutine(securityLoop);
        }

        // Empty strings leave the current title or message as they are.
        if (_title != "")
        {
            messageWindow.transform.Find("Texts").Find("title").GetComponent<TextMeshProUGUI>().text = _title;
        }

        if (_message != "")
        {
            messageWindow.transform.Find("Texts").Find("message").GetComponent<TextMeshProUGUI>().text = _message;
            originalMsg = _message;
        }

        if (_extra != "")
        {
            // _extra is appended to originalMsg, not to the current text, so "Loading" with " 50%"
            // and then " 60%" shows "Loading 60%" and not both.
            messageWindow.transform.Find("Texts").Find("message").GetComponent<TextMeshProUGUI>().text = originalMsg + _extra;
        }
    }

    private string originalMsg = "";

    /// <summary>
    /// Accept this instance.
    /// </summary>
    public void Accept()
    {
        // The polling coroutine sees this on its next frame, closes the window and calls onAccept.
        ok = true;
    }

    /// <summary>
    /// Cancel this instance.
    /// </summary>
    public void Cancel()
    {
        // This is read only by ShowCancelOkWindowCoroutine, and the accept-style windows ignore
        // it.
        cancel = true;
    }

    private void CheckOtherWindows()
    {
        Finished = true;
        tapOnMe = false;

        // Stopping every coroutine also stops any pending window's poll, so the previous caller's
        // delegate is never called when a new window replaces it. This also stops SecurityLoop.
        StopAllCoroutines();

        messageWindow.GetComponent<CanvasGroup>().alpha = 0;
        messageWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

        cancelOkWindow.GetComponent<CanvasGroup>().alpha = 0;
        cancelOkWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

        acceptWindow.GetComponent<CanvasGroup>().alpha = 0;
        acceptWindow.GetComponent<CanvasGroup>().blocksRaycasts = false;

        // The tips, AR setup and tap windows close too, and the backdrop gets its 180 alpha back.
        foreach (GameObject window in new GameObject[] { tipsARVRWindow, stdTipsARVRWindow, arCoreWindow, tipsTapWindow })
        {
            window.GetComponent<CanvasGroup>().alpha = 0;
            window.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
        mainPanel.GetComponent<Image>().color = new Color32(0, 0, 0, 180);

        HideMainPanel();
    }

    #region WINDOW_COROUTINES

    /// <summary>
    /// Starts the timeout, then waits until Finished is set from outside or the timeout fires. On
    /// Finished it stops the timer and closes. On timeout it shows the localized error text, keeps
    /// it for 2 seconds, closes the window and sets Finished.
    /// </summary>
    private IEnumerator ShowMessageWindowCoroutine(System.Action<bool> onFinished)
    {
        securityLoop = SecurityLoop();
        StartCoroutine(securityLoop);

        while (!Finished && !securityFinished)
        {
            yield return null;
        }

        if (Finished)
        {
            // Stopping the timer keeps it from setting securityFinished later, which would
            // otherwise cut short the next message window.
            StopCoroutine(securityLoop);
            onFinished(true);
        }
        else
        {
            // The window is still visible here, so UpdateMessageWindow restarts the timer instead
            // of reopening the window.
            UpdateMessageWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_time_limit"), "");
            yield return new WaitForSeconds(2f);

            onFinished(false);
            Finished = true;
        }
    }

    private IEnumerator SecurityLoop()
    {
        // The wait uses scaled time, so a time scale of 0 keeps the timeout from firing.
        yield return new WaitForSeconds(Utils.max_loading_time);

        // If Finished is already set, the timeout does nothing.
        if (!Finished)
        {
            securityFinished = true;
        }
    }

    private IEnumerator ShowAcceptWindowCoroutine(System.Action<bool> onAccept)
    {
        while (!ok)
        {
            yield return null;
        }

        // The argument is always true, and the callers ignore it.
        onAccept(true);
    }

    /// <summary>
    /// Ends when either flag is set, and the callers read cancel to tell which one it was.
    /// </summary>
    private IEnumerator ShowCancelOkWindowCoroutine(System.Action<bool> onFinished)
    {
        while (!ok && !cancel)
        {
            yield return null;
        }

        onFinished(true);
    }

    #endregion

    #region WINDOWS COMMON METHODS

    /// <summary>
    /// The window must have a child "Texts" with children "title" and "message", each holding a
    /// TextMeshProUGUI; otherwise Find returns null and this throws.
    /// </summary>
    private void SetWindowStrings(GameObject _window, string _title, string _message)
    {
        _window.transform.Find("Texts").Find("title").GetComponent<TextMeshProUGUI>().text = _title;
        _window.transform.Find("Texts").Find("message").GetComponent<TextMeshProUGUI>().text = _message;
    }

    #endregion

    #region MAIN_PANEL

    /// <summary>
    /// Panel and windows stay active and are only faded and made to block or pass raycasts.
    /// </summary>
    private void ShowMainPanel()
    {
        mainPanel.GetComponent<CanvasGroup>().alpha = 1;
        mainPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    private void HideMainPanel()
    {
        mainPanel.GetComponent<CanvasGroup>().alpha = 0;
        mainPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    #endregion
}

/*
 * Switches the multimedia scene's panels between main, photo and video modes by toggling the
 * GameObjects assigned below. It sizes the letterbox bars and the screenshot from
 * MultimediaHelper's bar dimensions, and on start shows an intro message until the user opts out.
 */
using UnityEngine;
using UnityEngine.UI;
using com.pelvania.common.utils;
using com.pelvania.common.localization;
using TMPro;
using easyar;

namespace com.pelvania.multimedia
{
    public class MViewHandler : ViewHandler
    {
        void Start()
        {
            // The message appears on every start until the user ticks the option, since the
            // preference is only written when dontShow is true.
            if (PlayerPrefs.GetInt(Prefs.PPrefs_multimedia, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton("", LanguageHandler.Instance.GetString("message_multimedia"), 
                    delegate (bool dontShow)
                    {
                        if (dontShow)
                            PlayerPrefs.SetInt(Prefs.PPrefs_multimedia, 1);
                    });
            }
        }

        public void ShowPicturePanel()
        {
            // The screenshot panel is hidden, so this also serves to retake a photo after a
            // cancel.
            mainPanel.SetActive(false);
            cameraPanel.SetActive(true);
            screenshotPanel.SetActive(false);
            cameraButton.SetActive(true);
            videoButton.SetActive(false);
            stopButton.SetActive(false);
            aspectRatioPanel.SetActive(true);
        }

        public void ChangeAspectRatio()
        {
            // Top and bottom bars take the helper's bar height and left and right bars its width,
            // each keeping its other dimension. Child names must match exactly.
            cameraPanel.transform.Find("BlackTop").GetComponent<RectTransform>().sizeDelta = new Vector2(cameraPanel.transform.Find("BlackTop").GetComponent<RectTransform>().sizeDelta.x, MultimediaHelper.Instance.BlackPanelsHeight);            
            cameraPanel.transform.Find("BlackBottom").GetComponent<RectTransform>().sizeDelta = new Vector2(cameraPanel.transform.Find("BlackBottom").GetComponent<RectTransform>().sizeDelta.x, MultimediaHelper.Instance.BlackPanelsHeight);
            cameraPanel.transform.Find("BlackRight").GetComponent<RectTransform>().sizeDelta = new Vector2(MultimediaHelper.Instance.BlackPanelsWidth, cameraPanel.transform.Find("BlackRight").GetComponent<RectTransform>().sizeDelta.y);
            cameraPanel.transform.Find("BlackLeft").GetComponent<RectTransform>().sizeDelta = new Vector2(MultimediaHelper.Instance.BlackPanelsWidth, cameraPanel.transform.Find("BlackLeft").GetComponent<RectTransform>().sizeDelta.y);
        }

        public void SetScreenshot(Texture2D _screenshot)
        {
            screenshotPanel.GetComponentInChildren<RawImage>().texture = _screenshot;
            // The image fills the screen minus one bar on each side. Example: a 1080x1920 screen
            // with bars of width 0 and height 240 gives 1080x1440.
            screenshotPanel.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width - MultimediaHelper.Instance.BlackPanelsWidth * 2, Screen.height - MultimediaHelper.Instance.BlackPanelsHeight * 2);
        }

        /// <summary>
        /// Button visibility is left as it is; ShowPicturePanel and ShowVideoPanel set it again on
        /// entry.
        /// </summary>
        public void ShowMainPanel()
        {
            mainPanel.SetActive(true);
            cameraPanel.SetActive(false);
            screenshotPanel.SetActive(false);
        }

        public void ShowVideoPanel()
        {
            mainPanel.SetActive(false);
            cameraPanel.SetActive(true);
            cameraButton.SetActive(false);
            videoButton.SetActive(true);
            stopButton.SetActive(false);

            // Video always uses aspect ratio option 0, so the choice panel is hidden and the bars
            // are resized to that option.
            MultimediaHelper.Instance.ChangeAspectRatio(0);

            ChangeAspectRatio();

            aspectRatioPanel.SetActive(false);
        }

        public GameObject mainPanel;
        public GameObject cameraPanel; 
        public GameObject screenshotPanel;
        public GameObject videoPreviewPanel;
        public GameObject audioPanel;        
        public GameObject cameraButton;
        public GameObject videoButton;
        public GameObject stopButton;
        public GameObject aspectRatioPanel;
    }
}

/*
 * Holds the home screen's panel references and shows the release-code banner once the login panel
 * has faded out. It also fills each banner slot with its image from the banners folder when
 * HMainHandler asks.
 */
using UnityEngine;
using UnityEngine.UI;
using com.pelvania.common.utils;

namespace com.pelvania.home
{
    public class HViewHandler : ViewHandler
    {
        public RectTransform infoPanel;

        public GameObject loginPanel;
        public GameObject versionPanel;
        public GameObject releaseCodeBanner;
        public GameObject exitButton;
        public GameObject[] banners;
        public bool Guest { get; set; }

        // Start is called before the first frame update
        void Start()
        {
            Guest = false;
            loginPanel.SetActive(true);
            if(PlayerPrefs.GetInt(com.pelvania.common.utils.Prefs.PPrefs_version428, 0) == 0)
            {
                PlayerPrefs.SetInt(com.pelvania.common.utils.Prefs.PPrefs_version428, 1);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Checked every frame: the banner appears when the login panel's CanvasGroup alpha is
            // exactly 0, and the activeSelf test keeps it from being set again.
            if (loginPanel.GetComponent<CanvasGroup>().alpha == 0 && !releaseCodeBanner.activeSelf)
            {
                releaseCodeBanner.SetActive(true);
            }
        }

        // Called by HMainHandler once UpdateBanners has stored the banner images.
        public void LoadBanners()
        {
            for (int i = 0; i < banners.Length; i++)
            {
                LoadBannerImg(banners[i], i);
            }
        }

        /// <summary>
        /// Slot index i loads file i+1, so banners[0] shows 1.png; a null texture leaves the slot's
        /// image unchanged.
        /// </summary>
        void LoadBannerImg(GameObject _banner, int _count)
        {
            StartCoroutine(MultimediaHelper.Instance.LoadImage(Utils.banners_path + (_count + 1) + ".png", (texture) =>
            {
                if(texture != null)
                {
                    _banner.GetComponentInChildren<RawImage>().texture = texture;
                    _banner.GetComponentInChildren<RawImageFitter>().FitImage(true);
                }
            }));
        }
    }
}

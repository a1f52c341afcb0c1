/*
 * Fills a scroll view with thumbnails for the current content type and fades the panel in and out
 * through its CanvasGroup. FillThumbnailGrid first resets the grid to its fixed leading buttons.
 * It then shows the buttons tied to the type and appends one thumbnail per archive entry, each
 * loading its image asynchronously. ShowPanel and HidePanelCoroutine share the visible flag, so a
 * hide does nothing until a show has started. Each thumbnail's delete button is collected for
 * ShowDeleteButtons, and a mouse press elsewhere hides them again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using com.pelvania.common.server;
using com.pelvania.common.utils;


namespace com.pelvania.blackboard
{
	public class SelectionPanelHandler : ViewHandler
	{
		/// flag to resize panel or not
		public bool resizePanel = false;
		/// thumbnail prefab
        public GameObject thumbGO;
        
        public Transform selectionSV, fontsSV;
		
		private bool visible = false;
        private bool showingDelete = false;
		/// spacing between thumbnails
		private readonly float spacing = 15f;
        /// <summary>
        /// The count of fixed children at the start of selectionSV. ResetGrid keeps them, and new
        /// thumbnails are inserted right after them.
        /// </summary>
        private readonly int defaultButtons = 11;
        /// <summary>
        /// Rebuilt by ResetGrid and filled by FillThumbnailGrid with one delete_b object per
        /// thumbnail.
        /// </summary>
        private List<GameObject> deleteButtons = new List<GameObject>();

        public Color BgColor { get; set; }

        private IEnumerator Start()
		{
            // Waits one frame so the rect widths are laid out before they are used.
            yield return null;
			
			foreach(Button bt in selectionSV.GetComponentsInChildren<Button>(true))
			{
				RectTransform rt = bt.GetComponent<RectTransform>();
				// Makes each button square, using its width as its height. ResizePanel then relies
				// on that.
				rt.sizeDelta = new Vector2(rt.rect.width, rt.rect.width);
			}

            if (resizePanel)
            {
                ResizePanel();
            }
        }

        private void Update()
        {
            // we don't need to know the number of touches, we hide delete button in every case
            if (Input.GetMouseButtonDown(0))
            {
                if (showingDelete)
                {
                    // The delete buttons stay visible only if the EventSystem's selected object is
                    // named delete_b. When nothing is selected, or anything else is selected, they
                    // are hidden.
                    if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null || UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name != "delete_b")
                        HideDeleteButtons();
                }
            }
        }

        public void FillThumbnailGrid()
        {
            ResetGrid();

            List<ArchiveContent> list = new List<ArchiveContent>();

            // Includes inactive buttons, so each index is fixed by hierarchy order rather than by
            // visibility.
            Button[] buttons = GetComponentsInChildren<Button>(true);

            // add items into grid
            switch (Data.CurrentContentType)
            {
                case Data.ContentType.concept:
                    buttons[0].gameObject.SetActive(true);
                    buttons[1].gameObject.SetActive(true);

                    list = Data.ArchiveConcepts;
                    break;
                case Data.ContentType.image:
                    buttons[2].gameObject.SetActive(true);
                    buttons[3].gameObject.SetActive(true);
                    list = Data.ArchiveImages;
                    break;
                case Data.ContentType.audio:
                    buttons[4].gameObject.SetActive(true);
                    buttons[5].gameObject.SetActive(true);
                    list = Data.ArchiveAudios;
                    break;
                case Data.ContentType.video:
                    buttons[7].gameObject.SetActive(true);
                    list = Data.ArchiveVideos;
                    break;
                case Data.ContentType.model:
                    buttons[8].gameObject.SetActive(true);
                    list = Data.ArchiveModels;
                    break;
                case Data.ContentType.text:
                    // The text type shows only the fonts scroll view. Its list stays empty, so no
                    // thumbnails are made.
                    fontsSV.gameObject.SetActive(true);
                    break;
            }

            // fix addition / deletion bug, store id in name field

            foreach (ArchiveContent content in list)
            {
                GameObject thumbnail = Instantiate(thumbGO);
                thumbnail.SetActive(true);
                thumbnail.transform.SetParent(selectionSV, false);
                // Each new thumbnail takes index 11 and pushes earlier ones down, so the grid
                // shows the list in reverse order.
                thumbnail.transform.SetSiblingIndex(defaultButtons);

                thumbnail.name = content.id.ToString();
                thumbnail.transform.Find("bg").GetComponent<Image>().color = BgColor;
                // The image and the name stay hidden until the texture has loaded.
                thumbnail.transform.Find("image").GetComponent<RawImage>().enabled = false;
                thumbnail.GetComponentInChildren<TextMeshProUGUI>().text = "";

                deleteButtons.Add(thumbnail.transform.Find("delete_b").gameObject);
                
                StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadImage(FilesHelper.GetThumbnailURL(content), delegate (Texture2D texture)
                {
                    try
                    {
                        var actThumbnail = thumbnail.transform.Find("image");
                        actThumbnail.GetComponent<RawImage>().texture = texture;

                        // Compares the texture's aspect with the image rect's aspect. Example: a
                        // 200x100 texture (2.0) in a 100x100 rect (1.0) lets the width control the
                        // height.
                        if ((float)texture.width / texture.height > actThumbnail.GetComponent<RectTransform>().rect.width / actThumbnail.GetComponent<RectTransform>().rect.height)
                        {
                            actThumbnail.GetComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
                            actThumbnail.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / texture.height;
                        }
                        else
                        {
                            actThumbnail.GetComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
                            actThumbnail.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / texture.height;
                        }

                        actThumbnail.GetComponent<RawImage>().enabled = true;

                        thumbnail.GetComponentInChildren<TextMeshProUGUI>().text = content.name;
                    }
                    catch (System.Exception e)
                    {
                        // Any exception in the load callback is logged instead of leaving the
                        // callback.
                        Debug.LogError(e.Message);
                    }
                }));
            }
            
            // Scrolls the grid back to the top.
            selectionSV.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
        }
		
		/// @fn IEnumerator ShowPanel()
		/// Shows thumbnail panel with an animation
		
		public IEnumerator ShowPanel()
		{			
			// Counted as visible from the start, so a hide asked for during the fade-in runs.
			visible = true;
			// The alpha rises over 0.3 s. At 60 fps each frame adds about 0.056, so the fade takes
			// about 18 frames.
			float duration = 0.3f;
			float normalizedTime = 0.0f;
			
			while (normalizedTime < 1.0f) 
			{
				this.GetComponent<CanvasGroup>().alpha = normalizedTime;
				normalizedTime += Time.deltaTime / duration;

				yield return null;
			}

            this.GetComponent<CanvasGroup>().alpha = 1.0f;
            // The panel takes input only after it is fully visible.
            this.GetComponent<CanvasGroup>().blocksRaycasts = true;

            visible = true;
		}
		
		/// @fn void HidePanel()
		/// Starts coroutine to hide thumbnail panel
		
		public void HidePanel()
		{
			// The fade runs as a coroutine on the main camera's first MonoBehaviour instead of on
			// this object, so it can be started while this object is inactive.
			Camera.main.GetComponent<MonoBehaviour>().StartCoroutine(HidePanelCoroutine());
		}

        public void ShowDeleteButtons()
        {
            // The flag makes repeated calls do nothing.
            if (showingDelete)
                return;
            
            foreach (GameObject btn in deleteButtons)
            {
                btn.SetActive(true);
            }

            showingDelete = true;
        }

        public void HideDeleteButtons()
        {
            if (!showingDelete)
                return;
            
            foreach (GameObject btn in deleteButtons)
            {
                btn.SetActive(false);
            }

            showingDelete = false;
        }

        /// @fn void ResizePanel()
		/// Resizes height depending number of items
		
		private void ResizePanel()
		{
			RectTransform rt = this.GetComponent<RectTransform>();

			int number = this.GetComponentsInChildren<Button>(true).Length;
            
			// Example: width 100 and 5 buttons give 500 + 15 * 4 = 560.
			float height = rt.rect.width * number + spacing * (number - 1);

			rt.sizeDelta = new Vector2(rt.rect.width, height);
		}

        /// @fn void ResetGrid()
        /// Resets scroll view before thumbnails being displayed.

        private void ResetGrid()
        {
            int i = 0;

            foreach (Transform t in selectionSV.transform)
            {
                // The first defaultButtons children are kept and hidden. Every later child is a
                // thumbnail and is destroyed.
                if (i < defaultButtons)
                {
                    t.gameObject.SetActive(false);
                }
                else
                {
                    Destroy(t.gameObject);
                }
                i++;
            }

            // Starts a new list, because the old delete buttons belong to the destroyed
            // thumbnails.
            deleteButtons = new List<GameObject>();
        }

        /// @fn IEnumerator HidePanelCoroutine()
        /// Hides thumbnail panel with an animation

        private IEnumerator HidePanelCoroutine()
        {
            if (!visible)
                yield break;

            float duration = 0.3f;
            // Always fades from full opacity, even when a fade-in was still under way.
            float normalizedTime = 1.0f;

            while (normalizedTime > 0.0f)
            {
                this.GetComponent<CanvasGroup>().alpha = normalizedTime;
                normalizedTime -= Time.deltaTime / duration;

                yield return null;
            }

            this.GetComponent<CanvasGroup>().alpha = 0.0f;
            // Turns off input once the panel is fully transparent.
            this.GetComponent<CanvasGroup>().blocksRaycasts = false;

            visible = false;
        }
    }
}

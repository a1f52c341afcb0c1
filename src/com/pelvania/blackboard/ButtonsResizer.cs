/*
 * Sizes the children of two vertical layout groups as squares so that maxButtons of them fill
 * vlg1's height. One frame after Start it computes the square side from vlg1's rect only and
 * applies the same result to both groups. A wide column gets side padding to centre the squares; a
 * narrow column uses its width as the side and widens the spacing instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


namespace com.pelvania.blackboard
{
	public class ButtonsResizer : MonoBehaviour
	{
        public VerticalLayoutGroup vlg1, vlg2;
        public float hRatio = 0.075f, vRatio = 0.77f;
        public int hMargin = 20, vMargin = 40;
        public int maxButtons = 6, minSpacing = 15;

		// Use this for initialization
		void Start ()
		{
            StartCoroutine(Init());
		}

        private IEnumerator Init()
        {
            // Waits one frame so the layout has computed vlg1's rect before it is read.
            yield return null;

            float width = vlg1.GetComponent<RectTransform>().rect.width;
            float height = vlg1.GetComponent<RectTransform>().rect.height;

            // Example: height 600, minSpacing 15 and maxButtons 6 give (600 - 75) / 6 = 87.5.
            float optimalSize = (height - minSpacing * (maxButtons - 1)) / maxButtons;

            if (width >= optimalSize)
            {
                // With width 100 and side 87.5, each side gets CeilToInt(6.25) = 7 of padding.
                vlg1.padding.right = Mathf.CeilToInt((width - optimalSize) / 2);
                vlg2.padding.right = Mathf.CeilToInt((width - optimalSize) / 2);
                vlg1.padding.left = Mathf.CeilToInt((width - optimalSize) / 2);
                vlg2.padding.left = Mathf.CeilToInt((width - optimalSize) / 2);
            }
            else
            {
                optimalSize = width;

                // Spreads the leftover height over the maxButtons - 1 gaps: width 80 gives (600 -
                // 480) / 5 = 24.
                vlg1.spacing = (height - width * maxButtons) / (maxButtons - 1);
                vlg2.spacing = (height - width * maxButtons) / (maxButtons - 1);
            }

            foreach (Transform t in vlg1.transform)
            {
                t.GetComponent<RectTransform>().sizeDelta = new Vector2(optimalSize, optimalSize);
            }
            foreach (Transform t in vlg2.transform)
            {
                t.GetComponent<RectTransform>().sizeDelta = new Vector2(optimalSize, optimalSize);
            }
        }
	}
}

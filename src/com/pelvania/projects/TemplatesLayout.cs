/*
 * Gives every child the same size, taken from the first child's size with a fixed 1.1:1
 * width-to-height ratio. At least one child is required.
 */
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.pelvania.projects
{
    public class TemplatesLayout : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            AdjustLayout();
        }

        public void AdjustLayout()
        {
            float _width = 0;
            float _height = 0;

            // A child wider than 1.1 times its height keeps its height: 220x100 gives 110x100.
            // Otherwise it keeps its width: 150x200 gives about 150x136.4.
            if(transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.x > transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.y* 1.1f)
            {
                _height = transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.y;
                _width = _height * 1.1f;
            }
            else
            {
                _width = transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.x;
                _height = _width / 1.1f;
            }

                foreach (Transform _transform in transform)
            {
                _transform.GetComponent<RectTransform>().sizeDelta = new Vector2(_width, _height);
            }
        }
    }
}

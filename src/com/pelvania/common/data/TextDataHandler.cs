using TMPro;
using UnityEngine;

namespace com.pelvania.common.data
{
    /// <summary>
    /// Data of a text element, read from the TextMeshPro that shows it.
    /// </summary>
    public class TextDataHandler : ElementDataHandler
    {
        public string Text
        {
            get { return GetComponentInChildren<TextMeshPro>().text; }
        }

        public float FontSize
        {
            get { return GetComponentInChildren<TextMeshPro>().fontSize; }
        }

        public Color FontColor
        {
            get { return GetComponentInChildren<TextMeshPro>().color; }
        }
    }
}

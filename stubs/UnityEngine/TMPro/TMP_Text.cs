// Stand-in for the Unity engine (TMPro, the TextMeshPro package): plain, runs the app's code; not the real engine.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }

    /// <summary>
    /// Horizontal and vertical alignment in one value, numbered as TextMeshPro numbers them.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520
    }

    /// <summary>
    /// A font; nothing is drawn with it.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>
    /// Text and its style, kept as set; nothing is laid out or drawn.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;
        [SerializeField]
        protected TMP_FontAsset m_fontAsset;
        [SerializeField]
        protected float m_fontSize = 36;
        [SerializeField]
        protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField]
        protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }
    }

    /// <summary>
    /// Text on a canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// Text in the 3D scene.
    /// </summary>
    public class TextMeshPro : TMP_Text
    {
    }
}

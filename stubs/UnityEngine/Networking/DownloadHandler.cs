// Stand-in for the Unity engine (UnityEngine.Networking): plain, runs the app's code; not the real engine.
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Keeps the downloaded bytes; subclasses turn them into a texture or an asset bundle.
    /// </summary>
    public class DownloadHandler
    {
        private byte[] m_Data;

        internal DownloadHandler()
        {
        }

        // Null when nothing was received.
        public byte[] data => m_Data;

        // The data as UTF-8 text.
        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);

        // Takes the body of a finished request; returns why it could not be processed, or null.
        internal virtual string Receive(byte[] _body, bool _success)
        {
            m_Data = _body;
            return null;
        }
    }

    /// <summary>
    /// Decodes the downloaded image (PNG, JPG, GIF first frame) into a Texture2D.
    /// </summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D m_Texture;

        internal override string Receive(byte[] _body, bool _success)
        {
            base.Receive(_body, _success);
            if (!_success)
            {
                return null;
            }
            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(_body))
            {
                return "Failed to decode the downloaded image";
            }
            m_Texture = texture;
            return null;
        }

        // The texture, or null when the request failed.
        public static Texture2D GetContent(UnityWebRequest _www)
        {
            return ((DownloadHandlerTexture)_www.downloadHandler).m_Texture;
        }
    }

    /// <summary>
    /// Would load the downloaded AssetBundle; the stand-in reads no bundle format, so a downloaded
    /// file is a data-processing error and the content is null.
    /// </summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal override string Receive(byte[] _body, bool _success)
        {
            base.Receive(_body, _success);
            return _success ? "The stand-in engine reads no AssetBundle format" : null;
        }

        public static AssetBundle GetContent(UnityWebRequest _www)
        {
            return null;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string _uri)
        {
            return new UnityWebRequest(_uri, "GET", new DownloadHandlerTexture());
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        // _crc 0 skips the checksum check.
        public static UnityWebRequest GetAssetBundle(string _uri, uint _crc)
        {
            return new UnityWebRequest(_uri, "GET", new DownloadHandlerAssetBundle());
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Form fields for a POST, sent as application/x-www-form-urlencoded.
    /// </summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string _fieldName, string _value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(_fieldName, _value ?? ""));
        }

        internal const string ContentType = "application/x-www-form-urlencoded";

        // The encoded body: name=value pairs joined by '&'.
        internal byte[] data
        {
            get
            {
                StringBuilder body = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in m_Fields)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }
                    body.Append(WebUtility.UrlEncode(pair.Key)).Append('=').Append(WebUtility.UrlEncode(pair.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}

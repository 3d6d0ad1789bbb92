// Stand-in for the engine's WWWForm: form fields sent as an application/x-www-form-urlencoded body
// (names and values escaped like UnityWebRequest.EscapeURL).
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            // A null value is sent as an empty string here, whereas Unity's WWWForm passes the
            // string to its encoder's GetBytes, which throws on null.
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var pair in m_Fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(UnityWebRequest.EscapeURL(pair.Key)).Append('=').Append(UnityWebRequest.EscapeURL(pair.Value));
                }
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }
    }
}

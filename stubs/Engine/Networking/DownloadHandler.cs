// Stand-in for the engine's DownloadHandler: holds the body of a UnityWebRequest's answer (text read as UTF-8).
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        volatile byte[] m_Data;

        public byte[] data => m_Data;

        public string text
        {
            get
            {
                byte[] d = m_Data;
                return d == null ? "" : new UTF8Encoding(false).GetString(d);
            }
        }

        internal void SetData(byte[] bytes)
        {
            m_Data = bytes;
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): WWW. file:// reads the file; http:// fetches on a background thread
// with HttpWebRequest (so the proxy setting applies). No Unity asset bundles are read here.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Loads a URL into bytes: file: URLs are read at once in the constructor, any other URL on a
    /// background thread with HttpWebRequest, and the accessors report no data or error until the
    /// done flag is set.
    /// </summary>
    public class WWW : IDisposable
    {
        readonly string m_url;
        volatile bool m_done;
        byte[] m_bytes;
        string m_error;

        public WWW(string url)
        {
            m_url = url;
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string path = url.Substring(5);
                while (path.StartsWith("//"))
                    path = path.Substring(1);
                try
                {
                    m_bytes = File.ReadAllBytes(path);
                }
                catch (Exception e)
                {
                    m_error = "Couldn't open file " + path + ": " + e.Message;
                }
                m_done = true;
            }
            else
                new Thread(Fetch) { IsBackground = true }.Start();
        }

        void Fetch()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_url);
                using (WebResponse response = request.GetResponse())
                    m_bytes = Read(response);
            }
            catch (WebException e)
            {
                if (e.Response is HttpWebResponse r)
                {
                    m_error = (int)r.StatusCode + " " + r.StatusDescription;
                    m_bytes = Read(r);
                }
                else
                    m_error = e.Message;
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_done = true;
        }
        static byte[] Read(WebResponse response)
        {
            using (Stream s = response.GetResponseStream())
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        public string url { get { return m_url; } }
        public bool isDone { get { return m_done; } }
        /// <summary>
        /// In this stub progress is only ever 0 or 1, while Unity reports fractional progress
        /// during a download.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes ?? new byte[0] : new byte[0]; } }
        public string text { get { return m_done && m_bytes != null ? System.Text.Encoding.UTF8.GetString(m_bytes) : ""; } }
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (m_done && m_bytes != null)
                    t.LoadImage(m_bytes);
                return t;
            }
        }
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            return new AudioClip { name = Path.GetFileNameWithoutExtension(m_url) };
        }
        public AssetBundle assetBundle
        {
            get
            {
                Debug.LogError("WWW.assetBundle: this engine stand-in reads no Unity asset bundles (" + m_url + ")");
                return null;
            }
        }
        public void Dispose() { }
    }
}

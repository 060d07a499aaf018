/*
 * Downloads files through HttpClient into .temp files under the save path, counts the bytes
 * written per url for progress, and runs completion callbacks from Update. requestModelDown
 * registers one callback per url and starts the request. The write handler appends each chunk to
 * res/<info>/<last url segment>.temp and adds to that url's counter. The completion handler
 * renames the .temp to its final name and queues the url, and Update then runs the queued
 * callbacks and drops those urls' callbacks and counters. m_locakObj guards the notify queue and
 * m_lockSize guards the counters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 下载类.
/// 在下载文件的时候回调通知外面.
/// </summary>
public class FileDownManager
{
    /// <summary>
    /// Single shared instance, created on the first Instance call.
    /// </summary>
    private static FileDownManager m_down;

    //总文件大小
    private int conent_length = 0;


    /// <summary>
    /// 请求文件的回调.
    /// </summary>
    /// <param name="url">URL.</param>
    public delegate void FileDownEvent(string url);

    /// <summary>
    /// 下载的文件列表.
    /// </summary>
    private Dictionary<string, FileDownEvent> m_allDownFiles = new Dictionary<string, FileDownEvent>();

    /// <summary>
    /// Urls whose download has completed, filled by OnDownloadResComplete under m_locakObj and
    /// drained by Update.
    /// </summary>
    private List<string> m_notifyLists = new List<string>();

    /// <summary>
    /// Scratch list used only inside Update to collect the urls whose callback and counter are
    /// dropped after the pass.
    /// </summary>
    private List<string> m_removes = new List<string>();

    private object m_locakObj = new object();
    /// <summary>
    /// Reference holder, so the counter stored in the dictionary can be incremented in place
    /// without storing the key again.
    /// </summary>
    private class FileSize
    {
        public int size;
    }
    private object m_lockSize = new object();
    /// <summary>
    /// Bytes written per url in this session; an entry appears with the first chunk and Update
    /// removes it after completion.
    /// </summary>
    private Dictionary<string, FileSize> m_allDownFileSizes = new Dictionary<string, FileSize>();

    public FileDownManager()
    {
    }

    public static FileDownManager Instance()
    {
        if (m_down == null)
        {
            m_down = new FileDownManager();
        }
        return m_down;
    }

    /// <summary>
    /// Callbacks run while m_locakObj is held, and removal happens only after all of them, so a
    /// callback that registers the same url again loses that registration in this same pass.
    /// </summary>
    public void Update()
    {
        lock (m_locakObj)
        {
            for (int i = 0; i < m_notifyLists.Count; i++)
            {
                string url = m_notifyLists[i];
                FileDownEvent callBack = null;
                // A url with no registered callback still has its counter removed below.
                m_allDownFiles.TryGetValue(url, out callBack);
                if (callBack != null)
                {
                    callBack(url);
                }

                m_removes.Add(url);
            }

            for (int i = m_removes.Count - 1; i >= 0; i--)
            {
                string url = m_removes[i];
                if (m_allDownFiles.ContainsKey(url))
                {
                    m_allDownFiles.Remove(url);
                }
                // Taken inside m_locakObj here; no method in this class takes the two locks in the
                // reverse order.
                lock (m_lockSize)
                {
                    if (m_allDownFileSizes.ContainsKey(url))
                    {
                        m_allDownFileSizes.Remove(url);
                    }
                }
            }

            // Both lists are cleared before the lock is released, so a completion arriving from
            // another thread waits for the lock and lands in the next pass.
            m_notifyLists.Clear();
            m_removes.Clear();
        }
    }

    /// <summary>
    /// The first callback registered for a url wins; later ones are ignored until Update removes
    /// the url after completion.
    /// </summary>
    private void registerFileDownEvent(string url, FileDownEvent evt)
    {
        if (m_allDownFiles.ContainsKey(url))
        {
            return;
        }
        m_allDownFiles.Add(url, evt);
    }

    /// <summary>
    /// 请求Model.
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="info">用来区号 type or index.</param>
    /// <param name="md5">Md5.</param>
    /// <param name="callBack">Call back.</param>
    public void requestModelDown(string url, int begin, int end, object info, string md5, FileDownEvent callBack)
    {
        // Both handlers cast info to string and use it as the subfolder under res/, so it must be
        // a string such as "Model"; md5 is passed on to HttpClient.
        registerFileDownEvent(url, callBack);
        HttpClient.Instance().requestDownFile(url, begin, end, new HttpClient.OnResponseRead(OnDonwloadFileWrite), new HttpClient.OnDownloadComplete(OnDownloadResComplete), info, md5);
    }

    /// <summary>
    /// 将数据写入到文件.
    /// 实时更新文件大小.
    /// </summary>
    /// <param name="state">State.</param>
    /// <param name="size">Size.</param>
    private void OnDonwloadFileWrite(HttpClient.RequestState state, int size)
    {
        try
        {
            // One field shared by all downloads, so getCurrentLength reports the content length of
            // whichever request wrote a chunk last.
            conent_length = state.content_length;
            string type = (string)state.info;

            string url = state.url;
            // Text after the last '/', e.g. ".../FileDownload?uri=m/car.zip" gives "car.zip" and,
            // for info "Model", the file res/Model/car.zip.temp.
            string tempName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
            string fileName = string.Format("{0}res/{1}/{2}.temp", ResourceManager.Instance().GetSavePath(), type, tempName);
            string path = string.Format("{0}res/{1}/", ResourceManager.Instance().GetSavePath(), type);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Append mode adds each chunk after the bytes already in the .temp file, including a
            // partial file left by an earlier run.
            FileStream fileStream = File.Open(fileName, FileMode.Append, FileAccess.Write);
            if (fileStream != null)
            {
                lock (m_lockSize)
                {
                    FileSize fileSize = null;
                    m_allDownFileSizes.TryGetValue(url, out fileSize);
                    if (fileSize == null)
                    {
                        fileSize = new FileSize();
                        m_allDownFileSizes.Add(url, fileSize);
                    }
                    // Counts only chunks written since the entry was created, not bytes already in
                    // the .temp file, and the size is added before the bytes are written.
                    fileSize.size += size;
                }
                fileStream.Write(state.bufferRead, 0, size);
                fileStream.Close();
            }
        }
        catch (Exception e)
        {
            // A failed chunk is only logged; its size may already be in the counter.
            Helper.LogError("OnDonwloadFileWrite is error..." + e.ToString());
        }
    }

    /// <summary>
    /// 资源下载完成的回调.
    /// 更改文件名.
    /// </summary>
    /// <param name="state">State.</param>
    /// <param name="size">Size.</param>
    private void OnDownloadResComplete(HttpClient.RequestState state, int size, string md5)
    {
        // A size of -1 returns without queuing the url, so its callback never runs and its
        // callback and counter entries stay.
        if (-1 == size)
        {
            return;
        }
        try
        {
            string type = (string)state.info;
            string url = state.url;

            string tempName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
            string fullName = string.Format("{0}res/{1}/{2}.temp", ResourceManager.Instance().GetSavePath(), type, tempName);
            // Cuts at the last '.', turning "car.zip.temp" into "car.zip".
            string fileName = fullName.Remove(fullName.LastIndexOf('.'));
            if (File.Exists(fullName))
            {
                // A file from an earlier download of the same url is replaced.
                File.Delete(fileName);
                File.Move(fullName, fileName);
            }
            // Queued even when no .temp file existed; the callback itself runs later from Update.
            lock (m_locakObj)
            {
                m_notifyLists.Add(url);
            }
        }
        catch (Exception e)
        {
            Helper.LogError("OnDownloadResComplete is error..." + e.ToString());
        }
    }

    /// <summary>
    /// Returns 0 for a url that has written nothing yet or that Update has already cleared.
    /// </summary>
    public int getCurrentDownSize(string url)
    {
        lock (m_lockSize)
        {
            FileSize fileSize = null;
            m_allDownFileSizes.TryGetValue(url, out fileSize);
            if (fileSize == null)
            {
                return 0;
            }
            return fileSize.size;
        }
    }

    /// <summary>
    /// Last content length seen from any request; 0 before the first chunk arrives.
    /// </summary>
    public int getCurrentLength()
    {
        return conent_length;
    }
}

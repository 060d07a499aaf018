/*
 * Downloads an update package from Config.updateURL when the panel is enabled and hands it to the
 * platform installer. OnEnable derives the final and temporary file paths. An existing final file
 * goes straight to install; otherwise FileDownManager downloads into the temporary path, and
 * fileDownCallBack renames it before installing. Update polls FileDownManager to drive the
 * progress bar until it is full.
 */
using UnityEngine;
using System.IO;

public class UI_Download : MonoBehaviour {
    public UISlider m_Bar;
    string m_url = string.Empty;
    string fileName = string.Empty;
    private bool m_loadingOver = false;
    string filePath = string.Empty;
    string zipTempPath = string.Empty;
    public int type = 0;
    private DiagLogEvent no;

    UILabel m_btnValue;



    void Awake() {
        m_btnValue = transform.Find("box/no").GetComponent<UILabel>();
    }

    public void setEvent(DiagLogEvent no)
    {
        this.no = no;
    }


    private void ClickNo()
    {
        if (no != null)
        {
            no();
        }

        // With Config.mask set to "1" the panel stays open and the button reruns the install once
        // InstallApk has relabelled it; otherwise the callback is dropped and the panel hides.
        if (Config.mask == "1")
        {
            if (m_btnValue.text == "安装")
            {
                InstallApk();
            }
        }
        else
        {
            no = null;
            gameObject.SetActive(false);
        }
    }


    void OnEnable()
    {
        m_url = Config.updateURL;
        // URLs shorter than 8 characters count as missing, and the panel hides itself.
        if (Config.updateURL.Length < 8)
        {
            gameObject.SetActive(false);
            return;
        }
        fileName = m_url.Substring(m_url.LastIndexOf("/") + 1, m_url.Length - m_url.LastIndexOf("/") - 1 );
        filePath = string.Format("{0}res/Icon/{1}", ResourceManager.Instance().GetSavePath(), fileName);
        // Resolves to the final path plus ".temp" in the same res/Icon folder, e.g. app.apk.temp.
        zipTempPath = string.Format("{0}res/{1}/{2}.temp", ResourceManager.Instance().GetSavePath(), "Icon", Path.GetFileName(filePath));
        if (File.Exists(filePath))
        {
            m_loadingOver = true; 
            m_Bar.value = 1;
            InstallApk();
        }
        else
        {
            if (File.Exists(zipTempPath))
            {
                // A leftover temporary file is removed so the download starts from empty.
                File.Delete(zipTempPath);
            }
            fileDown(m_url, zipTempPath);
        }
    }


    private void fileDown(string url, string zipTempPath)
    {
        int fileLenth = 0;
        int dataLenth = 1024;
        // Reached from OnEnable only when filePath is absent, so the offset passed on is 0 there.
        if (File.Exists(filePath))
        {
            FileStream fileStream = new FileStream(filePath, FileMode.Open);
            fileLenth = (int)fileStream.Length;
            fileStream.Close();
        }
        FileDownManager.Instance().requestModelDown(url, fileLenth, dataLenth, "Icon", string.Empty,fileDownCallBack);
    }

    //下载完成
    private void fileDownCallBack(string url)
    {
        m_loadingOver = true;
        m_Bar.value = 1;
        if (File.Exists(zipTempPath))
        {
          // Renaming only after the callback keeps a partial download from being taken as a
          // finished file on the next enable.
          File.Move(zipTempPath, filePath);
          InstallApk();
        }
        else if(File.Exists(filePath))
        {
            InstallApk();
        }
    }

    private void InstallApk()
    {
        m_btnValue.text = "安装";
        GameSDK.GameApplication.Initialize().InstallApk(filePath);
    }

    void Update()
    {
        if (!m_loadingOver && m_Bar != null)
        {
            int length = FileDownManager.Instance().getCurrentLength();
            if (length > 0)
            {
                int current = FileDownManager.Instance().getCurrentDownSize(m_url);
                // Progress is the downloaded share of the total, e.g. 512 of 2048 bytes gives
                // 0.25; once the ratio reaches 1, polling stops.
                m_Bar.value = (float)current / length;
                if (m_Bar.value >= 1)
                {
                    length = 0;
                    m_loadingOver = true;
                }
            }
        }
    }

    void OnDisable()
    {
        // Stops HTTP event delivery for this URL whenever the panel is hidden, including the early
        // hide in OnEnable.
        HttpClient.Instance().UnRegisterEvent(m_url);
    }
}

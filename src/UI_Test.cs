/*
 * Test window with click handlers for a form post, a model-list post and a file download. The
 * download is written to a temp file chunk by chunk, and the file is renamed to .obj on
 * completion. When the window is destroyed it clears all of HttpClient's requests.
 */
using UnityEngine;
using GameNet;
using System.IO;

public class UI_Test : WindowsBase
{
	void Start()
    {
    }

    void Update()
    {
    }

	//click post==============
    void ClickPost(GameObject obj)
    {
        float time = Time.realtimeSinceStartup;

        string postData = "username=USERNAME_PLACEHOLDER&password=PASSWORD_PLACEHOLDER";
        HttpClient.Instance().AsyncHttpPost(Config.URL, postData);
        // Logs the seconds spent inside the AsyncHttpPost call itself.
        Debug.LogError(Time.realtimeSinceStartup - time);
    }

    void ClickGet()
    {
        string url = "http://www.modelstore.example/api/member/model/recognizing.jhtml";
    }
	
	//click download==========
    void ClickdownFile()
    {
        string url = "http://www.modelstore.example/upload/20160311134036/down/20160311134036378270.obj";
        if (File.Exists("D://xx.temp"))
        {
            FileStream stream = File.Open("D://xx.temp", FileMode.Open);
            // The cast to int holds only for files under 2 GB.
            int length = (int)stream.Length;
            stream.Close();
            // An existing temp file's length is passed in place of the 0 used below.
            HttpClient.Instance().requestDownFile(url, length, 0, OnDonwloadFileWrite, OnDownloadResComplete, null, string.Empty);
        }
        else
        {
            HttpClient.Instance().requestDownFile(url, 0, 0, OnDonwloadFileWrite, OnDownloadResComplete, null, string.Empty);
        }
    }

    void ClickModelList()
    {
        Debug.LogError("ClickModelList");

        string url = "http://www.modelstore.example/api/member/model/page.jhtml";
        string postData = "pageNumber=1&pageSize=1";
        HttpClient.Instance().AsyncHttpPost(url, postData);
    }

    void postCallBack(HttpClient.RequestState state)
    {
        Debug.LogError(state.result);
    }

    void OnDonwloadFileWrite(HttpClient.RequestState state, int size)
    {
        string savePath = "D://xx.temp";
        // Reopened in Append mode for each chunk, so chunks are added at the end in arrival order
        // after any bytes already in the file.
        FileStream stream = File.Open(savePath, FileMode.Append, FileAccess.Write);
        if (stream!=null)
        {
            // Only the first size bytes of the shared buffer are new.
            stream.Write(state.bufferRead, 0, size);
            Debug.LogError(stream.Length);
            stream.Close();
        }
    }

    void OnDownloadResComplete(HttpClient.RequestState state, int size,string md5)
    {
        string savePath = "D://xx.temp";
        if (File.Exists(savePath))
        {
            // File.Move throws if the target already exists, so an earlier one is deleted first.
            File.Delete("D://xx.obj");
            File.Move(savePath,"D://xx.obj");
        }
    }

    void OnDestroy()
    {
        HttpClient.Instance().ClearAllRequest();
    }
}

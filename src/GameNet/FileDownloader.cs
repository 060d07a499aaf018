/*
 * Downloads a byte range of a URL with HttpWebRequest's asynchronous calls and reports the result
 * through two delegates. Request builds a RequestState, adds it to the shared requests list and
 * starts waiting for the response. RespCallback checks the Content-Range header and starts reading
 * the body. ReadCallBack reads it in 4 KB chunks, handing each chunk to readCallback or storing it
 * in requestData, until the stream ends. completeCallback gets the byte count and md5 on success,
 * or -1 and an empty string on failure. These callbacks may run on thread-pool threads, so the
 * list is changed only under its lock.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;

namespace GameNet
{
	public class FileDownloader
	{
        /// <summary>
        /// Passed as the async state object through every callback, from Request to the completion
        /// report.
        /// </summary>
        public class RequestState
        {
            /// <summary>
            /// Filled only when no readCallback is given; its Count is the size reported on
            /// success, so with a readCallback set that size is 0.
            /// </summary>
            public List<byte> requestData;
            /// <summary>
            /// Holds the latest chunk, at most BUFFER_SIZE bytes; a readCallback must use its first
            /// size bytes before returning, because the next read reuses this buffer.
            /// </summary>
            public byte[] bufferRead;
            public HttpWebRequest request;
            public HttpWebResponse response;
            public Stream streamResponse;
            public string url;
            public int rangeBegin;
            public int rangeEnd;
            public OnResponseRead readCallback;
            public OnDownloadComplete completeCallback;
            /// <summary>
            /// Read only in ReadCallBack after a chunk has arrived; once set, reading stops at the
            /// next chunk and -1 is reported.
            /// </summary>
            public bool abort;
			/// <summary>
			/// Caller data, carried unchanged to the callbacks.
			/// </summary>
			public object info;
            /// <summary>
            /// Returned unchanged to completeCallback on success; no hash is computed here.
            /// </summary>
            public string md5;

            public RequestState()
            {
                bufferRead = new byte[BUFFER_SIZE];
                requestData = new List<byte>();
                request = null;
                streamResponse = null;
                abort = false;
                md5 = string.Empty;
            }
		}

        /// <summary>
        /// size is the number of new bytes at the start of state.bufferRead.
        /// </summary>
        public delegate void OnResponseRead(RequestState state, int size);
        public delegate void OnDownloadComplete(RequestState state, int size,string md5);

        /// <summary>
        /// Requests in flight; every change to it locks it.
        /// </summary>
        static List<RequestState> requests = new List<RequestState>();
		
		/// <summary>
		/// Each read asks for up to 4096 bytes.
		/// </summary>
		private const int BUFFER_SIZE = 1024 * 4;
		/// <summary>
		/// 120 s, in milliseconds; it covers only the wait for the response, not the body reads.
		/// </summary>
		private const int TIME_OUT = 120*1000;

        /// <summary>
        /// A request still waiting for its response carries on; one already reading stops after its
        /// next chunk and reports -1. States forgotten here are simply not found by later
        /// RemoveRequest calls.
        /// </summary>
        public static void ClearRequests()
        {
            lock (requests)
            {
                foreach (var req in requests)
                {
                    req.abort = true;
                    Helper.Log("abort "+req.url);
                }
                requests.Clear();
            }
        }
        // Abort the request if the timer fires.
        static void TimeoutCallback(object state, bool timedOut)
        {
            // timedOut is false when the response arrived first, and then nothing needs doing.
            if (timedOut)
            {
                Helper.Log("timeout call back");
                RequestState request = state as RequestState;
                if (request != null)
                {
                    Helper.LogError("load file timeout :"+request.url);
                    if (request.request != null)
                    {
                        // Aborting makes the pending EndGetResponse throw a WebException, so
                        // RespCallback reports -1 for this request.
                        request.request.Abort();
                    }
                    RemoveRequest(request);
                }
            }
        }

        //abort==true时请求不会真的被停止
        public static void Request(string url, int begin, int end, OnResponseRead readCallback, OnDownloadComplete completeCallback,object info,string md5)
        {
            RequestState myRequestState = new RequestState();
            try
            {
                // Create returns a WebRequest; for a URL that is not HTTP the cast throws and the
                // catch below reports -1.
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // Sends a Range header with both ends inclusive, e.g. (0, 99) asks for the first
                // 100 bytes.
                myHttpWebRequest.AddRange(begin, end);
                
                myRequestState.request = myHttpWebRequest;
                myRequestState.url = url;
                myRequestState.rangeBegin = begin;
                myRequestState.rangeEnd = end;
                myRequestState.readCallback = readCallback;
                myRequestState.completeCallback = completeCallback;
                myRequestState.info = info;
                myRequestState.md5 = md5;
                // Tracked before the async call starts, so ClearRequests can reach it at once.
                lock (requests)
                {
                    requests.Add(myRequestState);
                }

                IAsyncResult result = myHttpWebRequest.BeginGetResponse(new AsyncCallback(RespCallback), myRequestState);
                // The handle is signalled when the response arrives; if 120 s pass first,
                // TimeoutCallback aborts the request. executeOnlyOnce is true, so the wait fires
                // at most once.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), myRequestState, TIME_OUT, true);
            }
            catch (System.Exception e)
            {
                Helper.LogError("FileDownloader  Request error ...");
                Helper.LogError("Source :"+ e.Source+ " Message :"+e.ToString());
                // Setup failures report size -1 synchronously on the caller's thread, and the request
                // is no longer tracked.
                RemoveRequest(myRequestState);
                if (myRequestState.completeCallback != null) {
                    myRequestState.completeCallback.Invoke(myRequestState,-1, string.Empty);
                }
                return;
            }
        }

        static void RespCallback(IAsyncResult asynchronousResult)
        {
            RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;
            try
            {
                HttpWebRequest myHttpWebRequest = myRequestState.request;
                myRequestState.response = (HttpWebResponse)myHttpWebRequest.EndGetResponse(asynchronousResult);
                // Cleared so a later TimeoutCallback no longer aborts this request.
                myRequestState.request = null;
				
                string contentRange = myRequestState.response.Headers.Get("Content-Range");

                // Content-Range: bytes 21010-47021/47022 
                if (!string.IsNullOrEmpty(contentRange) && contentRange.StartsWith("bytes"))
                {
                    // For the sample header the three indices are 5, 11 and 17, which cut out
                    // 21010, 47021 and 47022.
                    int begin = contentRange.IndexOf(' ');
                    int index = contentRange.IndexOf('-');
                    int end = contentRange.IndexOf('/');
                    if (begin >= 0 && index >= 0 && end >= 0)
                    {
                        string strBegin = contentRange.Substring(begin + 1, index - begin - 1);
                        string strEnd = contentRange.Substring(index + 1, end - index - 1);
                        string strSize = contentRange.Substring(end + 1);

                        int iBegin = Convert.ToInt32(strBegin);
                        int iEnd = Convert.ToInt32(strEnd);
                        int iSize = Convert.ToInt32(strSize);

                        //内容为空
                        if (iBegin == 0 && iEnd == 0)
                        {
                            // A 0-0 reply starts a new request for 0 to size with the same
                            // callbacks; this response is then closed below without a completion
                            // report.
                            Request(myRequestState.url, 0, iSize, myRequestState.readCallback, myRequestState.completeCallback, myRequestState.info, myRequestState.md5);
                        }
                        else
                        {
                            Stream streamResponse = myRequestState.response.GetResponseStream();
                            myRequestState.streamResponse = streamResponse;
                            // Reading continues in ReadCallBack; returning here keeps the response
                            // open and the state tracked.
                            streamResponse.BeginRead(myRequestState.bufferRead, 0, BUFFER_SIZE, ReadCallBack, myRequestState);
                            return;
                        }
                    }
                }
                else if (myRequestState.completeCallback != null)
                {
                    // A reply without a range (e.g. a plain 200) is not the asked range: failure.
                    myRequestState.completeCallback.Invoke(myRequestState, -1, string.Empty);
                }
            }
            catch (WebException e)
            {
                if (myRequestState.response != null)
                {
                    myRequestState.response.Close();
                    RemoveRequest(myRequestState);
                }
                Helper.LogError("RespCallback Exception raised:" + e.ToString());
                if (myRequestState.completeCallback != null)
                {
                    myRequestState.completeCallback.Invoke(myRequestState,-1, string.Empty);
                }
                return;
            }
            // Reached after a restart, a missing range or a header without the three separators:
            // the response is closed and the state dropped.
            if (myRequestState.response != null)
            {
                if(myRequestState.url.Contains(" "))
                {
                    Helper.Log("myRequestState.response.Close() url:"+myRequestState.url); 
                }
                myRequestState.response.Close();
                RemoveRequest(myRequestState);
            }
        }

        static void ReadCallBack(IAsyncResult asyncResult)
        {
            RequestState myRequestState = (RequestState)asyncResult.AsyncState;
            try
            {
                Stream streamResponse = myRequestState.streamResponse;
                // A result of 0 means the stream has ended.
                int bytesRead = streamResponse.EndRead(asyncResult);
                if (bytesRead > 0)
                {
                    if (myRequestState.readCallback != null)
                    {
                        myRequestState.readCallback(myRequestState, bytesRead);
                    }
                    else if (bytesRead < BUFFER_SIZE)
                    {
                        // A short read appends only its new bytes, e.g. 1000 of 4096, so stale
                        // bytes left in the buffer are not added.
                        byte[] backup = new byte[bytesRead];
                        Array.Copy(myRequestState.bufferRead, backup, bytesRead);
                        myRequestState.requestData.AddRange(backup);
                    }
                    else
                    {
                        // A full read appends the whole 4096-byte buffer.
                        myRequestState.requestData.AddRange(myRequestState.bufferRead);
                    }

                    if (!myRequestState.abort)
                    {
                        streamResponse.BeginRead(myRequestState.bufferRead, 0, BUFFER_SIZE, ReadCallBack, myRequestState);
                    }
                    else
                    {
                        streamResponse.Close();
                        RemoveRequest(myRequestState);
                        if (myRequestState.completeCallback != null)
                        {
                            myRequestState.completeCallback.Invoke(myRequestState,-1, string.Empty);
                        }
                    }

                    return;
                }
                // End of stream is the success path.
                RemoveRequest(myRequestState);
                streamResponse.Close();

                if (myRequestState.completeCallback != null)
                {
                    // Reports requestData.Count and the caller's md5.
                    myRequestState.completeCallback.Invoke(myRequestState, myRequestState.requestData.Count, myRequestState.md5);
                }
            }
            catch (Exception e)
            {
                Helper.LogError("ReadCallBack Exception raised:" + e.ToString());
                if (myRequestState.response != null)
                {
                    myRequestState.response.Close();
                    RemoveRequest(myRequestState);
                }

                if (myRequestState.completeCallback != null)
                {
                    // A read failure reports -1, the same as a failed start.
                    myRequestState.completeCallback.Invoke(myRequestState, -1, string.Empty);
                }
                return;
            }
            // Closed after the success report; this RemoveRequest finds nothing, because
            // List.Remove only returns false for an item that is not there.
            myRequestState.response.Close();
            RemoveRequest(myRequestState);
        }

        /// <summary>
        /// Removing a state that is not in the list does nothing.
        /// </summary>
        static void RemoveRequest(RequestState state)
        {
            lock (requests)
            {
                requests.Remove(state);
            }
        }
	}
}

/*
 * Sends HTTP requests whose replies arrive on thread-pool callbacks and hands the results to the
 * game thread. Get, file-get and post requests all end in HttCallBack, which stores one Message
 * per url in m_notityList under m_lockObj. Update, called each frame, passes each stored message
 * to the handler registered for that url through RegisterEvent, then drops every stored message,
 * whether it had a handler or not. Ranged downloads take a separate path: requestDownFile keeps
 * each RequestState in m_requestList, reads the body in BUFFER_SIZE chunks and reports through
 * readCallback and completeCallback, using -1 as the size on failure. Each asynchronous request
 * also gets a TIME_OUT wait that aborts it, while HttpUpLoad blocks until its multipart post
 * completes.
 */
using UnityEngine;
using System.Text;
using System.IO;
using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Specialized;


public class HTTPMessageEvent { };

/// <summary>
/// 处理Http服务器连接,同时提供方法获取服务器数据.
/// </summary>
public class HttpClient
{
	/// <summary>
	/// This is the size of each RequestState read buffer and of the upload copy buffer. Each
	/// download read asks for at most this many bytes.
	/// </summary>
	private const int BUFFER_SIZE = 4096;    // 4k

	/// <summary>
	/// The value is in milliseconds: 120000 ms is two minutes, passed to
	/// RegisterWaitForSingleObject.
	/// </summary>
	private const int TIME_OUT = 120000;

	/// <summary>
	/// This shared instance is created by the first call to Instance.
	/// </summary>
	private static HttpClient m_client     = null;

	private static HTTPMessageEvent m_event   = null;

	/// <summary>
	/// m_userName and m_passWord are copies of the first two cookies the container holds for a post
	/// reply's URL. They are set only when that reply has at least two cookies.
	/// </summary>
	public Cookie m_userName;

	public Cookie m_passWord;

	/// <summary>
	/// One container is shared by every request, so cookies received in one reply are sent with
	/// later requests.
	/// </summary>
	public CookieContainer m_Cookie = new CookieContainer();

	//request队列
	private List<RequestState> m_requestList = new List<RequestState >();

	//用来表示注册成功的Http消息队列
	public Dictionary<string, MessageEvent> m_registerList = new Dictionary<string, MessageEvent>();

	//表示来访的消息【线程安全】
	public Dictionary<string,Message> m_notityList = new Dictionary<string,Message>();

	//清除时用的list
	private List<string> m_removeList = new List<string>();

    /// <summary>
    /// This lock guards m_registerList and m_notityList, which thread-pool callbacks and Update
    /// both touch. m_requestList is locked on itself instead.
    /// </summary>
    private object m_lockObj = new object();

    /// <summary>
    /// Whatever this holds when a request is built is copied into that request's UserAgent header.
    /// </summary>
    public string m_UserAgent;

	public HttpClient()
    { 
    
    }

	public static HttpClient Instance()
	{
        if( m_client == null )
        {
            m_client = new HttpClient();
        }
        return m_client;
	}

	/// <summary>
	/// 清除所有的request
	/// </summary>
	public void  ClearAllRequest()
	{
        // Each pending download gets its abort flag set and leaves the list. A download that is
        // reading notices the flag only after its next chunk arrives; it then closes its stream
        // and reports -1.
        lock( m_requestList )
        {
            foreach( RequestState state in m_requestList )
            {
                state.abort = true;

                Helper.Log( "abort " + state.url );
            }
            m_requestList.Clear();
        }
	}

	/// <summary>
    /// 每帧轮询,显示这一帧中收到消息
    /// </summary>
	public void Update()
    {
        // The lock is held for the whole pass. HttCallBack calls on pool threads therefore wait
        // until delivery ends, and handlers run on this thread while the lock is held.
        lock( m_lockObj )
        {
            //遍历消息
            Dictionary<string,Message>.Enumerator enu = m_notityList.GetEnumerator();
            enu.MoveNext();

            // Every key goes into m_removeList, with or without a handler, so an unclaimed reply
            // is lost after one frame. Example: with replies for a and b and a handler only for a,
            // a's handler runs and both entries are removed.
            int count = 0;
            while( count < m_notityList.Count )
            {
                string uri      = enu.Current.Key;
                Message result  = enu.Current.Value;

                //判断消息是否已经注册过了
                if( m_registerList.ContainsKey( uri ) )
                {
                    //弹出事件
                    MessageEvent evt = null;
                    m_registerList.TryGetValue( uri, out evt );
                    // Handlers are one-shot: the registration is removed before the handler runs, so
                    // one it makes again for its next request to the same url stays.
                    m_registerList.Remove( uri );
                    evt.Invoke( result );                   
                }

                //放入清除队列中
                m_removeList.Add( uri );

                count++;
                enu.MoveNext();
            }

            //清除消息
            for( int i = m_removeList.Count - 1; i >= 0; i-- )
            {
                if( m_notityList.ContainsKey(m_removeList[i]) )
                {
                    m_notityList.Remove( m_removeList[i] );
                }
            }
            m_removeList.Clear();           
        }
    }

    /// <summary>
    /// 注册网络消息
    /// </summary>
	public void RegisterEvent( string url, MessageEvent evt )
    {
        // The first registration wins. A second RegisterEvent for the same url is ignored until
        // the first one is delivered or unregistered.
        lock( m_lockObj )
        {
            //判断是否已经存在
            if( m_registerList.ContainsKey( url ) )
            {
                return;
            }

            //调用消息
            m_registerList.Add( url , evt );
        }
    }

    public void UnRegisterEvent( string url )
    {
        lock( m_lockObj )
        {
            // The failure paths call this so that a request that will never reply does not leave
            // its handler registered.
            if( m_registerList.ContainsKey( url ) )
            {
                m_registerList.Remove( url );
            }
        }
    }


	/// <summary>
	/// 对Get/Post请求结果进行处理
	/// </summary>
	public void HttCallBack( RequestState state )
    {
        // This runs on a thread-pool thread. Destroy aborts the request, closes the streams and
        // clears the callbacks only after the results are copied into the Message, so the state is
        // finished once this returns.
        lock( m_lockObj )
        {
            Message result      = new Message();
            result.b_result     = state.byteContent;
            result.s_result     = state.result;
            result.url          = state.url;

            state.Destroy();
            state = null;

            // A later reply to the same url replaces one not yet delivered in this frame.
            m_notityList[result.url] = result;
        }
    }

    /// <summary>
	/// 提供异步连接服务器Get操作
	/// </summary>
	/// <param name="url">url.</param>
	public void AsyncHttpGet(string url)
	{
		try 
		{
			// The handler must be registered under exactly this url, because HttCallBack keys the
			// Message by state.url.
			HttpWebRequest request       = WebRequest.Create( url ) as HttpWebRequest;
			request.Method = "GET";
            request.UserAgent = m_UserAgent;
			request.ContentType = "application/x-www-form-urlencoded";
			request.CookieContainer = m_Cookie;

			RequestState state = new RequestState();
            state.callBack      = HttCallBack;
			state.url           = url;
			state.request       = request;

			
			IAsyncResult asynR = request.BeginGetResponse(HttpGetCallBack, state);
            // If the wait times out before the response, TimeoutCallback aborts the request, which
            // makes EndGetResponse throw a WebException in the callback. If the response comes
            // first, the handle is signalled and TimeoutCallback runs with timedOut false and does
            // nothing.
            ThreadPool.RegisterWaitForSingleObject(asynR.AsyncWaitHandle, new  WaitOrTimerCallback(TimeoutCallback), state, TIME_OUT, true);

		}
		catch(WebException ex)
		{

            // Only a WebException raised during setup lands here, and it removes the url's
            // handler.
            UnRegisterEvent(url);

			Debug.LogError("Get Request error ...");
		}
	}


	public void AsyncHttpGetFile(string url)
	{ 
		try
		{
            HttpWebRequest request = WebRequest.Create( url ) as HttpWebRequest;
			request.Method = "GET";
            request.UserAgent = m_UserAgent;
			request.ContentType = "application/x-www-form-urlencoded";
			request.CookieContainer = m_Cookie;

			RequestState state = new RequestState();
            state.request = request;
			state.callBack      = HttCallBack;
			state.url           = url;

			// This differs from AsyncHttpGet only in its callback, HttpGetFileCallBack, which
			// keeps the body as bytes.
			IAsyncResult asynR = request.BeginGetResponse(HttpGetFileCallBack, state);
            ThreadPool.RegisterWaitForSingleObject(asynR.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), state, TIME_OUT, true);
		}
		catch(WebException ex)
		{

            UnRegisterEvent(url);

			Debug.LogError("Get Request error ...");
		}
    }
	
	public delegate void uploadComplete(string message);

	/// <summary>
	/// Writes the body and waits for the response on the calling thread; callback receives the
	/// response text. Each form field comes first, then each file, each part preceded by
	/// boundarybytes, and boundaryBytesend closes the body.
	/// </summary>
	public void HttpUpLoad(string url, string[] files, NameValueCollection data, uploadComplete callback)
	{
		// The boundary is the current tick count in hex after a run of dashes; ticks of 255 would
		// give a suffix of "ff".
		string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");     
		
		// Every part starts with CRLF, "--", the boundary and CRLF, so the body begins with an
		// empty line. The end marker adds a trailing "--".
		byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
		byte[] boundaryBytesend = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
		
		HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
		wr.ContentType = "multipart/form-data; boundary=" + boundary;
		wr.Method = "POST";
		wr.KeepAlive = true;
		wr.CookieContainer = m_Cookie;
        wr.UserAgent = m_UserAgent;
		wr.Credentials = CredentialCache.DefaultCredentials;

		Stream rs = wr.GetRequestStream();    
		try 
		{  
			string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";    
			
			if (data != null)
			{
				foreach (string key in data.Keys)
				{
					rs.Write(boundarybytes, 0, boundarybytes.Length);   
					string formitem = string.Format(formdataTemplate, key, data[key]);
					byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
					rs.Write(formitembytes, 0, formitembytes.Length);   
				}
			}
			
			string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";    
			byte[] buffer = new byte[BUFFER_SIZE];   
			int bytesRead = 0;    
			for (int i = 0; i < files.Length; i++)
			{  
				rs.Write(boundarybytes, 0, boundarybytes.Length);
				// File parts are named file0, file1 and so on by index, and only the file name,
				// not its directory, is sent as filename.
				string header = string.Format(headerTemplate, "file" + i, Path.GetFileName(files[i]));
				byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
				rs.Write(headerbytes, 0, headerbytes.Length);
				FileStream fileStream = new FileStream(files[i], FileMode.Open, FileAccess.Read);     
				try 
				{      
					// The file is copied in BUFFER_SIZE chunks until Read returns 0.
					while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)    
					{           
						rs.Write(buffer, 0, bytesRead);         
					}  
				}  
				finally 
				{          
					
					if (fileStream != null)
						fileStream.Dispose();    
				}
			}
			
			rs.Write(boundaryBytesend, 0, boundaryBytesend.Length);
		}
		finally 
		{   
			if (rs != null)
				rs.Dispose();  
		}



		// The response is read only after the request stream is closed; GetResponse blocks until
		// it arrives.
		HttpWebResponse wresp = (HttpWebResponse)wr.GetResponse();    
		StreamReader reader = new StreamReader(wresp.GetResponseStream());    
		try 
		{  
			string result = reader.ReadToEnd();
			if (callback != null)
				callback(result);
		}
		finally 
		{
			if (reader != null)
				reader.Dispose();  
		}
	}

	public void AsyncHttpPost(string url, string postData)
	{
		try
		{
			// ContentLength is the number of UTF-8 bytes, not characters: "a=é" is 3 characters
			// but 4 bytes. The characters are decoded again and written by a StreamWriter, whose
			// default UTF-8 encoding without a BOM writes the same bytes.
			byte[] data = Encoding.GetEncoding("utf-8").GetBytes(postData);
			char[] cdata = Encoding.GetEncoding("utf-8").GetChars(data);

            HttpWebRequest request   = WebRequest.Create( url ) as HttpWebRequest;
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = data.Length;
			request.CookieContainer = m_Cookie;
            request.UserAgent = m_UserAgent;

			
			Stream stream = request.GetRequestStream();
			StreamWriter sw = new StreamWriter(stream);
			sw.Write(cdata);
			sw.Close();

			RequestState state  = new RequestState();
            state.request       = request;
			state.url           = string.Format("{0}?{1}",url,postData);
			state.callBack      = HttCallBack;
			
			IAsyncResult asynR = request.BeginGetResponse( HttpPostCallBack, state);
            ThreadPool.RegisterWaitForSingleObject(asynR.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), state, TIME_OUT, true);
		}
		catch(WebException ex)
		{           
            UnRegisterEvent( string.Format("{0}?{1}",url,postData) );

			Debug.LogError("Post Request error ..." + ex.ToString());
		}
	}
	
	//post的回调
	private void HttpPostCallBack( IAsyncResult asynR )
	{
        RequestState state  = asynR.AsyncState as RequestState;

		try
		{
			//request
			HttpWebRequest request       = state.request;

			//response
            HttpWebResponse response     = request.EndGetResponse(asynR) as HttpWebResponse;
            // The response's cookie list is replaced with the cookies the shared container now
            // holds for the response URI.
            response.Cookies = m_Cookie.GetCookies(response.ResponseUri);

            if (response.Cookies != null && response.Cookies.Count >= 2)
            {
                m_userName = new Cookie(response.Cookies[0].Name, response.Cookies[0].Value, response.Cookies[0].Path, response.Cookies[0].Domain);
                m_passWord = new Cookie(response.Cookies[1].Name, response.Cookies[1].Value, response.Cookies[1].Path, response.Cookies[1].Domain);
            }

			//stream
			Stream newStream             = response.GetResponseStream();
			StreamReader sr              = new StreamReader(newStream, Encoding.GetEncoding("utf-8"));

            state.result                = sr.ReadToEnd();
			
			sr.Close();
			newStream.Close();

            // callBack is HttCallBack, so the result is queued for the next Update on this pool
            // thread.
            state.callBack(state);
		}
		catch(WebException ex)
		{
            UnRegisterEvent(state.url);

			Helper.LogError( "HttpPostCallBack error ..." + ex.ToString() );
		}
    }

	//get的回调
	private void HttpGetCallBack( IAsyncResult asynR )
	{

        RequestState state  = asynR.AsyncState as RequestState;

		try
		{
			//request
            HttpWebRequest request       = state.request;

			//response
            HttpWebResponse response     = request.EndGetResponse(asynR) as HttpWebResponse;
			

            //返回数据
            using ( StreamReader sr = new StreamReader( response.GetResponseStream() ) ) 
            {
                state.result = sr.ReadToEnd();

                state.callBack(state);
            }
        }
		catch(WebException ex) 
		{

            UnRegisterEvent(state.url);

			Helper.LogError( "HttpGetCallBack error ..." );
		}
    }

	//get的返回
	private void HttpGetFileCallBack( IAsyncResult asynR )
	{

        RequestState state  = asynR.AsyncState as RequestState;

		try
		{
			//request
            HttpWebRequest request       = state.request;

			//response
            HttpWebResponse response     = request.EndGetResponse(asynR) as HttpWebResponse;
			

            //返回数据
            using ( StreamReader sr = new StreamReader( response.GetResponseStream() ) ) 
            {
                MemoryStream ms = new MemoryStream();

                int bytesize = 1024;
                byte[] buffer = new byte[bytesize];

                while( bytesize > 0 )
                {
                    // Bytes are read from BaseStream directly, so the reader's text decoding is
                    // bypassed. The loop stops when Read returns 0; that last write adds nothing.
                    bytesize = sr.BaseStream.Read(buffer, 0, 1024);
                    ms.Write(buffer, 0, bytesize);
                }

                ms.Flush();

                // A file get sets its text result to "success" and puts the data in byteContent.
                state.result =  "success";
                state.byteContent = ms.ToArray();

                ms.Close();

                //callBack
                state.callBack(state);
            }
        }
		catch(WebException ex) 
		{

            UnRegisterEvent(state.url);

			Helper.LogError( "HttpGetCallBack error ..." + ex.ToString() );
		}      
    }


    //请求数据
    public void requestDownFile( 
                                string url, 
                                int begin, 
                                int end,
                                OnResponseRead readCallback,
                                OnDownloadComplete completeCallback,
                                object info,
                                string md5 
                             )
    {
        // The state is created before the try so that the catch can remove it and report it.
        RequestState state = new RequestState();
        try
        {
             //设置请求
            HttpWebRequest request = WebRequest.Create( url ) as HttpWebRequest;

            //设置区间
            request.AddRange(begin, 1000000000);

            state.request           = request;
            state.url               = url;
            state.rangeBegin        = begin;
            state.rangeEnd          = end;
            state.readCallback      = readCallback;
            state.completeCallback  = completeCallback;
            state.info              = info;
            state.md5               = md5;

            //push
            lock( m_requestList )
            {
                // Listing the state lets ClearAllRequest abort it.
                m_requestList.Add( state );
            }

            //begin
            IAsyncResult asynR      = request.BeginGetResponse(DownFileRespCallBack,state);
            ThreadPool.RegisterWaitForSingleObject(asynR.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), state, TIME_OUT, true);
        }
        catch(WebException ex) 
        {
           
            Helper.LogError( "downFile Request error ..." );

            removeRquest( state );

            //note complete
            if( state.completeCallback != null )
            {
                // A failure to start is reported as size -1 with an empty md5.
                state.completeCallback( state, -1, string.Empty );
            }

            return;
        }
    }

    //请求回调
    private void DownFileRespCallBack( IAsyncResult asynR )
    {

        RequestState state = asynR.AsyncState as RequestState;

        try
        {
            //request
            HttpWebRequest request       = state.request;

            //response
            state.response               = request.EndGetResponse(asynR) as HttpWebResponse;

            // With request cleared, Destroy and TimeoutCallback no longer abort this transfer.
            state.request                = null;

            //query the content-length
            state.content_length         = Convert.ToInt32(state.response.Headers.Get("Content-Length"));

            //query the range
            string content_range         = state.response.Headers.Get("Content-Range");

            if( 
                !string.IsNullOrEmpty( content_range ) &&
                content_range.StartsWith("bytes") 
              )
            {
                // Parsing example: for "bytes 100-4195/10000", start is 5, middle is 9 and slash
                // is 14, which gives from "100", to "4195" and length "10000".
                int start           = content_range.IndexOf(' ');
                int middle          = content_range.IndexOf('-');
                int slash           = content_range.IndexOf('/');
                if (start >= 0 &&
                    middle >= 0 &&
                    slash >= 0
                    ) 
                {
                    //query the from
                    string range_from               = content_range.Substring(start + 1, middle - start - 1);
                    string range_to                 = content_range.Substring(middle + 1, slash - middle - 1);
                    string range_length             = content_range.Substring(slash + 1);
                    
                    //range
                    int from            = Convert.ToInt32(range_from);
                    int to              = Convert.ToInt32(range_to);
                    int length          = Convert.ToInt32(range_length);

                    //check to exceed size
                    if( from == 0 && to == 0 )
                    {
                        //重新发出请求
                        requestDownFile( state.url, 0, length, state.readCallback, state.completeCallback, state.info, state.md5 );

                    }
                    else
                    {
                        //数据返回
                        Stream stream       = state.response.GetResponseStream();
                        state.streamResponse= stream;

                        // Reading starts here, and the return skips the close below because the
                        // read chain now owns the response.
                        stream.BeginRead( state.bufferRead, 0, BUFFER_SIZE, DownFileReadCallBack, state );
                        return;
                    }
                }
            }          
            else if( state.completeCallback != null )
            {
                // A reply without a range (e.g. a plain 200) is not the asked range: failure.
                state.completeCallback( state, -1, string.Empty );
            }
        }
        catch( WebException ex )
        {
            // The state leaves the list here only if a response was already received.
            if (state.response != null) 
            {
                state.response.Close();

                removeRquest( state );
            }

            //note complete
            if( state.completeCallback != null )
            {
                state.completeCallback( state, -1, string.Empty );
            }

            return;
        }

        // Reached when there is no usable Content-Range (reported above) or after a re-request, so
        // this response is closed and the state leaves the list.
        if( state.response != null )
        {
            state.response.Close();
            removeRquest( state );
        }
    }

    private void DownFileReadCallBack( IAsyncResult asynR )
    {
        RequestState state = asynR.AsyncState as RequestState;
        try
        {
            //数据流读取
            Stream s                    = state.streamResponse;

            //读取数据
            int read                     = s.EndRead(asynR);
            
            if ( read > 0 )
            {
                //如果设置了读取回调的话，就调用回调
                if( state.readCallback != null )
                {
                    //调用
                    state.readCallback( state, read );
                }
                else
                {
                   
                    //小于矫正后的范围
                    if( read < BUFFER_SIZE )
                    {
                        //读取缓冲区
                        byte[] ReadBuffer = new byte[read];
                        //copy
                        Array.Copy( state.bufferRead, ReadBuffer, read );
                        //写入数据
                        state.requestData.AddRange( ReadBuffer );                       
                    }
                    else
                    {
                        state.requestData.AddRange( state.bufferRead );
                    }
                }           
               
                // The abort flag is checked once per chunk, after the chunk has been handled.
                if( !state.abort )
                {
                    //继续读取
                    s.BeginRead( state.bufferRead, 0, BUFFER_SIZE, DownFileReadCallBack, state );

                    return;
                }
                else
                {
                   s.Close();

                   removeRquest( state );

                   //note complete
                   if( state.completeCallback != null )
                   {
                       state.completeCallback( state, -1, string.Empty );
                   }

                   return;
                }
            }
            else
            {

                removeRquest( state );

                s.Close();

                //note complete
                if( state.completeCallback != null )
                {
                    // At end of stream the size is the number of bytes gathered and the md5 is the
                    // value passed to requestDownFile. With a readCallback the size is 0, because
                    // requestData stays empty.
                    state.completeCallback( state, state.requestData.Count, state.md5 );
                }
            }
        }
        catch( Exception ex)
        {
            Helper.LogError( "DownFileReadCallBack error ..." + ex.ToString() );
            if ( state.response != null ) 
            {
                state.response.Close();

                removeRquest( state );
            }

            //note complete
            if( state.completeCallback != null )
            {
                // A read error reports -1, the same as a failed start.
                state.completeCallback( state, -1, string.Empty );
            }
            
            return;
        }

        // This runs after the end-of-stream branch and releases the response.
        state.response.Close();
        removeRquest( state );
    }

    /// <summary>
    /// Removing a state that is not in the list does nothing, so the several failure paths can each
    /// call this.
    /// </summary>
    public void removeRquest( RequestState state )
    {
        lock( m_requestList )
        {
            m_requestList.Remove( state );
        }
    }


    /// <summary>
    /// Carries one request through its asynchronous callbacks. Plain requests use result,
    /// byteContent and callBack; ranged downloads use the buffer, stream, range, callbacks and the
    /// abort flag.
    /// </summary>
    public class RequestState
    {
        public List<byte> requestData;

        public byte[] bufferRead;

        public HttpWebRequest request;

        public HttpWebResponse response;

        public Stream streamResponse;

        public string url;
        
        public int rangeBegin;

        public int rangeEnd;

        public OnResponseRead readCallback;

        public OnDownloadComplete completeCallback;

        public bool abort;

        public object info;

        public string md5;

        /********************同步返回结果*********************/
        public string result;

        public int resultLength;

        public byte[] byteContent;

        public int content_length;

        public OnComplete callBack;

        public RequestState()
        {
            // The buffer size matches the count passed to every BeginRead.
            bufferRead = new byte[BUFFER_SIZE];
            requestData = new List<byte>();
            request = null;
            streamResponse = null;
            abort = false;
            md5 = string.Empty;
        }

        /// <summary>
        /// Each resource is closed and then nulled, and the callbacks are cleared, so a second call
        /// finds nothing left to close.
        /// </summary>
        public void Destroy()
        {
            if( request != null )
            {
                request.Abort();
                request = null;
            }

            if( response != null )
            {
                response.Close();
                response = null;
            }

            if( streamResponse != null )
            {
                streamResponse.Close();
                streamResponse = null;
            }

            readCallback = null;

            completeCallback = null;

            callBack = null;
        }
    }

    /// <summary>
    /// MessageEvent handlers are called from Update on the thread that calls it, and each receives
    /// one reply.
    /// </summary>
    public delegate void MessageEvent( Message result );

    public delegate void OnComplete( RequestState state ); 

    public delegate void OnDownloadComplete( RequestState state, int size, string md5 ); 

    public delegate void OnResponseRead( RequestState state, int size );

    /// <summary>
    /// The thread pool calls this once per request, either on timeout or when the async handle is
    /// signalled, and only a timeout acts. It aborts a request that is still held and takes the
    /// state off the download list, which does nothing for plain requests.
    /// </summary>
    private void TimeoutCallback(object state, bool timedOut)
	{       
		if (timedOut) 
		{
            Helper.LogWarning("timeout call back");

            RequestState rs = state as RequestState;
			if (rs != null) 
			{
                if( rs.request != null )
                {
                    rs.request.Abort();
                }
                removeRquest( rs );
			}
		}
	}

    /// <summary>
    /// One delivered reply: s_result holds the text, b_result holds the bytes from a file get, and
    /// url is the key it was delivered under.
    /// </summary>
    public class Message
    {
        public string s_result;

        //主要用在文件请求
        public byte[] b_result;

        public string url;
    }
}

/*
 * Discovers remote devices on the local IPv4 subnet over UDP and sends them button and slider
 * commands. Client is a lazily created singleton that owns a sending socket and a background
 * listener thread. The listener queues replies starting with "quanxi" in a shared list and raises
 * hasNews, which UI_Remote.Update drains on the main thread under the same lock. A search sends a
 * probe to host numbers 100 through 210 of the local subnet, one per timer tick, while the view
 * tracks progress through m_ipNumber. Selecting a device stores its address in both classes and in
 * PlayerPrefs, so the next launch probes it again and reconnects when it replies.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System;

/// <summary>
/// Network side of the remote; UI_Remote reads and writes its public fields directly.
/// </summary>
class Client
{
    private static Client instance = null;
    System.Threading.Thread listenerThread;
    System.Threading.Thread m_tBreadcast;
    /// <summary>
    /// Replies are received on this port, while probes and commands go out to m_myport.
    /// </summary>
    int listenPort = 7789;

    System.Net.Sockets.Socket sock;
    public IPAddress MyIPAddress;

    public List<string> replies = new List<string>();
    System.Net.Sockets.UdpClient listener;
    
    public bool hasNews = false;
    public IPAddress ipaddress;

    string m_username = string.Empty;

    /// <summary>
    /// Starts above 210, so before any search the scan counts as finished.
    /// </summary>
    public int m_ipNumber = 500;

    string m_breadcastMSG = string.Empty;
    string m_ipstr;
    public bool m_BreadcastStart = false;
    public int m_myport = 7788;

    /// <summary>
    /// A value above zero is appended once to the next command and then reset to -1.
    /// </summary>
    public int m_qhType = -1;


    public static Client Instance() {
        if (instance == null) {
            instance = new Client();
        }
        return instance;
    }

    /// <summary>
    /// Returns early once a socket exists, so repeated calls keep a single socket and listener
    /// thread.
    /// </summary>
    public void OpenUDPSocket()
    {
        if (sock != null) return;
        GetIPAddress();
        sock = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);   
        sock.EnableBroadcast = true;
      
        listenerThread = new System.Threading.Thread(ListenThread);
        listenerThread.IsBackground = true;
        listenerThread.Start();
    }

    public void GetIPAddress() {
        //获取当前ip
        IPAddress[] ipArray;
        ipArray = Dns.GetHostAddresses(Dns.GetHostName());
        // Prefers a non-loopback IPv4 address, falls back to any IPv4 address, then to the first
        // address of any family.
        MyIPAddress = Array.Find(ipArray, ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
            ?? Array.Find(ipArray, ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? ipArray[0];
        string myIp = MyIPAddress.ToString();
        m_ipstr = myIp.Substring(0, myIp.LastIndexOf(".") + 1);

        // The user name goes into every probe and command; "xxx" is used when none has been saved.
        m_username = PlayerPrefs.GetString("username", "xxx");
    }

    private void ListenThread()
    {
        // appQuit closes this client, which makes the blocking Receive below throw and ends the
        // loop.
        listener = new System.Net.Sockets.UdpClient(listenPort);
        IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, listenPort);
        while (true) {
            byte[] received;
            try
            {
                received = listener.Receive(ref groupEP);
            }
            catch (Exception)
            {
                break; // appQuit closed the listener (Unity's runtime aborted this thread instead)
            }
            // Bytes are decoded as ASCII, so non-ASCII characters in a reply do not survive.
            String info = System.Text.Encoding.ASCII.GetString(received, 0, received.Length);

            if (info.Length <= 0)
            {
                break;
            }
            // Only replies starting with "quanxi" are queued; hasNews is raised after the add,
            // outside the lock.
            if (info.StartsWith("quanxi"))
            {
                lock (replies) replies.Add(info);
                hasNews = true;
            }
        }
    }
    #region 搜索wifi
    public void InitNet()
    {
        GetIPAddress();


        // Probe text is "quanxi:<own IP>:<user name>".
        m_breadcastMSG = string.Format("quanxi:{0}:{1}", MyIPAddress.ToString(), m_username);
        // Reset to the first host number of the scan; the view derives its percentage from this
        // counter.
        m_ipNumber = 100;
        m_BreadcastStart = true;
        // Fires StartBreadcast repeatedly every 0.015 s until it unregisters itself.
        ServerTime.Instance().RegisterTriggerTime(0.015f, true, StartBreadcast);
    }

    void StartBreadcast() {

        // Stops when there is no socket, when the counter passes 210 or when the scan is switched
        // off; .100 through .210 is 111 probes, about 1.7 s at the trigger interval.
        if ((sock == null) || m_ipNumber > 210 || !m_BreadcastStart)
        {
            ServerTime.Instance().UnRegisterTriggerTime(StartBreadcast);
            return;
        }
        Send(IPAddress.Parse(m_ipstr + m_ipNumber), m_myport, m_breadcastMSG);
        m_ipNumber++;
    }

    public void Send(IPAddress ip, int port, string msg)
    {

        IPEndPoint endPoint = new IPEndPoint(ip, m_myport);
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(msg);
        sock.SendTo(bytes, endPoint);
    }
    #endregion


    public void SendMessage(String msg) {
        // Does nothing until a device address has been set.
        if (ipaddress == null)
        {
            return;
        }
        IPEndPoint endPoint = new IPEndPoint(ipaddress, m_myport);
        string qihuan = string.Empty;
        if (m_qhType > 0)
        {
            qihuan = string.Format(":{0}", m_qhType);
            m_qhType = -1;
        }

        // Layout is user:msg:angle:direction plus the optional extra field; e.g. user "a", message
        // "3", angle 45, direction 1 and m_qhType 2 give "a:3:45:1:2".
        string packet = string.Format("{0}:{1}:{2}:{3}{4}", m_username, msg,Config.m_angle,Config.m_direction, qihuan);
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(packet);

        sock.SendTo(bytes, endPoint);
    }

    /// <summary>
    /// Interrupts the listener, closes both sockets and clears the references so OpenUDPSocket can
    /// open them anew; any exception here is swallowed.
    /// </summary>
    public void appQuit()
    {
        try
        {
            if (listenerThread != null)
            {
                listenerThread.Interrupt(); // .NET has no Thread.Abort (it throws before the listener is closed)
            }
            if (listener != null)
            {
                listener.Close();
            }
            listenerThread = null;
            listener = null;
            if (sock != null)
            {
                sock.Close();
                sock = null;
            }
        }
        catch (Exception ex)
        { 
          
        }

    }
}

/// <summary>
/// View that lists discovered devices, connects to one, and turns button presses and slider moves
/// into commands through Client.
/// </summary>
public class UI_Remote : MonoBehaviour {

    public GameObject m_mainView;
    public UI_Researching m_research;
    private List<string> list = new List<string>();
    List<Transform> tran_list = new List<Transform>();

    Transform m_shezhTran;

    UILabel m_title, m_deviceDesc, m_serviceNum;

    Transform m_template;
   
    UIGrid grid;
    UIScrollView scrollview;

    Transform m_selectTran;

    /// <summary>
    /// Seconds since the last command; starts at 1 and grows in Update, and both ClickButton and
    /// OnSliderChange reset it to throttle sends.
    /// </summary>
    float m_timeCount = 1f;

    /// <summary>
    /// Address of the selected device as seen by this view, kept alongside Client.ipaddress.
    /// </summary>
    IPAddress ipaddress = null;

    Transform m_hint_tran;

    UISlider m_slider;

    GameObject m_clone_hint;

    /// <summary>
    /// Maps button names "0" to "7" to their localized hint texts.
    /// </summary>
    Dictionary<string, string> m_hint = new Dictionary<string, string>();

    bool m_autoConnect = true;
    /// <summary>
    /// Address restored from PlayerPrefs; Update selects it automatically once that device answers.
    /// </summary>
    string m_lastAddress = string.Empty;

    public Transform m_circleTran;

    public Transform m_btntran;

    /// <summary>
    /// True while a search runs; it drives the progress text and keeps the ring animation
    /// repeating.
    /// </summary>
    bool m_isRearching = false;

    public UILabel m_searchHint, m_percentLab;


    public UISprite m_flag_sp;

    void Awake()
    {
        // Opening the socket here starts the listener before any probe is sent.
        Client.Instance().OpenUDPSocket();
        // Answers to ClickShezhi's network-type request arrive through this event.
        EventDispatcher.AddEventListener<bool>(Events.CommonEvent.NetType,ClickShezhiCallbak);
        m_hint_tran = transform.Find("hint/Label");
        m_template = transform.Find("shezhi/scroll/template");
        grid = transform.Find("shezhi/scroll/Grid").GetComponent<UIGrid>();
        scrollview = transform.Find("shezhi/scroll").GetComponent<UIScrollView>();
        m_shezhTran = transform.Find("shezhi");
        m_title = transform.Find("Title/name").GetComponent<UILabel>();
        m_title.text = Localization.Get("notconnect");
        m_deviceDesc = transform.Find("Title/desc").GetComponent<UILabel>();
        m_slider = transform.Find("Title/slider").GetComponent<UISlider>();

        m_serviceNum =                transform.Find("shezhi/center/num").GetComponent<UILabel>();



        // Saved as "ip:description" by ClickSwitch; only the part before the first colon is used
        // here.
        string ipAndName = PlayerPrefs.GetString("remote", string.Empty);
        if (ipAndName != string.Empty)
        {
            string[] ipAndN = ipAndName.Split(new String[] { ":" }, StringSplitOptions.None);
            if (ipAndN.Length > 1)
            {
                // On success the address lands in this view's ipaddress, but Client.ipaddress
                // stays null until Update sees the device in a reply.
                if (IPAddress.TryParse(ipAndN[0], out  ipaddress))
                {
                    m_lastAddress = ipAndN[0];
                    Client.Instance().GetIPAddress();
                    string msg = string.Format("quanxi:{0}", Client.Instance().MyIPAddress.ToString());
                    // Sends the short probe "quanxi:<own IP>" twice straight to the saved device,
                    // outside the subnet scan.
                    for (int i = 0; i < 2; i++)
                    {
                        Client.Instance().Send(ipaddress, Client.Instance().m_myport, msg);
                    }
                }
            }
        }
        // Fills keys "0" to "7"; showHint looks button names up here.
        for (int i = 0; i < 8; i++)
        {
            m_hint.Add(i.ToString() , Localization.Get("remote" + i));
        }

    }

    void AutoConnectSwitch()
    {
        m_autoConnect = false;
    }

    void OnEnable()
    {
        
    }

    public void OnApplicationQuit() {
        Client.Instance().appQuit();
    }

   
    /// <summary>
    /// Presses are ignored without a selected device, and at most one is sent per second; e.g. two
    /// taps 0.4 s apart send only the first.
    /// </summary>
    void ClickButton(GameObject button)
    {
        if (ipaddress == null)
        {
            return ;
        }
        if (m_timeCount > 1)
        {
            m_timeCount = 0f;
        }
        else
        {
            return;
        }
        string buttonName = button.name;

        // Buttons "4" and "5" form a pair: pressing one hides it and shows its sibling, and the
        // pressed name is still sent.
        if (buttonName == "4")
        {
            button.SetActive(false);
            button.transform.parent.Find("5").gameObject.SetActive(true);
        }
        else if (buttonName == "5")
        {
            button.SetActive(false);
            button.transform.parent.Find("4").gameObject.SetActive(true);
        }


        int number = 0;
        // The button name must be a key of m_hint, i.e. "0" to "7".
        showHint(button.name);
        // Only numeric names are sent as commands.
        if (int.TryParse(buttonName, out number))
        {
            Client.Instance().SendMessage(buttonName);
        }
    }

    /// <summary>
    /// The row's state sprite doubles as its state: "open" means connected, "close2" disconnected.
    /// </summary>
    void ClickSwitch(GameObject stateButton)
    {
        UISprite img = stateButton.transform.GetComponent<UISprite>();
        if (img.spriteName == "open")
        {
            PromptManager.Instance().AddPrompt("遥控已断开!");
            m_flag_sp.spriteName = "y_break";
            // Disconnecting clears the address in both classes; the saved PlayerPrefs entry is
            // kept.
            ipaddress = null;
            m_deviceDesc.text = string.Empty;
            Client.Instance().ipaddress = ipaddress;
            m_title.text = Localization.Get("notconnect");
            m_searchHint.text = m_title.text;
            img.spriteName = "close2";
        }
        else if (img.spriteName == "close2")
        {
            // Device rows are named by their IP address in Update, so the parent's name parses as
            // the device address.
            if (IPAddress.TryParse(stateButton.transform.parent.name, out ipaddress))
            {
                m_flag_sp.spriteName = "y_link";
            PromptManager.Instance().AddPrompt("遥控已连接!");
                Client.Instance().ipaddress = ipaddress;
                // Only one row stays marked: the previously selected one is reset before this one
                // is marked open.
                if (m_selectTran != null)
                {
                    m_selectTran.Find("state").GetComponent<UISprite>().spriteName = "close2";
                }
                string strDesc = stateButton.transform.parent.Find("label").GetComponent<UILabel>().text;
                m_deviceDesc.text = strDesc;
                // Stored as "ip:description", the format Awake splits on the next launch.
                PlayerPrefs.SetString("remote", ipaddress.ToString() + ":" + strDesc);
                img.spriteName = "open";
                m_selectTran = stateButton.transform.parent;
                m_title.text = Localization.Get("isconnect");
                m_searchHint.text = m_title.text;
            }
        }
    }

    void ClickShezhi() {
        //判断是否连接wifi
        GameSDK.GameApplication.Initialize().RequestNetType();
    }

    void ClickShezhiCallbak(bool isWifi)
    {
        if (isWifi)
        {
            // A new ring starts only while a scan is running and no ring clone named "circle" is
            // alive, so reopening the panel does not stack animations.
            if (Client.Instance().m_ipNumber < 210 &&  m_circleTran.parent.Find("circle") == null)
            {
                playAnimout();
            }

            m_shezhTran.gameObject.SetActive(true);
            // Repositioning after activation lays out rows added while the panel was hidden.
            grid.Reposition();
            scrollview.ResetPosition();
        }
        else
        {
            PromptManager.Instance().AddPrompt(Localization.Get("PleaseConnect WIFI"));
        }
    }

    void Update()
    {
        m_timeCount += Time.deltaTime;

        // The lock covers the whole drain, so the listener waits on its next add until processing
        // ends.
        lock (Client.Instance().replies) // the listen thread adds replies to it
        if (Client.Instance().hasNews)
        {
            List<string> replies = Client.Instance().replies;
            // Walking backwards lets RemoveAt drop the current reply without skipping the next
            // one.
            for (int i = replies.Count - 1; i >= 0; i--)
            {
                
                string[] parts = replies[i].Split(new string[] { "+" }, StringSplitOptions.None);
                if (parts.Length < 3)
                {
                    replies.RemoveAt(i);
                    continue;
                }
                // A device seen before is only re-enabled, so repeated replies never create
                // duplicate rows.
                if (grid.transform.Find(parts[1])!= null)
                {
                    grid.transform.Find(parts[1]).gameObject.SetActive(true);
                    replies.RemoveAt(i);
                    continue;
                }
                // New rows are clones of the template, named by address so ClickSwitch and the
                // reconnect below can find them.
                Transform newDevice = GameObject.Instantiate(m_template);
                newDevice.parent = grid.transform;
                newDevice.gameObject.SetActive(true);
                newDevice.localScale = Vector3.one;
                newDevice.Find("label").GetComponent<UILabel>().text = parts[2];
                newDevice.name = parts[1];
                replies.RemoveAt(i);
                tran_list.Add(newDevice);
            }

            // With no device selected, the saved address is selected as soon as its row appears,
            // without sending anything.
            if (Client.Instance().ipaddress == null && m_lastAddress != string.Empty )
            {
                Transform tran_last = grid.transform.Find(m_lastAddress);
                if (tran_last != null)
                {
                    // TryParse writes straight into Client.ipaddress, and the view's field is then
                    // copied from it so both agree.
                    if (IPAddress.TryParse(m_lastAddress, out Client.Instance().ipaddress))
                    {
                        ipaddress = Client.Instance().ipaddress;
                        m_selectTran = tran_last;
                        m_deviceDesc.text = tran_last.Find("label").GetComponent<UILabel>().text;
                        m_title.text = Localization.Get("isconnect");
                        m_searchHint.text = m_title.text;
                        UISprite img_state = tran_last.Find("state").GetComponent<UISprite>();
                        img_state.spriteName = "open";
                        m_flag_sp.spriteName = "y_link";
                    }
                }
            }
            // The count covers only active rows, including ones re-enabled by later replies.
            int count = 0;
            for (int i = 0; i < grid.transform.childCount; i++)
            {
                if (grid.transform.GetChild(i).gameObject.activeSelf)
                {
                    count++;
                }
            }
            m_serviceNum.text = string.Format(Localization.Get("DeviceNum"), count);
            // Every queued reply has been handled by now; clearing under the lock leaves the list
            // empty for the listener.
            Client.Instance().replies.Clear();
            grid.Reposition();
            scrollview.ResetPosition();

            Client.Instance().hasNews = false;
        }


        if (m_isRearching)
        {
            // m_ipNumber climbs from 100 and ends at 211 during a scan.
            int ipNumber =Client.Instance().m_ipNumber;
            // Once the scan is over the search button comes back, the progress text clears and the
            // hint reports connection state; returning here also skips the back-key check for that
            // frame.
            if (ipNumber  >= 210 )
            {
                m_btntran.gameObject.SetActive(true);
                m_isRearching = false;
                m_percentLab.text = string.Empty;
                if (Client.Instance().ipaddress != null)
                {
                    m_searchHint.text = Localization.Get("isconnect");
                }
                else
                {
                   m_searchHint.text = Localization.Get("notconnect");
                }
                return ;
            }
            // Integer percentage over the 110-step range, e.g. host number 155 gives (55 * 100) /
            // 110 = 50%.
            m_percentLab.text = string.Format("{0}%",((ipNumber - 100) * 100) / 110);
        }
        // On Android the back key first closes the device panel and only then leaves the view.
        if ((Application.platform == RuntimePlatform.Android) && Input.GetKeyDown(KeyCode.Escape))
        {
            if (m_shezhTran.gameObject.activeSelf)
            {
                m_shezhTran.gameObject.SetActive(false);
                return;
            }
            Back();
        }
    }

    void CloseShezhi() {
        m_shezhTran.gameObject.SetActive(false);
    }

    /// <summary>
    /// Disabling the view also hides the device panel, so it starts closed next time.
    /// </summary>
    void OnDisable() {
        CloseShezhi();
    }

    void Back()
    {
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainView);
    }

    private void HiddenView()
    {
        gameObject.SetActive(false);
    }

    private void ShowView()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Spawns a floating hint for a button: a clone of the hint label rises 150 units into place
    /// while fading out over one second, then is destroyed.
    /// </summary>
    private void showHint(string buttonName) {
        Transform newLabel = GameObject.Instantiate(m_hint_tran);
        newLabel.parent = m_hint_tran.parent;
        newLabel.localScale = Vector3.one;
        newLabel.localPosition = Vector3.zero;
        newLabel.gameObject.SetActive(true);
        m_clone_hint = newLabel.gameObject;

        newLabel.GetComponent<UILabel>().text = m_hint[buttonName];



        // Tweens carried over from the template are removed so fresh ones start from known values.
        TweenAlpha alpha = newLabel.GetComponent<TweenAlpha>() ;
        if (alpha != null)
        {
            Destroy(alpha);
        }
        alpha = newLabel.gameObject.AddComponent<TweenAlpha>();
        alpha.from = 1;
        alpha.to = 0;
        alpha.duration = 1;


        TweenPosition position = newLabel.GetComponent<TweenPosition>();
        if (alpha != null)
        {
            Destroy(position);
        }
        position = newLabel.gameObject.AddComponent<TweenPosition>();
        // From is computed after localPosition was zeroed, so the label travels from (0, -150, 0)
        // to the center.
        position.from = newLabel.localPosition - new Vector3(0, 150, 0);
        position.to = newLabel.localPosition;
        position.duration = 1;

        alpha.PlayForward();
        position.PlayForward();
        // Destruction is timed to the tween length instead of a finished callback.
        Destroy(newLabel.gameObject, 1f);
    }


    //播放loading动画
    private void playAnimout() {
        //下一层级
        Transform newCircle = GameObject.Instantiate(m_circleTran);
        // The clone is named "circle" so ClickShezhiCallbak can tell whether a ring is already
        // running.
        newCircle.name = "circle";
        newCircle.parent = m_circleTran.parent;
        newCircle.localScale = Vector3.one;
        newCircle.localPosition = Vector3.zero;
        newCircle.gameObject.SetActive(true);

        TweenAlpha alpha = newCircle.GetComponent<TweenAlpha>();
        if (alpha != null)
        {
            Destroy(alpha);
        }
        alpha = newCircle.gameObject.AddComponent<TweenAlpha>();
        alpha.from = 1;
        alpha.to = 0;
        alpha.duration = 1.2f;


        TweenScale scale = newCircle.GetComponent<TweenScale>();
        if (alpha != null)
        {
            Destroy(scale);
        }
        scale = newCircle.gameObject.AddComponent<TweenScale>();
        // Rings grow from 0.7 to full size in 1 s but fade over 1.2 s, so each ring outlives its
        // scale tween by 0.2 s.
        scale.from = new Vector3(0.7f, 0.7f, 0.7f);
        scale.to = Vector3.one;
        scale.duration = 1;

        alpha.PlayForward();
        scale.PlayForward();
        Destroy(newCircle.gameObject, 1.2f);
            // When the scale ends, the next ring starts if the search is still running, so rings
            // overlap briefly and the chain ends by itself once m_isRearching turns false.
            scale.AddOnFinished(() =>
        {
            if (m_isRearching)
            {
                playAnimout();
            }

        });
    }
    //搜索
    void Search(GameObject button) {
        // Hides the search button until Update sees the scan end.
        button.SetActive(false);
        Client.Instance().m_BreadcastStart = true;
        m_searchHint.text = Localization.Get("RemoteReseatching");
        Client.Instance().InitNet();
        // The ring starts before m_isRearching is set; its first repeat check comes a second
        // later, when the flag is already true.
        playAnimout();
        m_isRearching = true;
    }


    /// <summary>
    /// Shares m_timeCount with ClickButton but throttles at 0.1 s, so a slider move also delays the
    /// next button press by up to a second.
    /// </summary>
    public void OnSliderChange() {
        if (m_timeCount > 0.1f)
        {
            m_timeCount = 0f;
        }
        else
        {
            return;
        }
        // Slider values 0 to 1 map to 0 to 2; e.g. 0.5 sends "scale1".
        Client.Instance().SendMessage("scale" + m_slider.value * 2);
    }

}

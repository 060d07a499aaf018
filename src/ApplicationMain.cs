using UnityEngine;
using System.Net;
using UnityEngine.SceneManagement;

/// <summary>
/// The app's lasting manager on the object named "ApplicationMain": holds the login flag, hosts
/// coroutines that must outlive a screen, and pumps the main-thread queues of HttpClient,
/// FileDownManager and ServerTime every frame. At start it reuses a saved session (see UI_Login).
/// </summary>
public class ApplicationMain : MonoBehaviour
{
    private static ApplicationMain m_manager;

    public bool m_islogin;

    public static ApplicationMain GetManager()
    {
        if (m_manager == null)
        {
            GameObject obj = GameObject.Find("ApplicationMain");
            if (obj != null)
            {
                m_manager = obj.GetComponent<ApplicationMain>();
            }
        }
        return m_manager;
    }

    void Awake()
    {
        // A scene built again (back to login) brings a second manager; the kept one stays.
        if (m_manager != null && m_manager != this)
        {
            enabled = false;
            Destroy(gameObject);
            return;
        }
        m_manager = this;
    }

    void Start()
    {
        // The two cookies UI_Login saved; logout blanks them, so then the login screen stays.
        Cookie userName = LoadCookie("1");
        Cookie passWord = LoadCookie("2");
        if (userName == null || passWord == null)
        {
            return;
        }
        HttpClient client = HttpClient.Instance();
        client.m_userName = userName;
        client.m_passWord = passWord;
        client.m_Cookie.Add(userName);
        client.m_Cookie.Add(passWord);

        // Goes on as UI_Login.LoginCallBack does on success.
        m_islogin = true;
        DontDestroyOnLoad(gameObject);
        SceneManager.LoadScene("UI_Main");
    }

    void Update()
    {
        HttpClient.Instance().Update();
        FileDownManager.Instance().Update();
        ServerTime.Instance().Update();
    }

    private Cookie LoadCookie(string index)
    {
        string name = PlayerPrefs.GetString("cookieName_" + index, string.Empty);
        string value = PlayerPrefs.GetString("cookieValue_" + index, string.Empty);
        string path = PlayerPrefs.GetString("cookiePath_" + index, string.Empty);
        string domain = PlayerPrefs.GetString("cookieDomain_" + index, string.Empty);
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(value) ||
            string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(domain))
        {
            return null;
        }
        return new Cookie(name, value, path, domain);
    }
}

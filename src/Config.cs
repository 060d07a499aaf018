/// <summary>
/// App-wide settings: the backend address, list paging and icon size, the hologram view settings
/// sent to the device, the network state and the version check's results.
/// </summary>
public static class Config
{
    public static string URL = "http://www.showroom.example";

    public static int pageSize = 10;

    public static int imageWidth = 120;
    public static int imageHight = 120;

    // Saved icons get this extension so the gallery does not list them.
    public static string iconExtension = "xht";

    // Hologram view angle ("360", "270", "180") and direction, as saved under QH_Angle / QH_Dir.
    public static string m_angle = "360";
    public static string m_direction = "0";

    public static bool m_NetReliable = true;
    public static string m_wifiName = string.Empty;

    // Filled by UI_Main.VersionCallBack.
    public static bool canUpdate = false;
    public static string mask = string.Empty;
    public static int nowVersion = 1;
    public static string updateURL = string.Empty;
}

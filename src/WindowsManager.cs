/*
 * Lazily creates one instance that measures the screen against a 640x960 design when it is
 * created. Windows use the inverted scale as their orthographic camera size, and GetBackSize sizes
 * a 1:2 background to cover the screen in those units.
 */
using UnityEngine;

public class WindowsManager
{
    private static WindowsManager m_winManager;
    public float m_screenScale = 1;//大小比例

    public static WindowsManager getManager()
    {
        if (m_winManager == null)
        {
            m_winManager = new WindowsManager();
            m_winManager.GetScreenScale();
        }
        return m_winManager;
    }

    public void GetScreenScale()
    {
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        Vector2 ScreenSize = new Vector2(screenWidth, screenHeight);
        Vector2 StandardSize = new Vector2(640, 960);
        float ratioWidth = ScreenSize.x / StandardSize.x;
        float ratioHeight = ScreenSize.y / StandardSize.y;

        // The larger ratio wins: 1080x1920 gives max(1.6875, 2) = 2, stored as 0.5.
        m_screenScale = Mathf.Max(ratioWidth, ratioHeight);
        // Wider screens count as 1536 wide: 2048x1536 gives max(3.2, 1.6) × 0.75 = 2.4, stored as
        // 1/2.4.
        if (Screen.width > 1536)
        {
            m_screenScale *= 1536f / Screen.width;
        }

        m_screenScale = 1 / m_screenScale;
    }

    //获取背景大小
    public Vector2 GetBackSize()
    {
        Vector2 backRate = GetBackRate();
        // Pixels to the 640x960 units of the adapted UI camera: m_screenScale is stored inverted, so
        // 1080x1920 gives 1080x2160 × 0.5 = 540x1080.
        return backRate * m_screenScale;
    }
    //获取规格
    private Vector2 GetBackRate()
    {
        // Scales 512x1024 until it covers the screen: 1080x1920 gives max(2.109, 1.875), which is
        // 1080x2160.
        float widthRatio = Screen.width / 512.0f;
        float heightRatio = Screen.height / 1024.0f;
        float ratio = Mathf.Max(widthRatio, heightRatio);
        float visionWidth = ratio * 512.0f;
        float visionHeight = ratio * 1024.0f;
        return new Vector2(visionWidth, visionHeight);
    }
}

/// <summary>
/// Depth bands of windows: WindowsBase.WinDepth is the band's value plus the window's offset.
/// </summary>
public enum WindowsLayer
{
    Normal = 100,
    Dialog = 200,
    Prompt = 300
}

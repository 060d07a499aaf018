/// <summary>
/// Layer numbers of the scenes' cameras: the hologram/AR views and the model viewer.
/// </summary>
public static class LAYER
{
    public const int AR = 8;
    public const int ModelShow = 9;
}

namespace GameSDK
{
    /// <summary>
    /// Screen orientations for GameApplication.RotateScreen: 0 landscape (VR views), 1 the phone's
    /// portrait.
    /// </summary>
    public enum RotateScreenType
    {
        LANDSCAPE = 0,
        PHONE = 1
    }
}

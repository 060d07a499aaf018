namespace Events
{
    /// <summary>
    /// Names of the events sent through EventDispatcher.
    /// </summary>
    public static class CommonEvent
    {
        // bool: the network reported by the phone is wifi.
        public const string NetType = "NetType";
    }
}

/// <summary>
/// Hologram show kinds a dragged item sends to the device (Client.m_qhType; values above 0 are sent).
/// </summary>
public enum QHType
{
    None = 0,
    QH360 = 1,
    QH270 = 2,
    QH180 = 3
}

using CYDAVIK_Json;

/// <summary>
/// Carries the chosen model, effect, music and remark from one scene to the next.
/// </summary>
public class SwitchSceneManager
{
    private static SwitchSceneManager m_manager;

    public CYDAVIK_ModelData m_localModelData;
    public CYDAVIK_Component m_localEffect;
    public CYDAVIK_Component m_localAudio;
    public string m_remark = string.Empty;

    public static SwitchSceneManager Instance()
    {
        if (m_manager == null)
        {
            m_manager = new SwitchSceneManager();
        }
        return m_manager;
    }
}

using UnityEngine;

public class VR_Test : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// These pointer handlers do nothing when called.
    /// </summary>
    public void PointEnter()
    {
    }

    public void PointExit()
    {
    }

    public void PonitClick()
    {
    }
}

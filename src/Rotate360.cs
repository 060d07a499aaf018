/*
 * Spins the object about its local up axis at angle degrees per second.
 */
using UnityEngine;

public class Rotate360 : MonoBehaviour
{
    public float angle = 60f;
	void Update ()
    {
        transform.Rotate(Vector3.up, angle*Time.deltaTime);
    }
}

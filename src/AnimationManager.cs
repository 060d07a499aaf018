using UnityEngine;

/// <summary>
/// Has no behaviour yet; the empty Start and Update do nothing.
/// </summary>
public class AnimationManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

/*
 * Eases a GameObject's position toward a target each frame with NGUI's spring interpolation, then
 * snaps to the target and disables itself. Begin attaches or reuses the component, sets target and
 * strength, and re-enables it so Update runs again.
 */
using UnityEngine;

public class SpringMove : MonoBehaviour {

    Transform mTrans;

	// Use this for initialization
	void Start () {
        mTrans = transform;
	}
	
	// Update is called once per frame
	void Update () {
        AdvanceTowardsPosition();        
	}

    protected virtual void AdvanceTowardsPosition ()
	{
        float delta = RealTime.deltaTime;

        bool trigger = false;

        Vector3 currentPos = mTrans.position;
        Vector3 pos = NGUIMath.SpringLerp(mTrans.position, target, strength, delta);
          
        // A squared distance under 0.01 means within 0.1 units of the target. Disabling stops
        // Update, so motion ends until Begin re-enables the component.
        if ((pos - target).sqrMagnitude < 0.01f)
        {
            pos = target;
            enabled = false;
            trigger = true;
        }

        mTrans.position = pos;
	}

    public static SpringMove Begin(GameObject go, Vector3 pos, float strength){
        SpringMove comp = go.GetComponent<SpringMove>();
        if(comp == null)
        {
            comp = go.AddComponent<SpringMove>();
        }

        comp.target = pos;
        comp.strength = strength;
        comp.enabled = true;
        return comp;
    }

    public Vector3 target = Vector3.zero;

    public float strength = 10f;
}

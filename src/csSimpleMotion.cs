/*
 * Plays a bounce or a Z-axis swing while bOn is true, and eases the object back to the starting
 * pose captured in Start when bOn is false.
 */
using UnityEngine;

public class csSimpleMotion : MonoBehaviour
{
    public enum Motion
    {
		Jump,
		SwingZ
    }

    public Motion motion;
    public bool bOn = false;

    private Vector3     position;
    private Quaternion  rotation;

    private float       v;

	void Start ()
    {
        position = transform.localPosition;
        rotation = transform.localRotation;
	}

    public void DoIt(bool bOn)
    {
        this.bOn = bOn;
        v = 0f;
    }

	void FixedUpdate ()
    {
        if(bOn)
        switch(motion)
        {
        case Motion.Jump:
            Vector3 p = transform.localPosition;
            p.y += v*Time.deltaTime;
            v -= 9.8f*Time.deltaTime;

            // Below the rest height, the position is mirrored back up and the velocity is reversed
            // at half. A rebound of 1 or less is raised to 3, so from rest it keeps hopping.
            if(p.y <= position.y){
                p.y = position.y-p.y+position.y;
                v *= (-0.5f);
                if(v >= 0f && v <= 1f) v = 3f;
            }
            transform.localPosition = p;
            break;
            

        case Motion.SwingZ:
            v += 0.13f;
            // v advances a fixed 0.13 per physics step, so the cosine swing repeats about every 48
            // steps.
            transform.Rotate(0f,0f,Mathf.Cos(v)*1.52f);
            break;
        }
        else
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition,position,5f*Time.deltaTime);
            transform.localRotation = Quaternion.Lerp(transform.localRotation,rotation,5f*Time.deltaTime);
        }
	}
}

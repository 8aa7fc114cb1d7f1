/*
 * Sits on Target and adds this handle's rotation to Target's on each frame, then resets the handle
 * to identity, so only the turn made since the last frame is applied.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkAngle2 : MonoBehaviour
{
    public Transform Target;
    public Material Mat;
    public Material MatAct;


    void Update()
    {
        transform.position = Target.position;
        Target.rotation = transform.rotation * Target.rotation;
        transform.rotation = Quaternion.identity;
        
        if (transform.parent == null)
        {
            gameObject.GetComponent<Renderer>().material = Mat;
        }
        else
        {
            gameObject.GetComponent<Renderer>().material = MatAct;
        }

    }
}

/*
 * Copies this handle's world rotation onto a bone and then snaps the handle onto the bone's
 * position, so the handle can turn but not move away. Mat1 shows while it is parented.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkAngle : MonoBehaviour
{
    public Transform BoneTrans;

    public Material Mat0;
    public Material Mat1;


    void Start()
    {
    }

    void Update()
    {
        BoneTrans.eulerAngles = transform.eulerAngles;
        transform.position = BoneTrans.position;

        if (transform.parent == null)
        {
            gameObject.GetComponent<Renderer>().material = Mat0;
        }
        else
        {
            gameObject.GetComponent<Renderer>().material = Mat1;
        }
    }


}

/*
 * Docks this handle on Target at Offset and re-parents it to Target whenever it has no parent. Mat
 * shows while it sits on Target, and MatAct while it is parented elsewhere.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkEye : MonoBehaviour
{
    public Transform Target;
    public Vector3 Offset;

    public Material Mat;
    public Material MatAct;

    void Start()
    {
        transform.parent = Target;
        transform.localPosition = Offset;
        transform.localEulerAngles = Vector3.zero;
    }

    void Update()
    {
        if (transform.parent == Target)
        {
            gameObject.GetComponent<Renderer>().material = Mat;
        }
        else
        {
            gameObject.GetComponent<Renderer>().material = MatAct;
        }

        if (transform.parent == null)
        {
            transform.parent = Target;
        }
    }
}

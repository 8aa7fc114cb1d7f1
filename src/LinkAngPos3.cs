/*
 * Each frame places Target 0.1 units above this handle with the same world Euler angles. It uses
 * MatAct while the handle is parented and Mat otherwise.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkAngPos3 : MonoBehaviour
{
    public Transform Target;
    public Material Mat;
    public Material MatAct;


    void Update()
    {
        Target.position = transform.position + new Vector3(0.0f, 0.1f, 0.0f);
        Target.eulerAngles = transform.eulerAngles;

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

/*
 * Moves a body root along with this handle and turns each listed transform by the change in the
 * handle's Euler angles since the last frame, which is kept in Ang. Entering a trigger switches
 * the material to Mat1, and leaving one switches it back to Mat0.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkAngPos : MonoBehaviour
{
    public Transform BoneTrans;
    public Transform BodyTrans;
    public List<Transform> TransList = new List<Transform>();

    public Material Mat0;
    public Material Mat1;

    Vector3 Ang;

    void Start()
    {
        Ang = transform.eulerAngles;
    }

    void Update()
    {
        BodyTrans.position = transform.position;
        foreach (Transform trans in TransList)
        {
            trans.eulerAngles += transform.eulerAngles - Ang;
        }
        Ang = transform.eulerAngles;
    }

    private void OnTriggerExit(Collider other)
    {
        GetComponent<Renderer>().material = Mat0;
    }
    private void OnTriggerEnter(Collider other)
    {
        GetComponent<Renderer>().material = Mat1;
    }


}

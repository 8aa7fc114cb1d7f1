/*
 * Keeps Root 0.1 units above this handle every frame. It uses MatAct while the handle has a parent
 * and Mat while it has none.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkAngPos2 : MonoBehaviour
{
    public Transform Root;
    public Material Mat;
    public Material MatAct;

    public List<GameObject> ObjectList;


    void Update()
    {
        Root.position = transform.position + new Vector3(0.0f, 0.1f, 0.0f);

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

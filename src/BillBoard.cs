/*
 * Turns the object toward the main camera each frame; with diff set, it looks at the point
 * mirrored away from the camera instead.
 */
using UnityEngine;

public class BillBoard : MonoBehaviour
{
    public bool diff = true;

    // Update is called once per frame
    void Update()
    {
        Vector3 campos = Camera.main.transform.position;
        if (diff)
        {
            Vector3 posdiff = campos - transform.position;
            transform.LookAt(transform.position - posdiff);
        }
        else
        {
            transform.LookAt(campos);
        }
    }
}

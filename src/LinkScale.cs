using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkScale : MonoBehaviour
{
    public Transform Target;
    public Material Mat;
    public Material MatAct;
    public float Ratio = 1.0f;

    Vector3 Pos;

    void Start()
    {
        Pos = Target.position;
    }

    void Update()
    {
        // Moves the handle by however far Target moved, so the gap between them, and with it the
        // scale, only changes when the handle is dragged.
        transform.position += Target.position - Pos;
        Pos = Target.position;

        var val = Vector3.Distance(Target.position, transform.position);
        // The gap between them becomes the scale, with y and z multiplied by Ratio: a quad is
        // flat in z and a plane in y, so the other one of the two is the picture's height.
        Target.localScale = new Vector3(val, val * Ratio, val * Ratio);

        if(Target.parent != null)
        {
            // Divides by the root's world scale so a parented Target still ends up with the world
            // size the gap asks for.
            Target.localScale *= (1.0f / Target.root.lossyScale.x);
        }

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

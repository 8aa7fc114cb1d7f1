/*
 * Maps the handle's offset from its rest point on Target onto six expression blend shapes, one for
 * each direction along each local axis, each clamped to 0 to 1. The handle docks at Offset and
 * re-parents to Target when free.
 */
using UnityEngine;
using VRM;
using Valve.VR.InteractionSystem;

public class LinkShape : MonoBehaviour
{
    public VRMBlendShapeProxy Shape;
    public Transform Target;
    public Vector3 Offset;

    public Material Mat;
    public Material MatAct;

    Vector3 Pos;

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

        // The factor -3 makes the shape full after a third of a unit of movement. For example,
        // -0.1 in x gives Joy 0.3 and Angry 0.
        var Vect = (Target.InverseTransformPoint(transform.position) - Offset) * -3.0f;
        Shape.SetValue(BlendShapePreset.Joy, Mathf.Clamp(Vect.x, 0.0f, 1.0f));
        Shape.SetValue(BlendShapePreset.Angry, Mathf.Clamp(-Vect.x, 0.0f, 1.0f));
        Shape.SetValue(BlendShapePreset.Fun, Mathf.Clamp(Vect.y, 0.0f, 1.0f));
        Shape.SetValue(BlendShapePreset.Sorrow, Mathf.Clamp(-Vect.y, 0.0f, 1.0f));
        Shape.SetValue(BlendShapePreset.Blink, Mathf.Clamp(Vect.z, 0.0f, 1.0f));
        Shape.SetValue(BlendShapePreset.Blink_R, Mathf.Clamp(-Vect.z, 0.0f, 1.0f));

        if (transform.parent == null)
        {
            transform.parent = Target;
        }
    }
}

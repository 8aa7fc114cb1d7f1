/*
 * Bends the fingers of one avatar hand according to how far a handle is pulled up or down from its
 * rest spot on the hand. Start finds the hand and fifteen finger bones through Root's Animator,
 * then docks the handle on the hand. Update measures the handle's local height relative to the
 * hand and sets finger angles from it, using one pose for each direction. A handle that has no
 * parent is re-parented to the hand.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkHand : MonoBehaviour
{
    public bool Left;
    public Transform Target;

    public Material Mat;
    public Material MatAct;

    public GameObject Root;

    public Transform ThumbProximal;
    public Transform ThumbIntermediate;
    public Transform ThumbDistal;

    public Transform IndexProximal;
    public Transform IndexIntermediate;
    public Transform IndexDistal;

    public Transform MiddleProximal;
    public Transform MiddleIntermediate;
    public Transform MiddleDistal;

    public Transform RingProximal;
    public Transform RingIntermediate;
    public Transform RingDistal;

    public Transform LittleProximal;
    public Transform LittleIntermediate;
    public Transform LittleDistal;

    Vector3 Offset;

    void Start()
    {
        // The rest spot is 0.1 units along the hand's local x axis, negative for the left hand and
        // positive for the right.
        Offset = Left ? new Vector3(-0.1f, 0.0f, 0.0f) : new Vector3(0.1f, 0.0f, 0.0f);

        var ani = Root.GetComponent<Animator>();
        // HumanBodyBones lists the fifteen left finger bones and then the fifteen right ones in
        // the same order. Adding 15 therefore maps each left bone to the right one, for example
        // LeftThumbProximal to RightThumbProximal.
        int index = Left ? 0 : 15;
        Target = ani.GetBoneTransform(Left ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand);
        ThumbProximal = ani.GetBoneTransform(HumanBodyBones.LeftThumbProximal + index);
        ThumbIntermediate = ani.GetBoneTransform(HumanBodyBones.LeftThumbIntermediate + index);
        ThumbDistal = ani.GetBoneTransform(HumanBodyBones.LeftThumbDistal + index);
        IndexProximal = ani.GetBoneTransform(HumanBodyBones.LeftIndexProximal + index);
        IndexIntermediate = ani.GetBoneTransform(HumanBodyBones.LeftIndexIntermediate + index);
        IndexDistal = ani.GetBoneTransform(HumanBodyBones.LeftIndexDistal + index);
        MiddleProximal = ani.GetBoneTransform(HumanBodyBones.LeftMiddleProximal + index);
        MiddleIntermediate = ani.GetBoneTransform(HumanBodyBones.LeftMiddleIntermediate + index);
        MiddleDistal = ani.GetBoneTransform(HumanBodyBones.LeftMiddleDistal + index);
        RingProximal = ani.GetBoneTransform(HumanBodyBones.LeftRingProximal + index);
        RingIntermediate = ani.GetBoneTransform(HumanBodyBones.LeftRingIntermediate + index);
        RingDistal = ani.GetBoneTransform(HumanBodyBones.LeftRingDistal + index);
        LittleProximal = ani.GetBoneTransform(HumanBodyBones.LeftLittleProximal + index);
        LittleIntermediate = ani.GetBoneTransform(HumanBodyBones.LeftLittleIntermediate + index);
        LittleDistal = ani.GetBoneTransform(HumanBodyBones.LeftLittleDistal + index);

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

        // Subtracting Offset after converting means the docked rest point maps to zero, so the
        // fingers stay straight until the handle moves.
        var Vect = -(Target.InverseTransformPoint(transform.position) - Offset);
        // Example: with the handle 0.05 units below rest in local y, Vect.y is 0.05 and val is 15
        // degrees, which becomes -15 for the right hand.
        float val = Vect.y * 300.0f;
        val = Left ? val : -val;

        // When the handle is above rest, val is negated again. For example, Vect.y of -0.03 on the
        // left hand gives -9 and then 9. In this branch the index and middle proximals swing
        // sideways by a fifth and minus a seventh of val, while the ring and little fingers curl
        // by the full val.
        if (Vect.y < 0.0f)
        {
            val = -val;
            float val2 = val / 3.0f;
            // Taking the absolute value lets the thumb's x angle bend the same way in both
            // directions, while its y angle follows the sign.
            ThumbProximal.localEulerAngles = new Vector3(Mathf.Abs(val2), -val2, 0.0f);
            ThumbIntermediate.localEulerAngles = new Vector3(Mathf.Abs(val2), -val2, 0.0f);
            ThumbDistal.localEulerAngles = new Vector3(Mathf.Abs(val2), -val2, 0.0f);

            IndexProximal.localEulerAngles = new Vector3(0.0f, val / 5.0f, 0.0f);
            MiddleProximal.localEulerAngles = new Vector3(0.0f, -val / 7.0f, 0.0f);
            RingProximal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            RingIntermediate.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            RingDistal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            LittleProximal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            LittleIntermediate.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            LittleDistal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
        }
        else
        {
            float val2 = val / 3.0f;
            ThumbProximal.localEulerAngles = new Vector3(Mathf.Abs(val2), -val2, 0.0f);
            ThumbIntermediate.localEulerAngles = new Vector3(Mathf.Abs(val2), -val2, 0.0f);
            ThumbDistal.localEulerAngles = new Vector3(Mathf.Abs(val2), -val2, 0.0f);

            IndexProximal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            IndexIntermediate.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            IndexDistal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            MiddleProximal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            MiddleIntermediate.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            MiddleDistal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            RingProximal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            RingIntermediate.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            RingDistal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            LittleProximal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            LittleIntermediate.localEulerAngles = new Vector3(0.0f, 0.0f, val);
            LittleDistal.localEulerAngles = new Vector3(0.0f, 0.0f, val);
        }

        // Setting parent keeps the world position, so a released handle stays where it was let go
        // and the fingers hold that bend.
        if (transform.parent == null)
        {
            transform.parent = Target;
        }
    }
}

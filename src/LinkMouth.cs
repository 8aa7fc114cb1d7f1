/*
 * Drives one mouth vowel blend shape from a handle docked on Target. While the handle is held,
 * pressing one grab action while the other is down steps through the vowels and a rest slot.
 * Update sets only the chosen vowel from the handle's local height and zeroes the others. A free
 * handle is re-parented to Target.
 */
using System.Collections.Generic;
using UnityEngine;
using VRM;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class LinkMouth : MonoBehaviour
{
    [SerializeField]
    private SteamVR_ActionSet ActionSet = null;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionA = null;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionB = null;
    public VRMBlendShapeProxy Shape;
    public Transform Target;
    public Vector3 Offset;

    public Material Mat;
    public Material MatAct;

    Interactable interactable;
    List<BlendShapePreset> ShapeList;
    int index;

    void Start()
    {
        interactable = GetComponent<Interactable>();
        interactable.activateActionSetOnAttach = ActionSet;

        ShapeList = new List<BlendShapePreset>();
        ShapeList.Add(BlendShapePreset.A);
        ShapeList.Add(BlendShapePreset.I);
        ShapeList.Add(BlendShapePreset.U);
        ShapeList.Add(BlendShapePreset.E);
        ShapeList.Add(BlendShapePreset.O);
        // Starting at Count selects the rest slot, in which every vowel value is written as zero.
        index = ShapeList.Count;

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

        if (interactable.attachedToHand)
        {
            var source = interactable.attachedToHand.handType;
            if (GrabActionA.GetStateDown(source) && GrabActionB.GetState(source) ||
                GrabActionA.GetState(source) && GrabActionB.GetStateDown(source))
            {
                // The index cycles through six values: 0 to 4 pick A, I, U, E and O, 5 is the rest
                // slot, and 5 wraps back to 0.
                index = index < ShapeList.Count ? index + 1 : 0;
            }
        }

        // Example: a handle 0.1 units below rest gives Vect.y = 0.3. After clamping, the vowel is
        // fully open at a third of a unit below rest and zero at or above rest.
        var Vect = (Target.InverseTransformPoint(transform.position) - Offset) * -3.0f;
        foreach (var blend in ShapeList)
        {
            float val = 0.0f;
            if (index < ShapeList.Count)
            {
                val = blend == ShapeList[index] ? Mathf.Clamp(Vect.y, 0.0f, 1.0f) : 0.0f;
            }
            Shape.SetValue(blend, val);
        }

        if (transform.parent == null)
        {
            transform.parent = Target;
        }
    }
}

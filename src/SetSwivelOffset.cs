/*
 * Follows Target's position and feeds its own world y rotation into the swivel offset of the VRIK
 * leg named by Bone; other Bone values change nothing. It shows MatAct while parented, such as
 * when held, and Mat otherwise.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class SetSwivelOffset : MonoBehaviour
{
    ///<summary>=================================================</summary>

    public Transform Target;
    public Material Mat;
    public Material MatAct;
    public VRIK VRIK;
    public HumanBodyBones Bone;

    ///<summary>=================================================</summary>

    void Update()
    {
        transform.position = Target.position;

        if (this.transform.parent == null)
        {
            gameObject.GetComponent<Renderer>().material = Mat;
        }
        else
        {
            gameObject.GetComponent<Renderer>().material = MatAct;
        }

        if (Bone == HumanBodyBones.LeftLowerLeg)
        {
            // y is read in the 0 to 360 range, so a rotation of -30 degrees sets 330.
            VRIK.solver.leftLeg.swivelOffset = transform.eulerAngles.y;
        }

        if (Bone == HumanBodyBones.RightLowerLeg)
        {
            VRIK.solver.rightLeg.swivelOffset = transform.eulerAngles.y;
        }
    }
}

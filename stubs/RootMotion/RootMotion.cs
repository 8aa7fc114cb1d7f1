// Stand-in for the RootMotion plug-ins (FinalIK's VRIK and PuppetMaster's ragdoll tools): the settings the scripts set, with no IK solve and no ragdoll physics.
using System.Linq;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : MonoBehaviour
    {
        public IKSolverVR solver = new IKSolverVR();
    }

    [System.Serializable]
    public class IKSolverVR
    {
        public Spine spine = new Spine();
        public Arm leftArm = new Arm();
        public Arm rightArm = new Arm();
        public Leg leftLeg = new Leg();
        public Leg rightLeg = new Leg();

        [System.Serializable]
        public class Spine
        {
            public Transform headTarget;
        }

        [System.Serializable]
        public class Arm
        {
            public Transform target;
        }

        [System.Serializable]
        public class Leg
        {
            public Transform target;
            public float positionWeight;
            public float rotationWeight;
            public float swivelOffset;
        }
    }
}

namespace RootMotion.Dynamics
{
    public class BipedRagdollReferences
    {
        public Transform root;
        public Transform hips;
        public Transform spine;
        public Transform chest;
        public Transform head;
        public Transform leftUpperLeg;
        public Transform leftLowerLeg;
        public Transform leftFoot;
        public Transform rightUpperLeg;
        public Transform rightLowerLeg;
        public Transform rightFoot;
        public Transform leftUpperArm;
        public Transform leftLowerArm;
        public Transform leftHand;
        public Transform rightUpperArm;
        public Transform rightLowerArm;
        public Transform rightHand;

        public static BipedRagdollReferences FromAvatar(Animator animator) => new BipedRagdollReferences
        {
            root = animator.transform,
            hips = animator.GetBoneTransform(HumanBodyBones.Hips),
            spine = animator.GetBoneTransform(HumanBodyBones.Spine),
            chest = animator.GetBoneTransform(HumanBodyBones.Chest),
            head = animator.GetBoneTransform(HumanBodyBones.Head),
            leftUpperLeg = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg),
            leftLowerLeg = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg),
            leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot),
            rightUpperLeg = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg),
            rightLowerLeg = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg),
            rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot),
            leftUpperArm = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm),
            leftLowerArm = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm),
            leftHand = animator.GetBoneTransform(HumanBodyBones.LeftHand),
            rightUpperArm = animator.GetBoneTransform(HumanBodyBones.RightUpperArm),
            rightLowerArm = animator.GetBoneTransform(HumanBodyBones.RightLowerArm),
            rightHand = animator.GetBoneTransform(HumanBodyBones.RightHand),
        };

        public Transform[] GetRagdollTransforms() => new[]
        {
            hips, spine, chest, head, leftUpperLeg, leftLowerLeg, leftFoot, rightUpperLeg, rightLowerLeg, rightFoot,
            leftUpperArm, leftLowerArm, leftHand, rightUpperArm, rightLowerArm, rightHand,
        };
    }

    public static class BipedRagdollCreator
    {
        public struct Options
        {
            public static Options Default => new Options();
        }

        /// <summary>Gives each ragdoll bone a Rigidbody and a collider.</summary>
        public static void Create(BipedRagdollReferences r, Options options)
        {
            foreach (Transform bone in r.GetRagdollTransforms().Where(t => t != null))
            {
                bone.gameObject.AddComponent<Rigidbody>();
                bone.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
            }
        }
    }
}

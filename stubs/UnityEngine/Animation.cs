// Stand-in for Unity's animation components (UnityEngine): Animator with its humanoid bones, Animation and SkinnedMeshRenderer.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone,
    }

    public class Animator : Behaviour
    {
        internal Dictionary<HumanBodyBones, Transform> bones = new Dictionary<HumanBodyBones, Transform>();

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            bones.TryGetValue(humanBoneId, out Transform t) && t != null ? t : null;
    }

    public class Animation : Behaviour
    {
        public bool isPlaying;
        float startTime;

        /// <summary>The importer's clip: puts the pose of a time since the start on the model.</summary>
        internal System.Action<float> Clip;

        /// <summary>
        /// Returns true and plays forever: isPlaying stays true and Clip keeps getting the growing
        /// elapsed time. Unity's Play returns false when there is no clip, and a non-looping clip
        /// stops at its end.
        /// </summary>
        public bool Play()
        {
            isPlaying = true;
            startTime = Time.time;
            return true;
        }

        void Update()
        {
            if (isPlaying && Clip != null)
            {
                Clip(Time.time - startTime);
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen;
        internal readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;

        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float w) ? w : 0;
    }
}

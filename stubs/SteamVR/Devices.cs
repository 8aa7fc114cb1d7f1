// Stand-in for SteamVR's tracked devices (Valve.VR): poses that follow the host's hands, and the headset's tracked camera, which shows a picture named by a setting.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Valve.VR
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SteamVR_DefaultAction : Attribute
    {
        /// <summary>
        /// SteamVR's attribute keeps the action's name and the override flag; this stub drops both
        /// arguments.
        /// </summary>
        public SteamVR_DefaultAction(string actionName, bool overrideExistingOnGeneration)
        {
        }
    }

    /// <summary>The pose of the controller of inputSource: the hand's pose in the rig, as the host moves it.</summary>
    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;
        public Transform origin;
        Vector3 lastPosition, velocity, angularVelocity;
        Quaternion lastRotation = Quaternion.identity;
        bool tracked;

        /// <summary>
        /// Unlike SteamVR's pose behaviour, which moves this object to the tracked pose, this stub
        /// leaves its own transform alone and ignores origin; it only derives velocity and angular
        /// velocity from the matching Hand's local pose, step to step, so both stay zero until two
        /// steps with a hand have run.
        /// </summary>
        void FixedUpdate()
        {
            Transform hand = Engine.Objects.Select(o => o.GetComponent<Hand>()).FirstOrDefault(h => h != null && h.handType == inputSource)?.transform;
            if (hand == null)
            {
                return;
            }
            Vector3 position = hand.localPosition;
            Quaternion rotation = hand.localRotation;
            if (tracked)
            {
                velocity = (position - lastPosition) / Time.deltaTime;
                Quaternion delta = rotation * Quaternion.Inverse(lastRotation);
                float angle = 2 * (float)Math.Acos(Mathf.Clamp(Math.Abs(delta.w), 0, 1));
                var axis = new Vector3(delta.x, delta.y, delta.z) * (delta.w < 0 ? -1 : 1);
                angularVelocity = axis.normalized * angle / Time.deltaTime;
            }
            tracked = true;
            lastPosition = position;
            lastRotation = rotation;
        }

        public Vector3 GetVelocity() => velocity;

        public Vector3 GetAngularVelocity() => angularVelocity;
    }

    public struct VRTextureBounds_t
    {
        public float uMin;
        public float vMin;
        public float uMax;
        public float vMax;
    }

    public static class SteamVR_Utils
    {
        public struct RigidTransform
        {
            public Vector3 pos;
            public Quaternion rot;

            public RigidTransform(Vector3 pos, Quaternion rot)
            {
                this.pos = pos;
                this.rot = rot;
            }
        }
    }

    public static class SteamVR_TrackedCamera
    {
        public class VideoStreamTexture
        {
            internal int acquired;
            internal Texture2D frame;

            public bool hasCamera => frame != null;
            public Texture2D texture => acquired > 0 ? frame : null;
            public VRTextureBounds_t frameBounds => new VRTextureBounds_t { uMax = 1, vMax = 1 };
            public bool hasTracking => hasCamera;

            /// <summary>The camera sits on the headset: its pose is the head's pose in the rig.</summary>
            public SteamVR_Utils.RigidTransform transform =>
                new SteamVR_Utils.RigidTransform(Camera.main.transform.localPosition, Camera.main.transform.localRotation);

            public void Acquire() => acquired++;

            public void Release() => acquired = Math.Max(0, acquired - 1);
        }

        static readonly VideoStreamTexture[] sources = { new VideoStreamTexture(), new VideoStreamTexture() };
        static string framePath;

        /// <summary>The setting TRACKED_CAMERA_FRAME (an environment variable) names a picture, which is the camera's whole frame; unset, the headset has no camera.</summary>
        public static VideoStreamTexture Source(bool undistorted)
        {
            string path = Environment.GetEnvironmentVariable("TRACKED_CAMERA_FRAME");
            if (path != framePath)
            {
                framePath = path;
                Texture2D frame = null;
                if (!string.IsNullOrEmpty(path))
                {
                    frame = new Texture2D(1, 1) { name = Path.GetFileName(path) };
                    frame.LoadImage(File.ReadAllBytes(path));
                }
                foreach (VideoStreamTexture source in sources)
                {
                    source.frame = frame;
                }
            }
            return sources[undistorted ? 1 : 0];
        }
    }
}

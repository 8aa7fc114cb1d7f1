/*
 * Streams the tracked camera's frames into material, sizing and placing target to match. OnEnable
 * acquires the source selected by undistorted and turns the component off when there is no camera,
 * which runs OnDisable and releases it. undistorted must stay unchanged while enabled so that
 * Release reaches the acquired source.
 */
using UnityEngine;

namespace Valve.VR.Extras
{
    public class SteamVR_TestTrackedCamera : MonoBehaviour
    {
        public Material material;
        public Transform target;
        public bool undistorted = true;
        public bool cropped = true;

        void OnEnable()
        {
            var source = SteamVR_TrackedCamera.Source(undistorted);
            source.Acquire();

            if (!source.hasCamera)
            {
                enabled = false;
            }
        }

        void OnDisable()
        {
            material.mainTexture = null;

            var source = SteamVR_TrackedCamera.Source(undistorted);
            source.Release();
        }

        void Update()
        {
            var currentSource = SteamVR_TrackedCamera.Source(undistorted);
            Texture2D texture = currentSource.texture;
            // Until a frame arrives, the material and target keep their previous state.
            if (texture == null)
            {
                return;
            }

            material.mainTexture = texture;

            // A 640 by 480 frame gives 1.333; cropping with du 0.5 and dv -1 makes it 0.667, and
            // target's y scale 1/aspect becomes 1.5.
            float aspect = (float)texture.width / (float)texture.height;

            if (cropped)
            {
                VRTextureBounds_t bounds = currentSource.frameBounds;
                material.mainTextureOffset = new Vector2(bounds.uMin, bounds.vMin);

                float du = bounds.uMax - bounds.uMin;
                float dv = bounds.vMax - bounds.vMin;
                material.mainTextureScale = new Vector2(du, dv);

                aspect *= Mathf.Abs(du / dv); // shortcut since height/width are inverted
            }
            else
            {
                material.mainTextureOffset = Vector2.zero;
                // A v scale of -1 flips the uncropped frame vertically.
                material.mainTextureScale = new Vector2(1.0f, -1.0f);
            }
            target.localScale = new Vector3(1.0f, 1.0f / aspect, 1.0f);

            // let's go ahead and update the pose
            if (currentSource.hasTracking)
            {
                SteamVR_Utils.RigidTransform pose = currentSource.transform;
                target.localPosition = pose.pos;
                target.localRotation = pose.rot;
            }
        }
    }
}

/*
 * Spawns prefab at attachPoint when spawn is pressed on this pose's input source, and throws it
 * with the controller's motion on release. Meanwhile a FixedJoint holds the object to attachPoint.
 * A non-null joint means an object is held, so no second one spawns until release.
 */
using UnityEngine;

namespace Valve.VR.Extras
{
    [RequireComponent(typeof(SteamVR_Behaviour_Pose))]
    public class SteamVR_TestThrow : MonoBehaviour
    {
        public GameObject prefab;
        public Rigidbody attachPoint;

        [SteamVR_DefaultAction("Interact", false)]
        public SteamVR_Action_Boolean spawn;

        SteamVR_Behaviour_Pose trackedObj;

        FixedJoint joint;

        void Awake()
        {
            trackedObj = GetComponent<SteamVR_Behaviour_Pose>();
        }

        void FixedUpdate()
        {
            if (joint == null && spawn.GetStateDown(trackedObj.inputSource))
            {
                var go = GameObject.Instantiate(prefab);
                go.transform.position = attachPoint.transform.position;

                // Unity adds a Rigidbody with the joint if the prefab lacks one, so the release
                // branch finds one.
                joint = go.AddComponent<FixedJoint>();
                joint.connectedBody = attachPoint;
            }
            else if (joint != null && spawn.GetStateUp(trackedObj.inputSource))
            {
                var go = joint.gameObject;

                var rigidbody = go.GetComponent<Rigidbody>();


                DestroyImmediate(joint);
                joint = null;

                Destroy(go, 15f);

                // Pose velocities are in tracking space, so they are turned into world space
                // through origin, or through the parent when origin is unset.
                var origin = trackedObj.origin ? trackedObj.origin : trackedObj.transform.parent;
                if (origin != null)
                {
                    rigidbody.velocity = origin.TransformVector(trackedObj.GetVelocity());
                    rigidbody.angularVelocity = origin.TransformVector(trackedObj.GetAngularVelocity());
                }
                else
                {
                    rigidbody.velocity = trackedObj.GetVelocity();
                    rigidbody.angularVelocity = trackedObj.GetAngularVelocity();
                }

                // Raising the cap to the current spin stops physics clamping a fast throw to the
                // default maximum.
                rigidbody.maxAngularVelocity = rigidbody.angularVelocity.magnitude;
            }
        }
    }
}

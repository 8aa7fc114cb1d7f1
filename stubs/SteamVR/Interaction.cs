// Stand-in for SteamVR's Interaction System (Valve.VR.InteractionSystem): hands that take and let go of interactables.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Interactable : MonoBehaviour
    {
        public SteamVR_ActionSet activateActionSetOnAttach;

        [field: System.NonSerialized]
        public Hand attachedToHand { get; internal set; }
    }

    public class Hand : MonoBehaviour
    {
        public SteamVR_Input_Sources handType;

        /// <summary>Takes the object: it keeps its world pose under the hand.</summary>
        public void AttachObject(GameObject objectToAttach)
        {
            var interactable = objectToAttach.GetComponent<Interactable>();
            if (interactable.attachedToHand != null)
            {
                interactable.attachedToHand.DetachObject(objectToAttach);
            }
            objectToAttach.transform.parent = transform;
            interactable.attachedToHand = this;
        }

        /// <summary>Lets go: the object is left with no parent.</summary>
        public void DetachObject(GameObject objectToDetach)
        {
            var interactable = objectToDetach.GetComponent<Interactable>();
            if (interactable != null && interactable.attachedToHand == this)
            {
                interactable.attachedToHand = null;
                objectToDetach.transform.parent = null;
            }
        }
    }

    public enum ReleaseStyle
    {
        NoChange,
        GetFromHand,
        ShortEstimation,
        AdvancedEstimation,
    }

    [RequireComponent(typeof(Interactable))]
    [RequireComponent(typeof(Rigidbody))]
    public class Throwable : MonoBehaviour
    {
        public ReleaseStyle releaseVelocityStyle = ReleaseStyle.GetFromHand;
    }
}

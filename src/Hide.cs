/*
 * Toggles marker visibility. While held, pressing both grab actions shows or hides the Marker
 * layer in Cam's view, which holds the sphere handles spawned by the photo camera. When released,
 * it parents itself under Player.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class Hide : MonoBehaviour
{
    [SerializeField]
    private Camera Cam = default;
    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionA;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionB;
    [SerializeField]
    private GameObject Player = default;

    private Interactable interactable;

    // Start is called before the first frame update
    void Start()
    {
        // ✅Interactableコンポーネント取得
        interactable = GetComponent<Interactable>();
        // ✅アタッチされた場合に、指定のActionSetを有効にする
        interactable.activateActionSetOnAttach = ActionSet;
    }

    // Update is called once per frame
    void Update()
    {
        if (interactable.attachedToHand)
        {
            var handType = interactable.attachedToHand.handType;
            // ✅トリガーが引かれているならば
            if (GrabActionA.GetStateDown(handType) && GrabActionB.GetState(handType) ||
                GrabActionA.GetState(handType) && GrabActionB.GetStateDown(handType))
            {
                // XOR flips only the Marker bit. If Marker were layer 8, bit 256 would switch
                // between set and clear, leaving other layers untouched.
                Cam.cullingMask ^= 1 << LayerMask.NameToLayer("Marker");
            }
        }

        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }
}

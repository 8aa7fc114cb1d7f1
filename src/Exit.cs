/*
 * Quit control for the VR scene. While held, pressing both grab actions ends the application; when
 * released, it parents itself back under Player.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class Exit : MonoBehaviour
{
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
            // Quits on the frame one grab action goes down while the other is already held.
            // Application.Quit does nothing inside the Unity Editor.
            var handType = interactable.attachedToHand.handType;
            // ✅トリガーが引かれているならば
            if (GrabActionA.GetStateDown(handType) && GrabActionB.GetState(handType) ||
                GrabActionA.GetState(handType) && GrabActionB.GetStateDown(handType))
            {
                // 終了
                Application.Quit();
            }
        }

        // Returns under Player when released, so the control follows the rig.
        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }
}

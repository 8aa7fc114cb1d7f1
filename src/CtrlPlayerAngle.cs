/*
 * While held, the stick's horizontal axis turns the whole Player rig about world up around the
 * headset's position, so the view spins in place. Once released, the object parents itself back
 * under Player.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class CtrlPlayerAngle : MonoBehaviour
{
    // ✅ActionType .. VecoterⅡ
    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Vector2 ActionVec2 = default;
    [SerializeField]
    private GameObject Player = default;
    [SerializeField]
    private GameObject HMD = default;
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
            Vector2 axis = ActionVec2.GetAxis(interactable.attachedToHand.handType);
            Vector3 pos = new Vector3(0, axis.x, 0);
            // Degrees per frame equal axis.x times player scale. A full push at scale 1 turns 1
            // degree per frame, so turn speed depends on frame rate.
            Player.transform.RotateAround(HMD.transform.position, Vector3.up, axis.x * Player.transform.localScale.x);
        }

        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }
}

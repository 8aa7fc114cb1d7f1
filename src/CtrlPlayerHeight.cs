/*
 * While held, the stick's vertical axis lifts or lowers the Player rig. When released, the object
 * parents itself back under Player.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class CtrlPlayerHeight : MonoBehaviour
{
    // ✅ActionType .. VecoterⅡ
    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Vector2 ActionVec2 = default;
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
            Vector2 axis = ActionVec2.GetAxis(interactable.attachedToHand.handType);
            Vector3 pos = new Vector3(0, axis.y, 0);
            // The step per frame is axis.y × scale / 50, so a full push at scale 1 moves 0.02
            // units. Speed follows both player size and frame rate.
            Player.transform.position += pos * Player.transform.localScale.x / 50f;
        }

        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }
}

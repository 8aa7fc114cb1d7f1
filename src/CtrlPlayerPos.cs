/*
 * While held, the stick moves the Player rig in the direction the headset faces. When released,
 * the object parents itself back under Player.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class CtrlPlayerPos : MonoBehaviour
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

    private float Scale;

    // Start is called before the first frame update
    void Start()
    {
        // ✅Interactableコンポーネント取得
        interactable = GetComponent<Interactable>();
        // ✅アタッチされた場合に、指定のActionSetを有効にする
        interactable.activateActionSetOnAttach = ActionSet;
        Scale = Player.transform.localScale.x;
    }

    // Update is called once per frame
    void Update()
    {
        if (interactable.attachedToHand)
        {
            Vector2 axis = ActionVec2.GetAxis(interactable.attachedToHand.handType);
            // The full headset rotation is applied, pitch included, so pushing forward while
            // looking down also lowers the rig.
            Vector3 pos = HMD.transform.rotation * new Vector3(axis.x, 0, axis.y);
            // A full push at scale 1 moves 0.02 units per frame, and the step grows or shrinks
            // with player size.
            Player.transform.position += pos / 50f * Player.transform.localScale.x;
        }

        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }
}

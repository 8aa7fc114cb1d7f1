using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

/// <summary>
/// While held, pushing the stick up shrinks the Player rig and pushing it down enlarges it, with
/// the rig's height adjusted to match. When released, the object parents itself under Player.
/// </summary>
public class CtrlPlayerScale : MonoBehaviour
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
            Vector3 pos = new Vector3(axis.y, axis.y, axis.y);
            // All three axes change by axis.y × scale.x / 50, so scale 1 at full push becomes
            // 0.98, and repeated frames shrink geometrically.
            Player.transform.localScale -= pos * Player.transform.localScale.x / 50f;
            // This uses the scale already updated on the line above, so the vertical step is taken
            // after resizing.
            Player.transform.position += new Vector3(0, axis.y * Player.transform.localScale.y / 50f, 0);
        }

        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }
}

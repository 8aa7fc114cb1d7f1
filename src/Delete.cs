/*
 * Eraser tool. While it is held and both grab actions are pressed, touching an object named KEY
 * destroys that handle along with whatever its LinkScale, LinkAngPos2 or LinkAngPos3 component
 * points to. It checks held state rather than press edges, so it keeps erasing for as long as both
 * actions are held and it overlaps handles. It parents itself under Player when released.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class Delete : MonoBehaviour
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
        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }

    // ✅当たり判定
    void OnTriggerStay(Collider other)
    {
        // ✅保持されているならば
        if (interactable.attachedToHand)
        {
            var handType = interactable.attachedToHand.handType;
            // ✅トリガーが引かれているならば
            if (GrabActionA.GetState(handType) && GrabActionB.GetState(handType) ||
                GrabActionA.GetState(handType) && GrabActionB.GetState(handType))
            {
                // Only objects named KEY are erased, which is the name Cam gives photo handles;
                // other overlaps are ignored.
                if (other.gameObject.name == "KEY")
                {
                    // ✅削除
                    LinkScale typeA = other.gameObject.GetComponent<LinkScale>();
                    if (typeA != null)
                    {
                        Destroy(typeA.Target.gameObject);
                    }

                    LinkAngPos2 typeB = other.gameObject.GetComponent<LinkAngPos2>();
                    if (typeB != null)
                    {
                        // Every object in ObjectList is destroyed before the root.
                        foreach (var obj in typeB.ObjectList)
                        {
                            Destroy(obj);
                        }
                        Destroy(typeB.Root.gameObject);
                    }

                    LinkAngPos3 typeC = other.gameObject.GetComponent<LinkAngPos3>();
                    if (typeC != null)
                    {
                        Destroy(typeC.Target.gameObject);
                    }

                    // The handle itself goes last, after its linked objects.
                    Destroy(other.gameObject);
                }
            }
        }
    }
}

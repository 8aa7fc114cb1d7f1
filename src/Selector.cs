/*
 * Copies Target's world position and rotation each frame and scales with the player relative to
 * Start: with Player's x scale 1 at Start and (2, 2, 2) later, the local scale becomes (2, 2, 2).
 */
using UnityEngine;

public class Selector : MonoBehaviour
{
    /// <summary>========================================================</summary>

    [SerializeField]
    private Transform Target;
    [SerializeField]
    private Transform Player;

    /// <summary>========================================================</summary>

    private float Size;

    /// <summary>========================================================</summary>

    void Start()
    {
        Size = Player.transform.localScale.x;
    }
    void Update()
    {
        transform.position = Target.position;
        transform.eulerAngles = Target.eulerAngles;
        transform.localScale = Player.transform.localScale / Size;
    }
}

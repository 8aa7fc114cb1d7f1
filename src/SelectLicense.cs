/*
 * Keeps this object on Target's world pose every frame and latches two flags: Down once it has
 * been parented to either hand, and StateDown once it later has no parent, at which point it is
 * parented to Target. Nothing here clears either flag after Start.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class SelectLicense : MonoBehaviour
{
    /// <summary>========================================================</summary>

    public bool StateDown;
    public bool Down;

    [SerializeField]
    private Transform Target;
    [SerializeField]
    private Transform HandL;
    [SerializeField]
    private Transform HandR;

    /// <summary>========================================================</summary>

    void Start()
    {
        StateDown = false;
        Down = false;
    }
    /// <summary>========================================================</summary>

    void Update()
    {
        transform.position = Target.transform.position;
        transform.eulerAngles = Target.transform.eulerAngles;

        if (this.transform.parent == HandL || this.transform.parent == HandR)
        {
            Down = true;
        }
        if (this.transform.parent == null && Down)
        {
            StateDown = true;
            this.transform.parent = Target;
        }
    }
}

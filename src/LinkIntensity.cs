/*
 * Sets the light's intensity to three times its distance from this object and scales it by the
 * player's x scale at Start divided by the current one. Halving the player's scale doubles the
 * intensity.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class LinkIntensity : MonoBehaviour
{
    [SerializeField]
    Light Light;
    [SerializeField]
    GameObject Player;
    float Scale;

    void Start()
    {
        Scale = Player.transform.localScale.x;
    }

    void Update()
    {
        var dd = Vector3.Distance(Light.transform.position, transform.position);
        Light.intensity = dd * 3.0f * (Scale / Player.transform.localScale.x);
    }
}

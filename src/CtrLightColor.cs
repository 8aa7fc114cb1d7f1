/*
 * Drives the light's color from where this object sits. Each channel is the distance to the R, G
 * or B marker times five, scaled by start over current Player scale and capped at 1. Example: 0.1
 * units at the starting scale gives 0.5, and 0.2 units or more gives full strength.
 */
using UnityEngine;

public class CtrLightColor : MonoBehaviour
{
    [SerializeField]
    private Light Light = default;
    [SerializeField]
    private Transform R = default;
    [SerializeField]
    private Transform G = default;
    [SerializeField]
    private Transform B = default;
    [SerializeField]
    private Transform Player = default;

    private float Scale;

    // Start is called before the first frame update
    void Start()
    {
        Scale = Player.transform.localScale.x;
    }

    // Update is called once per frame
    void Update()
    {
        float ratio = Scale / Player.transform.localScale.x * 5;

        Vector3 pos = transform.position;
        Color col = Light.color;
        col.r = Mathf.Min(Vector3.Distance(pos, R.position) * ratio, 1);
        col.g = Mathf.Min(Vector3.Distance(pos, G.position) * ratio, 1);
        col.b = Mathf.Min(Vector3.Distance(pos, B.position) * ratio, 1);
        Light.color = col;
    }
}

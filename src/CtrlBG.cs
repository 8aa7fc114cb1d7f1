/*
 * Applies the same distance-to-color mapping as the light control, but writes it into a material's
 * _Tint color. The object is reparented under Player when released.
 */
using UnityEngine;

public class CtrlBG : MonoBehaviour
{
    [SerializeField]
    private Material Mat = default;
    [SerializeField]
    private Transform R = default;
    [SerializeField]
    private Transform G = default;
    [SerializeField]
    private Transform B = default;
    [SerializeField]
    private Transform Player = default;

    private float Scale;
    private Color DefaultColor;

    // Start is called before the first frame update
    void Start()
    {
        Scale = Player.transform.localScale.x;
        // Kept so OnDestroy can write it back; otherwise the material would keep the last
        // distance-driven tint.
        DefaultColor = Mat.GetColor("_Tint");
    }

    // Update is called once per frame
    void Update()
    {
        // Example: with the player at double its starting scale, the ratio is 0.5 × 5 = 2.5, so a
        // full channel needs 0.4 units.
        float ratio = Scale / Player.transform.localScale.x * 5;

        Vector3 pos = transform.position;
        Color col = Mat.GetColor("_Tint");
        col.r = Mathf.Min(Vector3.Distance(pos, R.position) * ratio, 1);
        col.g = Mathf.Min(Vector3.Distance(pos, G.position) * ratio, 1);
        col.b = Mathf.Min(Vector3.Distance(pos, B.position) * ratio, 1);
        Mat.SetColor("_Tint", col);

        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }

    private void OnDestroy()
    {
        Mat.SetColor("_Tint", DefaultColor);
    }
}

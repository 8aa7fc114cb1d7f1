/*
 * Selectable entry that lights up while the Selector object overlaps its trigger. Entering swaps
 * in MatAct and sets State; leaving restores Mat and clears State. Path and License are not read
 * in this class.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Newtonsoft.Json;
using VRoidSDK;

public class Item : MonoBehaviour
{
    public string Path = default;
    public VRoidSDK.CharacterLicense License = default;
    public Material Mat = default;
    public Material MatAct = default;
    public GameObject Selector = default;      // ✅選択装置
    public bool State = default;

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Renderer>().material = this.Mat;
        State = false;
    }

    // ✅当たり判定
    void OnTriggerEnter(Collider other)
    {
        // ✅選択用物体に接触したならば
        if (other.gameObject == Selector)
        {
            GetComponent<Renderer>().material = this.MatAct;
            State = true;
        }
    }

    // ✅当たり判定
    void OnTriggerExit(Collider other)
    {
        // ✅選択用物体に接触したならば
        if (other.gameObject == Selector)
        {
            GetComponent<Renderer>().material = this.Mat;
            State = false;
        }
    }
}

/*
 * Shows Mat while under Parent and MatAct under any other parent, such as a hand. A released
 * object gets MatAct for that frame, then is put back under Parent and shows Mat from the next
 * frame.
 */
using UnityEngine;

public class SetMaterial : MonoBehaviour
{
    ///<summary>=================================================</summary>

    public GameObject Parent;
    public Material Mat;
    public Material MatAct;

    ///<summary>=================================================</summary>

    void Update()
    {
        if(this.transform.parent == Parent.transform)
        {
            gameObject.GetComponent<Renderer>().material = Mat;
        }
        else
        {
            gameObject.GetComponent<Renderer>().material = MatAct;
        }

        if (this.transform.parent == null)
        {
            this.transform.parent = Parent.transform;
        }
    }
}

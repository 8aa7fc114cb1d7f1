/*
 * Each frame, an object left without a parent, for example after being let go, is put back under
 * Parent with its world pose kept.
 */
using UnityEngine;

public class SetParent : MonoBehaviour
{
    ///<summary>=================================================</summary>

    public GameObject Parent;

    ///<summary>=================================================</summary>

    void Update()
    {
        if (this.transform.parent == null)
        {
            this.transform.parent = Parent.transform;
        }
    }
}

/*
 * Snaps a set of scene objects back to their starting layout when both grab actions are held on
 * both controllers. Start records each object's local position and rotation under its first parent
 * and detaches it. Update, while all four action states are on, detaches Marker-layer children
 * from both hands and replays the recorded values against CtrlObjAnc. PosList and AngList share
 * ObjectList's indices, so that list must not change after Start.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

public class ResetCtrlPos : MonoBehaviour
{
    /// <summary>========================================================</summary>

    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionA;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionB;
    [SerializeField]
    private GameObject HandL;
    [SerializeField]
    private GameObject HandR;
    [SerializeField]
    private GameObject Player;
    [SerializeField]
    private List<GameObject> ObjectList;
    [SerializeField]
    private GameObject ResetText;
    [SerializeField]
    private GameObject CtrlObjAnc;

    /// <summary>========================================================</summary>

    private Vector3 Sca;
    private List<Vector3> PosList;
    private List<Vector3> AngList;

    /// <summary>========================================================</summary>

    private void Start()
    {
        Sca = Player.transform.localScale;

        PosList = new List<Vector3>();
        AngList = new List<Vector3>();
        foreach (GameObject Object in ObjectList)
        {
            PosList.Add(Object.transform.localPosition);
            AngList.Add(Object.transform.localEulerAngles);
            Object.transform.parent = null;
        }
    }

    /// <summary>========================================================</summary>

    private void Update()
    {
        if(GrabActionA.GetState(SteamVR_Input_Sources.LeftHand) &&
           GrabActionB.GetState(SteamVR_Input_Sources.LeftHand) &&
           GrabActionA.GetState(SteamVR_Input_Sources.RightHand) &&
           GrabActionB.GetState(SteamVR_Input_Sources.RightHand))
        {
            ClearParent(HandL);
            ClearParent(HandR);

            // Each object is parented to the anchor only long enough to take its recorded local
            // values, so it lands at its starting offset from the anchor's current pose. It is
            // then detached with that world pose kept, and holding the chord just reapplies the
            // same pose every frame.
            for( int i = 0; i < ObjectList.Count; i++)
            {
                // An object named exactly Light gets back only its position.
                if( ObjectList[i].name == "Light")
                {
                    ObjectList[i].transform.parent = CtrlObjAnc.transform;
                    ObjectList[i].transform.localPosition = PosList[i];
                    ObjectList[i].transform.parent = null;
                }
                else
                {
                    ObjectList[i].transform.parent = CtrlObjAnc.transform;
                    ObjectList[i].transform.localPosition = PosList[i];
                    ObjectList[i].transform.localEulerAngles = AngList[i];
                    ObjectList[i].transform.parent = null;
                }
            }
            ResetText.SetActive(false);
        }
    }

    private void ClearParent(GameObject hand)
    {
        // Goes from the last child to the first because detaching one shifts the indices after it;
        // going forward, detaching index 0 would skip the child that moves into it.
        for (int i = hand.transform.childCount - 1; i >= 0; i--)
        {
            Transform obj = hand.transform.GetChild(i);

            if (obj.gameObject.layer == LayerMask.NameToLayer("Marker"))
            {
                obj.parent = null;
            }
        }
    }
}

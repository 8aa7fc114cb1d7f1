/*
 * Handles a held object that flips LoadFlg between Local and VRoidHub, and the VRoid Hub login
 * shown in State. Start initialises authentication and tries AuthorizeWithExistAccount. The
 * authorization button opens the browser login, OnClickOK hands that login the code typed in Code,
 * and results are reported to AfterAuthentication. Update flips LoadFlg once per grab chord while
 * the object is held and returns the object to Player after release.
 */
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VRoidSDK;

public class SelectLoad : MonoBehaviour
{
    /// <summary>========================================================</summary>

    public SDKConfiguration sdkConfiguration;

    [SerializeField]
    private Text State;
    [SerializeField]
    private InputField Code;
    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionA;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionB;
    [SerializeField]
    private GameObject Player;
    [SerializeField]
    private TextMesh LoadFlg;

    /// <summary>========================================================</summary>

    private BrowserAuthorize browserAuthorize;

    private Interactable interactable;
    private bool IsClutched;

    /// <summary>========================================================</summary>

    void Start()
    {
        IsClutched = false;
        interactable = GetComponent<Interactable>();
        interactable.activateActionSetOnAttach = ActionSet;
        State.text = "VRoidHub(未認可)";
        State.color = new Color(0.7f, 0.7f, 0.7f);
        

        Authentication.Instance.Init(sdkConfiguration.AuthenticateMetaData);
        browserAuthorize = BrowserAuthorize.GenerateInstance(sdkConfiguration);

        Authentication.Instance.AuthorizeWithExistAccount(
            isAuthSuccess => {
                // A failed or errored check leaves the grey status set above.
                if (isAuthSuccess)
                {
                    AfterAuthentication(true);
                }
            },
            error => {
                //ネットワークエラーやタイムアウト(120秒)などの問題が発生
                Debug.Log("ネットワークエラーやタイムアウト(120秒)などの問題が発生");
            }
       );
    }

    void Update()
    {
        if (interactable.attachedToHand)
        {
            SteamVR_Input_Sources source = interactable.attachedToHand.handType;

            if (GrabActionA.GetState(source) && GrabActionB.GetState(source) ||
               GrabActionA.GetState(source) && GrabActionB.GetState(source))
            {
                // IsClutched makes this edge-triggered: the text flips when the chord is first
                // pressed and not again until it is released, however many frames it is held.
                if (!IsClutched)
                {
                    IsClutched = true;
                    // Any text other than Local becomes Local.
                    if( LoadFlg.text == "Local")
                    {
                        LoadFlg.text = "VRoidHub";
                    }
                    else
                    {
                        LoadFlg.text = "Local";
                    }
                }
            }
            else
            {
                IsClutched = false;
            }
        }

        // After release the object has no parent, so it goes back under Player with its world pose
        // kept.
        if (this.transform.parent == null)
        {
            this.transform.parent = Player.transform;
        }
    }

    /// <summary>========================================================</summary>

    public void OnClickAuthorization()
    {
        Authentication.Instance.AuthorizeWithExistAccount(
      isAuthSuccess => {
          // Both outcomes of the account check open the browser login.
          browserAuthorize.OpenBrowser(AfterAuthentication);
      },
      e => {
          browserAuthorize.OpenBrowser(AfterAuthentication);
      });
    }

    public void OnClickOK()
    {
        browserAuthorize.RegisterCode(Code.text);
    }

    private void AfterAuthentication(bool isSuccess)
    {
        // Success tints the status bluish and removes the browser helper object; failure restores
        // the grey starting text.
        if (isSuccess)
        {
            Destroy(browserAuthorize.gameObject);
            State.text = "VRoidHub(認可済)";
            State.color = new Color(0.7f, 0.7f, 1.0f);
        }
        else
        {
            State.text = "VRoidHub(未認可)";
            State.color = new Color(0.7f, 0.7f, 0.7f);
        }
    }
}

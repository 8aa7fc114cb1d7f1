/*
 * Posts a tweet with a photo when a held object meets a photo key, and keeps the PIN-based Twitter
 * login behind it. OnClickAuthorization gets a request token and opens the authorization page.
 * OnClickOK trades that token and the PIN for an access token, which OnAccessTokenCallback keeps
 * and writes encrypted to a file named Twitter for Start to restore on the next run. OnTriggerStay
 * uses that token and the Path of a Photo on a collider named KEY: it destroys the models linked
 * to the key, starts the post and destroys the key.
 */
using System;
using Twitter;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class SendTwitter : MonoBehaviour
{
    /// <summary>===================================================</summary>

    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionA;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionB;
    [SerializeField]
    private GameObject Player;
    private Interactable interactable;

    [SerializeField]
    private Text State;
    [SerializeField]
    private InputField PIN;
    [SerializeField]
    private InputField Tweet;
    public string CONSUMER_KEY;
    public string CONSUMER_SECRET;

    /// <summary>===================================================</summary>

    private const string PLAYER_PREFS_TWITTER_USER_ID = "TwitterUserID";
    private const string PLAYER_PREFS_TWITTER_USER_SCREEN_NAME = "TwitterUserScreenName";
    private const string PLAYER_PREFS_TWITTER_USER_TOKEN = "TwitterUserToken";
    private const string PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET = "TwitterUserTokenSecret";

    /// <summary>===================================================</summary>

    private RequestTokenResponse m_RequestTokenResponse;
    private AccessTokenResponse m_AccessTokenResponse;
    /// <summary>
    /// Appended to every tweet, on a new line because of its leading CR LF.
    /// </summary>
    private string TAG_URL = "\r\n#VRMお人形遊び https://shop.example/items/1099618";

    /// <summary>===================================================</summary>

    void Start()
    {
        interactable = GetComponent<Interactable>();
        interactable.activateActionSetOnAttach = ActionSet;
        State.text = "Twitter(未認可)";
        State.color = new Color(0.7f, 0.7f, 0.7f);

        string result = string.Empty;
        // The relative path is resolved against the working directory, the same one
        // OnAccessTokenCallback writes to.
        if (System.IO.File.Exists("Twitter"))
        {
            result = System.IO.File.ReadAllText("Twitter");
        }

        if (result != string.Empty)
        {
            // The fields come in the order OnAccessTokenCallback writes them. Its trailing comma
            // yields a fifth, empty field, so a saved "a,b,c,d," gives the four values at indices
            // 0 to 3 and an ignored empty string.
            result = AESCryption.Decrypt(result);
            string[] Result = result.Split(',');

            m_AccessTokenResponse = new AccessTokenResponse();
            m_AccessTokenResponse.Token = Result[0];
            m_AccessTokenResponse.TokenSecret = Result[1];
            m_AccessTokenResponse.UserId = Result[2];
            m_AccessTokenResponse.ScreenName = Result[3];

            State.text = "Twitter(認可済)";
            State.color = new Color(0.7f, 0.7f, 1.0f);
        }
    }

    void Update()
    {
        if (this.transform.parent == null)
        {
            this.transform.parent = Player.transform;
        }
    }

    /// <summary>
    /// Unity calls this each physics step while another collider overlaps this trigger, so a post
    /// needs the object held, the chord pressed and the key inside on the same step.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        // The text Start sets before any login means no access token is available.
        if(State.text == "Twitter(未認可)")
        {
            return;
        }

        if (interactable.attachedToHand)
        {
            SteamVR_Input_Sources source = interactable.attachedToHand.handType;

            if (GrabActionA.GetState(source) && GrabActionB.GetState(source) ||
               GrabActionA.GetState(source) && GrabActionB.GetState(source))
            {
                if (other.gameObject.name == "KEY")
                {
                    Photo Pto = other.gameObject.GetComponent<Photo>();
                    if (Pto != null)
                    {
                        // 選択中モデル破壊用コンポ取得
                        LinkScale lSca = other.gameObject.GetComponent<LinkScale>();

                        // Each link component is optional and checked on its own; what it points
                        // to is destroyed before the post starts.
                        if (lSca != null)
                        {
                            Destroy(lSca.Target.gameObject);
                        }

                        // 選択中モデル破壊用コンポ取得
                        LinkAngPos2 lAnP = other.gameObject.GetComponent<LinkAngPos2>();

                        if (lAnP != null)
                        {
                            foreach (GameObject obj in lAnP.ObjectList)
                            {
                                Destroy(obj);
                            }

                            Destroy(lAnP.Root.gameObject);
                        }

                        // The post runs as a coroutine on this component; OnPostTweet gets only a
                        // success flag.
                        StartCoroutine(API.PostTweetWithMedia(Tweet.text + TAG_URL,
                                                              Pto.Path,
                                                              CONSUMER_KEY,
                                                              CONSUMER_SECRET,
                                                              m_AccessTokenResponse,
                                                              OnPostTweet));

                        // The key is removed without waiting for the post's result.
                        Destroy(other.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>===================================================</summary>

    public void OnClickAuthorization()
    {
        StartCoroutine(API.GetRequestToken(CONSUMER_KEY, CONSUMER_SECRET, OnRequestTokenCallback));
    }

    public void OnClickOK()
    {
        // Requires a successful OnRequestTokenCallback first, since m_RequestTokenResponse is only
        // set there.
        StartCoroutine(API.GetAccessToken(CONSUMER_KEY, CONSUMER_SECRET, m_RequestTokenResponse.Token, PIN.text, OnAccessTokenCallback));
    }

    private void OnRequestTokenCallback(bool success, RequestTokenResponse response)
    {
        if (success)
        {
            string msg = "OnRequestTokenCallback - succeeded";

            print(msg);
            m_RequestTokenResponse = response;
            API.OpenAuthorizationPage(response.Token);
        }
        else
        {
            print("OnRequestTokenCallback - failed.");
        }
    }

    private void OnAccessTokenCallback(bool success, AccessTokenResponse response)
    {
        if (success)
        {
            string msg = "OnAccessTokenCallback - succeeded";
            msg += "\n    UserId : " + response.UserId;
            msg += "\n    ScreenName : " + response.ScreenName;
            print(msg);

            m_AccessTokenResponse = response;

            // These are also kept in PlayerPrefs, the token and its secret encrypted as in the file,
            // but Start restores the login only from the "Twitter" file.
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_ID, response.UserId);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME, response.ScreenName);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN, AESCryption.Encrypt(response.Token));
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET, AESCryption.Encrypt(response.TokenSecret));

            State.text = "Twitter(認可済)";
            State.color = new Color(0.7f, 0.7f, 1.0f);

            // Builds token, secret, user id and screen name joined by commas, with a trailing
            // comma. Start splits on commas, so a value containing one would shift the fields read
            // back.
            string enStr = string.Empty;
            enStr = enStr + m_AccessTokenResponse.Token + ",";
            enStr = enStr + m_AccessTokenResponse.TokenSecret + ",";
            enStr = enStr + m_AccessTokenResponse.UserId + ",";
            enStr = enStr + m_AccessTokenResponse.ScreenName + ",";

            enStr = AESCryption.Encrypt(enStr);

            // Overwrites any earlier saved login.
            System.IO.File.WriteAllText("Twitter", enStr);
        }
        else
        {
            print("OnAccessTokenCallback - failed.");
        }
    }

    /// <summary>
    /// Only logs the result; a failed post is not retried, and the destroyed key and models stay
    /// gone.
    /// </summary>
    private void OnPostTweet(bool success)
    {
        print("OnPostTweet - " + (success ? "succedded." : "failed."));
    }
}

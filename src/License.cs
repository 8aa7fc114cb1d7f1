/*
 * Fills a license confirmation panel from public fields that are set before it is enabled, then
 * waits for one of two SelectLicense buttons. OnEnable copies the title, the other conditions and
 * the personal text into three text meshes each, shows an OK or NG marker for each flag, and
 * writes the VRoid Hub license summary through SetVRoidL. Update calls VRM.SetCharModel on Yes or
 * VRM.DeleteCharMode on No. It then resets both buttons, hides the panel and destroys the object
 * named Highlighter.
 */
using UnityEngine;

public class License : MonoBehaviour
{
    public GameObject Thumbnail;

    public string Title;
    public string Other;
    public string Personal;


    public bool Punch;
    public bool Heart;
    public bool Money;

    [SerializeField]
    TextMesh PersonalOK;
    [SerializeField]
    TextMesh PersonalOK1;
    [SerializeField]
    TextMesh PersonalOK2;

    [SerializeField]
    GameObject PunchOK;
    [SerializeField]
    GameObject HeartOK;
    [SerializeField]
    GameObject MoneyOK;

    [SerializeField]
    GameObject PunchNG;
    [SerializeField]
    GameObject HeartNG;
    [SerializeField]
    GameObject MoneyNG;



    [SerializeField]
    TextMesh TitleText;
    [SerializeField]
    TextMesh TitleText1;
    [SerializeField]
    TextMesh TitleText2;
    [SerializeField]
    TextMesh OtherText;
    [SerializeField]
    TextMesh OtherText1;
    [SerializeField]
    TextMesh OtherText2;
    [SerializeField]
    SelectLicense Yes;
    [SerializeField]
    SelectLicense No;
    [SerializeField]
    LoadVRM VRM;

    public VRoidSDK.CharacterLicense VRoidL;

    [SerializeField]
    TextMesh VRoidText;
    [SerializeField]
    GameObject VRoid;
    [SerializeField]
    TextMesh Load;



    void OnEnable()
    {
        {
            TitleText.text = TitleText1.text = TitleText2.text = Title + "の人格に関する許諾範囲";
            OtherText.text = OtherText1.text = OtherText2.text = "その他のライセンス条件\n\n" + Other;
            PersonalOK.text = PersonalOK1.text = PersonalOK2.text = Personal;
        }

        // A set flag shows the NG marker and hides the OK one, so exactly one marker of each pair
        // is visible.
        PunchOK.SetActive(!Punch);
        HeartOK.SetActive(!Heart);
        MoneyOK.SetActive(!Money);

        PunchNG.SetActive(Punch);
        HeartNG.SetActive(Heart);
        MoneyNG.SetActive(Money);

        SetVRoidL(VRoidL);
    }

    void Update()
    {
        if (Yes.StateDown) { VRM.SetCharModel(); }
        if (No.StateDown) { VRM.DeleteCharMode(); }
        if (Yes.StateDown || No.StateDown)
        {
            // Both buttons' flags are cleared before the panel hides, so the next enable starts
            // with no pending choice.
            Yes.Down = Yes.StateDown = false;
            No.Down = No.StateDown = false;
            gameObject.SetActive(false);
            Destroy(GameObject.Find("Highlighter"));
        }
    }



    void SetVRoidL(VRoidSDK.CharacterLicense license)
    {
        {
            VRoidText.text = "VRoidHub利用条件\r\n\r\n";
            VRoidText.text += "アバター : " + license.characterization_allowed_user + "\r\n";
            VRoidText.text += "暴力表現 : " + license.violent_expression + "\r\n";
            VRoidText.text += "性的表現 : " + license.sexual_expression + "\r\n";
            VRoidText.text += "法人利用 : " + license.corporate_commercial_use + "\r\n";
            VRoidText.text += "営利目的 : " + license.personal_commercial_use + "\r\n";
            VRoidText.text += "改変 : " + license.modification + "\r\n";
            VRoidText.text += "再配布 : " + license.redistribution + "\r\n";
            VRoidText.text += "クレジット表記 : " + license.credit;
        }
        // The summary text is always filled, but its object is shown only when the Load text is
        // exactly VRoidHub.
        VRoid.SetActive(Load.text == "VRoidHub");
    }


}

/*
 * While this object is held in a SteamVR hand, it shows a vertical stack of labeled cube panels,
 * one per .png and .jpg file in a SKY folder next to the data path. When both grab actions are
 * held and one has just been pressed, the first panel whose Item reports State true is loaded into
 * the skybox material's _MainTex. The joystick's vertical axis scrolls the stack each frame. On
 * release the panels are destroyed and isClutched is reset, so the next grab rebuilds the stack
 * from disk.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class LoadSKY : MonoBehaviour
{
	[SerializeField] Material SkyBox;
	[SerializeField] GameObject Selector;
	[SerializeField] Material Mat;
	[SerializeField] Material MatAct;

	[SerializeField] SteamVR_ActionSet ActionSet;
	[SerializeField] SteamVR_Action_Vector2 ActionVec2;
	[SerializeField] SteamVR_Action_Boolean GrabActionA, GrabActionB;
	[SerializeField] GameObject Player;
	Interactable interactable;
	List<GameObject> ItemList;
	Texture2D SkyTexture;

	/// <summary>
	/// Set on the first held frame and cleared on release, so SetItemList runs once per grab
	/// instead of every frame.
	/// </summary>
	bool isClutched;

	private void Start()
	{
		interactable = GetComponent<Interactable>();
		interactable.activateActionSetOnAttach = ActionSet;
		isClutched = false;
		ItemList = new List<GameObject>();
	}

	private void Update()
	{
		if (interactable.attachedToHand)
		{
			var source = interactable.attachedToHand.handType;
			if (!isClutched)
			{
				isClutched = true;
				SetItemList();
			}

			// GrabAかつGrabBがあったとき
			if (((GrabActionA.GetStateDown(source) && GrabActionB.GetState(source)) || (GrabActionA.GetState(source) && GrabActionB.GetStateDown(source))) && ItemList.Any(x => x.GetComponent<Item>().State))
			{
				// A press with no panel marked, or with no images in the folder, is ignored, so
				// First always finds one.
				var SelectedItem = ItemList.Where(x => x.GetComponent<Item>().State).First();
				// ReadImage returns null for a file named _Blank.png, so choosing it sets _MainTex
				// to null.
				Texture2D t = ReadImage(SelectedItem.GetComponent<Item>().Path);
				// The previous choice's texture is released, as nothing else uses it.
				Destroy(SkyTexture);
				SkyTexture = t;
				SkyBox.SetTexture("_MainTex", t);
			}

			Vector2 vecJoyStick = ActionVec2.GetAxis(source);
			// The step is not scaled by frame time: a full stick deflection of 1.0 moves every
			// panel 0.2 units each frame.
			Vector3 v = new Vector3(0, vecJoyStick.y / 5, 0);
			foreach (GameObject item in ItemList)
			{
				item.transform.localPosition = item.transform.localPosition + v;
			}

		}
		else
		{
			// ItemList keeps the destroyed references until SetItemList clears them on the next
			// grab.
			foreach (GameObject item in ItemList)
			{
				Destroy(item);
			}
			isClutched = false;
		}

		// 親オブジェクト確認
		if (transform.parent == null) { transform.parent = Player.transform; }
	}

	private void SetItemList()
	{
		ItemList.Clear();

		// The label cut in SetItemList looks for the backslash form \SKY\ that this path produces,
		// for example turning ...\SKY\night.png into night.png.
		string dir = Application.dataPath + @"\..\SKY\";
		var ImageList1 = Directory.GetFiles(dir, "*.png", SearchOption.TopDirectoryOnly);
		var ImageList2 = Directory.GetFiles(dir, "*.jpg", SearchOption.TopDirectoryOnly);
		List<string> ImageList = new List<string>();
		ImageList.AddRange(ImageList1);
		ImageList.AddRange(ImageList2);
		// The panels sit 2 units apart in Y, with all .png files before .jpg files.
		int i = 0;
		foreach (var path in ImageList)
		{
			GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
			obj.name = "SKY";
			obj.transform.parent = transform;
			obj.transform.localPosition = new Vector3(0, 2 * i, -1.5f);
			obj.transform.localEulerAngles = new Vector3(0, 0, 0);
			obj.transform.localScale = new Vector3(10, 1, 1);
			obj.gameObject.GetComponent<Renderer>().material = Mat;
			obj.GetComponent<BoxCollider>().isTrigger = true;

			GameObject text = new GameObject();
			text.transform.parent = obj.transform;
			text.transform.localPosition = new Vector3(0f, 0f, 0f);
			text.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			// A 0.01 X scale offsets the parent cube's X scale of 10, so the text ends up evenly
			// scaled at 0.1.
			text.transform.localScale = new Vector3(0.01f, 0.1f, 0.1f);
			TextMesh textMesh = text.AddComponent<TextMesh>();
			textMesh.text = path.Substring(path.IndexOf(@"\SKY\") + 5);
			textMesh.anchor = TextAnchor.MiddleCenter;
			textMesh.alignment = TextAlignment.Center;
			textMesh.fontSize = 128;
			textMesh.fontStyle = FontStyle.Bold;
			textMesh.color = new Color(1, 1, 0.5f);

			Item item = obj.AddComponent<Item>();
			item.Path = path;
			item.Mat = this.Mat;
			item.MatAct = this.MatAct;
			item.Selector = this.Selector;

			ItemList.Add(obj);
			i += 1;
		}
	}

	/// <summary>
	/// The file is read even for _Blank.png. LoadImage resizes the 1×1 texture to the decoded
	/// image's size.
	/// </summary>
	private Texture2D ReadImage(string path)
	{
		byte[] bin = ReadFile(path);

		Texture2D tex2D = null;
		if (!path.Contains("_Blank.png"))
		{
			tex2D = new Texture2D(1, 1);
			// 読み込んだバイトデータを,画像ファイルとしてロードする.
			tex2D.LoadImage(bin);
		}

		return tex2D;
	}

	private byte[] ReadFile(string path)
	{
		// Reads the whole file at once. Closing the reader also closes the stream.
		FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
		BinaryReader binaryReader = new BinaryReader(fileStream);
		byte[] values = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
		binaryReader.Close();

		return values;
	}
}

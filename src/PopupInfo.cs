/*
 * Shows a localized popup that flies in along FlyCurve while its textures and texts fade in, waits
 * for a click on its button, then flies back out and destroys itself. Start runs setup to lay out
 * the children around the content's pixelInset and pick German or English strings, then stores the
 * start time in tOff. Update derives visibility from unscaled time, so the animation still runs
 * when timeScale is zero. The same tOff is reset on the click to time the exit. On the click,
 * LogActionUrl and Action are passed to gSys.LogActionCall if the URL is non-empty.
 */
using UnityEngine;

public class PopupInfo : MonoBehaviour
{
	[Header("VISUALS")]
	public GUITexture Head;
	public GUIText msgHead;
	public string HeadEn;
	public string HeadDe;
	public GUITexture Content;
	public GUIText msgContent;
	public string ContentEn;
	public string ContentDe;
	public GUITexture Button;
	public GUIText msgButton;
	public string ButtonEn;
	public string ButtonDe;
	public GUITexture Background;
	
	[Header("ANIMATION")]
	public Vector3 PosInside;
	public Vector3 PosOutside;
	public AnimationCurve FlyCurve;
	
	Transform node;
	float visibility;
	float tOff;
	Vector3 PosOrig;
	bool remove;
	
	public float FlySpeed = 1.0f;
	
	[Header("MISC")]
	public string LogActionUrl = string.Empty;
	public ActionName Action = ActionName.AdImage;
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization
	void Start ()
	{
		setup();
		// Visibility reaches 1 after 1/FlySpeed seconds, e.g. 0.5 s at speed 2. The floor of 0.1
		// caps the fly-in at 10 s.
		FlySpeed = Mathf.Max(0.1f, FlySpeed);
		tOff = Time.unscaledTime;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!remove)
		{
			visibility = (Time.unscaledTime - tOff) * FlySpeed;
			if(visibility < 1.0f)
			{
				blend(visibility);
			}
			else if(Input.GetMouseButtonUp(0) && Clicked(Input.mousePosition))
			{
				if(LogActionUrl.Length > 0)
				{
					gSys.LogActionCall(LogActionUrl, Action);
				}
				remove = true;
				// Restarting the clock makes the exit run from visibility 1 down to 0 over the
				// same 1/FlySpeed seconds.
				tOff = Time.unscaledTime;
			}
		}
		else
		{
			visibility = 1.0f - (Time.unscaledTime - tOff) * FlySpeed;
			if(visibility > 0.0f)
			{
				blend(visibility);
			}
			else
			{
				// The object was marked DontDestroyOnLoad in Awake, so it only goes away here.
				Destroy(gameObject);
			}
		}
	}
	
	bool Clicked(Vector3 pos)
	{
		return Button.HitTest(pos);
	}
	
	void blend(float fac)
	{
		float curve = FlyCurve.Evaluate(fac);
		// Vector3.Lerp clamps its factor, so curve values outside 0..1 stop at PosOutside or
		// PosInside.
		node.position = Vector3.Lerp(PosOutside, PosInside, curve);
		Background.transform.position = new Vector3(0.5f, 0.5f, 59.0f);
		
		// Textures keep 0.5 grey and fade alpha from 0 to 0.5, while texts fade from 0 to full
		// alpha.
		Color texColor = Color.Lerp(new Color(0.5f, 0.5f, 0.5f, 0.0f), new Color(0.5f, 0.5f, 0.5f, 0.5f), curve);
		Content.color = Button.color = Background.color = texColor;
		if(Head)
		{
			Head.color = texColor;
		}
		
		Color textColor = Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 0.0f), new Color(1.0f, 1.0f, 1.0f, 1.0f), curve);
		msgContent.color = msgButton.color = textColor;
		if(msgHead)
		{
			msgHead.color = textColor;
		}
	}
	
	void setup()
	{
		// Any language other than exactly "German" gets the English strings.
		bool german = gSys.Info.SysLang == "German";
		float szMod = gSys.Info.SizeMulLegacy;
		Rect contentArea = Content.pixelInset;
		node = transform;
		PosOrig = node.position;
		
		if(Head)
		{
			// Pixel offsets are divided by screen size to get viewport fractions. For example,
			// content 200 px high, szMod 1 and screen 800 px give (100 + 2) / 800 = 0.1275,
			// placing the head just above the content's top edge.
			Head.transform.localPosition = new Vector3(0.0f, (contentArea.height * 0.5f + 2.0f * szMod) / Screen.height, 60.0f);
		}
		Button.transform.localPosition = new Vector3(contentArea.width * 0.5f / Screen.width, (contentArea.height * -0.5f - 2.0f * szMod) / Screen.height, 60.0f);
		
		if(Head)
		{
			msgHead.transform.localPosition = Head.transform.localPosition + new Vector3(0.0f, Head.pixelInset.height * 0.5f / Screen.height, Head.transform.localPosition.z + 1.0f);
			msgHead.text = german ? HeadDe : HeadEn;
		}
		
		msgContent.transform.localPosition = new Vector3(0.0f, (contentArea.height * 0.5f - 6.0f * szMod) / Screen.height, Content.transform.localPosition.z + 1.0f);
		msgContent.text = german ? ContentDe : ContentEn;
		
		msgButton.transform.localPosition = Button.transform.localPosition + new Vector3(Button.pixelInset.width * -0.5f / Screen.width, (Button.pixelInset.height * -0.5f - 2.0f * szMod) / Screen.height, Button.transform.localPosition.z + 1.0f);
		msgButton.text = german ? ButtonDe : ButtonEn;
		msgButton.pixelOffset = new Vector2(0.0f, 1.2f * szMod);
	}
}

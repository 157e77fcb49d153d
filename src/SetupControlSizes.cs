/*
 * Creates the touch driving controls and lets the player resize them. These are gas, brake,
 * reverse, two camera buttons, a flasher base and a steering wheel drawn in OnGUI. Update works as
 * a small state machine on allowAction and requireLoad: when allowed and not yet loaded,
 * loadInterface builds everything; when disallowed and loaded, DisableImmediate(false) tears it
 * down and re-arms loading. A released click on the left 30% of a scale button lowers its
 * gSys.Settings step by one, and one on the right 30% raises it. updateInterface then recomputes
 * every rect from the new sizes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetupControlSizes : MonoBehaviour
{
	public UiButton ButtonScaleButtons;
	public UiButton ButtonScaleWheel;
	
	GUITexture Gas;
	GUITexture Brake;
	GUITexture Reverse;
	GUITexture FastViewReset;
	GUITexture FastViewSwitch;
	GUITexture FlasherBase;
	
	public VehicleInput.MobileSteeringWheel Wheel;
	
	public bool allowAction;
	
	/// <summary>
	/// True only when both scale buttons are assigned. Without them the controls still load, but
	/// resizing is disabled.
	/// </summary>
	bool setable = false;
	bool requireLoad = true;
	
	/// <summary>
	/// Collects the created GUITextures so DisableImmediate can destroy them together.
	/// </summary>
	List<GUITexture> loadedTex = new List<GUITexture>();
	
	// Use this for initialization
	void Start ()
	{
		setable = ButtonScaleButtons && ButtonScaleWheel;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!allowAction && !requireLoad)
		{
			DisableImmediate(false);
		}
		if(allowAction && requireLoad)
		{
			loadInterface();
		}
		if(allowAction && setable && !requireLoad && Input.GetMouseButtonUp(0))
		{
			if(ButtonScaleButtons.Area.HitTest(Input.mousePosition))
			{
				float buttonScaleMov = ButtonScaleButtons.Area.pixelInset.width * 0.3f;
				// The hit zones are rebuilt from the button's viewport position. For example, x
				// 0.5 on a 1000 px screen with a 200 px width gives target.x 400, a shrink zone of
				// 400–460 and an enlarge zone of 540–600. The middle 40% changes nothing but still
				// refreshes the label.
				Rect target = new Rect(axisToPixel(ButtonScaleButtons.transform.position.x, Screen.width, ButtonScaleButtons.Area.pixelInset.width * 0.5f),
										axisToPixel(ButtonScaleButtons.transform.position.y, Screen.height, ButtonScaleButtons.Area.pixelInset.height * 0.5f),
									ButtonScaleButtons.Area.pixelInset.width, ButtonScaleButtons.Area.pixelInset.height);
				Rect pointDiminish = new Rect(target.x, target.y, buttonScaleMov, target.height);
				Rect pointEnlargen = new Rect(target.x + (target.width - buttonScaleMov), target.y, buttonScaleMov, target.height);
				if(pointDiminish.Contains(Input.mousePosition))
				{
					gSys.Settings.ControlButtonSize = gSys.Settings.ControlButtonSize - 1;
				}
				else if(pointEnlargen.Contains(Input.mousePosition))
				{
					gSys.Settings.ControlButtonSize = gSys.Settings.ControlButtonSize + 1;
				}
				// Positive steps show as "+N"; zero and negative values use ToString, e.g. "0" or
				// "-2".
				ButtonScaleButtons.TextMsgReplace(gSys.Settings.ControlButtonSize > 0 ? "+" + gSys.Settings.ControlButtonSize.ToString() : gSys.Settings.ControlButtonSize.ToString());
			}
			if(ButtonScaleWheel.Area.HitTest(Input.mousePosition))
			{
				float wheelScaleMov = ButtonScaleWheel.Area.pixelInset.width * 0.3f;
				Rect target = new Rect(axisToPixel(ButtonScaleWheel.transform.position.x, Screen.width, ButtonScaleWheel.Area.pixelInset.width * 0.5f),
										axisToPixel(ButtonScaleWheel.transform.position.y, Screen.height, ButtonScaleWheel.Area.pixelInset.height * 0.5f),
									ButtonScaleWheel.Area.pixelInset.width, ButtonScaleWheel.Area.pixelInset.height);
				Rect pointDiminish = new Rect(target.x, target.y, wheelScaleMov, target.height);
				Rect pointEnlargen = new Rect(target.x + (target.width - wheelScaleMov), target.y, wheelScaleMov, target.height);
				if(pointDiminish.Contains(Input.mousePosition))
				{
					gSys.Settings.ControlWheelSize = gSys.Settings.ControlWheelSize - 1;
				}
				else if(pointEnlargen.Contains(Input.mousePosition))
				{
					gSys.Settings.ControlWheelSize = gSys.Settings.ControlWheelSize + 1;
				}
				ButtonScaleWheel.TextMsgReplace(gSys.Settings.ControlWheelSize > 0 ? "+" + gSys.Settings.ControlWheelSize.ToString() : gSys.Settings.ControlWheelSize.ToString());
			}
			// Runs on every release click while set up, even one outside both buttons.
			updateInterface();
		}
	}
	
	void updateInterface()
	{
		var sizeScreen = new Vector2(Screen.width, Screen.height);
		float szMod = gSys.Info.SizeMul;
		
		// Each setting step adds floor(6·szMod) pixels to a base of floor(112·szMod). At szMod 1.5
		// and step 2 that is 168 + 9·2 = 186 px.
		int dim = Mathf.FloorToInt(112 * szMod) + Mathf.FloorToInt(6 * szMod) * gSys.Settings.ControlButtonSize;
		Gas.pixelInset = rearrange(new Vector2(0.9f, 0.45f), sizeScreen, dim);
		Brake.pixelInset = rearrange(new Vector2(0.75f, 0.32f), sizeScreen, dim);
		Reverse.pixelInset = rearrange(new Vector2(0.9f, 0.2f), sizeScreen, dim);
		
		Wheel.size = Mathf.FloorToInt(240 * szMod) + Mathf.FloorToInt(6 * szMod) * gSys.Settings.ControlWheelSize;
		// placement is in GUI space, with y measured down from the top, and puts the wheel in the
		// bottom-left corner. texCenter converts the centre back to bottom-up pixels. For example,
		// with height 720, size 240 and offset 25, placement.y is 455 and texCenter.y is 720 − 455
		// − 120 = 145.
		Wheel.placement = new Rect(Wheel.cornerOffset.x, sizeScreen.y - Wheel.size - Wheel.cornerOffset.y, Wheel.size, Wheel.size);
		Wheel.texCenter = new Vector2(Wheel.placement.x + Wheel.placement.width * 0.5f, sizeScreen.y - Wheel.placement.y - Wheel.placement.height * 0.5f);

		FastViewReset.pixelInset = rearrange(new Vector2(0.75f, 0.4955f), sizeScreen, dim);
		// Only the height from rearrange is used. The reset button takes the brake's rect and
		// moves up by 0.775 of that height, while the switch below moves down by the same amount.
		FastViewReset.pixelInset = sourceRelative(Brake.pixelInset, FastViewReset.pixelInset.height * 0.775f);

		FastViewSwitch.pixelInset = rearrange(new Vector2(0.75f, 0.1475f), sizeScreen, dim);
		FastViewSwitch.pixelInset = sourceRelative(Brake.pixelInset, -(FastViewSwitch.pixelInset.height * 0.775f));
	}
	
	void OnGUI()
	{
		if(Wheel.draw)
		{
			// RotateAroundPivot alters GUI.matrix, so it is restored to keep later GUI drawing
			// unrotated.
			Matrix4x4 backupMatrix = GUI.matrix;
			GUIUtility.RotateAroundPivot(-Wheel.angle, Wheel.placement.center + Wheel.deltaPivot);
			GUI.DrawTexture(Wheel.placement, Wheel.texture);
			GUI.matrix = backupMatrix;
		}
	}
	
	void loadInterface()
	{
		// Cleared first so Update triggers this build once per enable.
		requireLoad = false;
		if(setable)
		{
			ButtonScaleButtons.Visible = ButtonScaleWheel.Visible = true;
			ButtonScaleButtons.TextMsgReplace(gSys.Settings.ControlButtonSize > 0 ? "+" + gSys.Settings.ControlButtonSize.ToString() : gSys.Settings.ControlButtonSize.ToString());
			ButtonScaleWheel.TextMsgReplace(gSys.Settings.ControlWheelSize > 0 ? "+" + gSys.Settings.ControlWheelSize.ToString() : gSys.Settings.ControlWheelSize.ToString());
		}
		var sizeScreen = new Vector2(Screen.width, Screen.height);
		float szMod = gSys.Info.SizeMul;
		
		int dim = Mathf.FloorToInt(112 * szMod) + Mathf.FloorToInt(6 * szMod) * gSys.Settings.ControlButtonSize;
		Gas = buildButton("mKey_gas", "UI/Controls/steer_forward", new Vector2(0.9f, 0.45f), sizeScreen, dim);
		loadedTex.Add(Gas);

		Brake = buildButton("mKey_brake", "UI/Controls/steer_brake", new Vector2(0.75f, 0.32f), sizeScreen, dim);
		loadedTex.Add(Brake);

		Reverse = buildButton("mKey_reverse", "UI/Controls/steer_reverse", new Vector2(0.9f, 0.2f), sizeScreen, dim);
		loadedTex.Add(Reverse);

		Wheel.texture = Resources.Load<Texture2D>("UI/Controls/steer_wheel");
		Wheel.size = Mathf.FloorToInt(240 * szMod) + Mathf.FloorToInt(6 * szMod) * gSys.Settings.ControlWheelSize;
		Wheel.cornerOffset = new Vector2(Mathf.FloorToInt(25 * szMod), Mathf.FloorToInt(25 * szMod));
		Wheel.held = false;
		Wheel.placement = new Rect(Wheel.cornerOffset.x, sizeScreen.y - Wheel.size - Wheel.cornerOffset.y, Wheel.size, Wheel.size);
		Wheel.texCenter = new Vector2(Wheel.placement.x + Wheel.placement.width * 0.5f, sizeScreen.y - Wheel.placement.y - Wheel.placement.height * 0.5f);
		Wheel.angle = 0.0f;
		Wheel.draw = true;
		// The wheel's steering range is ±450 degrees.
		Wheel.toSteerAngle = new Range { Min = -450.0f, Max = 450.0f };

		FastViewReset = buildButton("mKey_camReset", "UI/Controls/cam_reset", new Vector2(0.75f, 0.4955f), sizeScreen, dim);
		FastViewReset.pixelInset = sourceRelative(Brake.pixelInset, FastViewReset.pixelInset.height * 0.775f);
		loadedTex.Add(FastViewReset);

		FastViewSwitch = buildButton("mKey_camTop", "UI/Controls/cam_top", new Vector2(0.75f, 0.1475f), sizeScreen, dim);
		FastViewSwitch.pixelInset = sourceRelative(Brake.pixelInset, -(FastViewSwitch.pixelInset.height * 0.775f));
		loadedTex.Add(FastViewSwitch);
		
		FlasherBase = Instantiate(Resources.Load<GUITexture>("UI/Controls/mKey_blink_base")) as GUITexture;
		// Centres the flasher base horizontally and lifts it by half its own height from the
		// bottom edge.
		FlasherBase.pixelInset = new Rect(sizeScreen.x * 0.5f - FlasherBase.pixelInset.width * 0.5f, FlasherBase.pixelInset.height * 0.5f, 
											FlasherBase.pixelInset.width, FlasherBase.pixelInset.height);
		loadedTex.Add(FlasherBase);
	}
	
	GUITexture buildButton(string name, string dataPath, Vector2 screenPosition, Vector2 screenSize, float dimension)
	{
		Texture2D texture = Resources.Load<Texture2D>(dataPath);
		Rect areaRelative = new Rect(axisToPixel(screenPosition.x, screenSize.x, dimension * 0.5f),
									axisToPixel(screenPosition.y, screenSize.y, dimension * 0.5f),
									dimension, dimension);
		GameObject obj = new GameObject(name);
		// With zero x/y scale the GUITexture is sized purely by its pixelInset, in screen pixels.
		obj.transform.localScale = new Vector3(0, 0, 1);
		obj.AddComponent<GUITexture>();
		obj.guiTexture.texture = texture;
		obj.guiTexture.pixelInset = areaRelative;
		loadedTex.Add(obj.guiTexture);
		return obj.guiTexture;
	}
	
	float axisToPixel(float relativePlacement, float screenAxisSize, float halfTexSize)
	{
		// Returns the pixel edge for a centred texture, e.g. 0.9 × 1280 − 56 = 1096.
		return (screenAxisSize * relativePlacement) - halfTexSize;
	}
	
	Rect sourceRelative(Rect source, float horizontalRelative)
	{
		// Keeps x and size and shifts only y by the given amount.
		return new Rect(source.x, source.y + horizontalRelative, source.width, source.height);
	}
	
	Rect rearrange(Vector2 screenPosition, Vector2 screenSize, float dimension)
	{
		return new Rect(axisToPixel(screenPosition.x, screenSize.x, dimension * 0.5f),
									axisToPixel(screenPosition.y, screenSize.y, dimension * 0.5f),
									dimension, dimension);
	}
	
	/// <summary>
	/// With remove true this component is destroyed as well. Otherwise requireLoad is set so the
	/// next allowed frame rebuilds the controls.
	/// </summary>
	public void DisableImmediate(bool remove)
	{
		if(ButtonScaleButtons && ButtonScaleWheel)
		{
			ButtonScaleButtons.Visible = ButtonScaleWheel.Visible = false;
		}
		foreach(var tex in loadedTex)
		{
			Destroy(tex.gameObject);
		}
		loadedTex = new List<GUITexture>();
		Wheel.draw = false;
		Wheel.texture = null;
		if(remove)
		{
			Destroy(this);
		}
		else
		{
			requireLoad = true;
		}
	}
}

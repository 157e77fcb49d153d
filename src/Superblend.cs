using UnityEngine;

[RequireComponent(typeof(UiTextureBuilder))]
public class Superblend : MonoBehaviour
{
	Color On = new Color(0.5f, 0.5f, 0.5f, 0.334f);
	Color Off = new Color(0.5f, 0.5f, 0.5f, 0.0f);
	
	GUITexture myTex;
	
	float bias = 0;
	float tOff = 0;
	float target = 0;
	
	// Use this for initialization
	void Start ()
	{
		myTex = guiTexture;
		target = bias = 0.0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The rate 1.334 per second makes a full fade take about 0.75 s. Clamp01 holds the end
		// state.
		myTex.color = Color.Lerp(Off, On, Mathf.Clamp01(target > 0f ? bias + (Time.time - tOff) * 1.334f : bias - (Time.time - tOff) * 1.334f));
	}
	
	public void Blend(bool state)
	{
		// An alpha of 0.167 gives bias 0.5, so the fade continues from halfway.
		bias = guiTexture.color.a / On.a;	// fade from where it stands
		tOff = Time.time;
		target = state ? 1.0f : 0.0f;
	}
}

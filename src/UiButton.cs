using UnityEngine;

public class UiButton : MonoBehaviour
{
	// Button area, on this object
	public GUITexture Area
	{
		get { return guiTexture; }
	}
	
	// Shows or hides area and text
	public bool Visible
	{
		get { return guiTexture.enabled; }
		set
		{
			guiTexture.enabled = value;
			guiText.enabled = value;
		}
	}
	
	// Puts the message on the button text
	public void TextMsgReplace(string msg)
	{
		guiText.text = msg;
	}
}

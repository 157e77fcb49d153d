// Stand-in for Unity's immediate and element GUI (Unity engine, not available here): nothing is drawn;
// GUI calls are recorded in Host.Gui, GUI.Button answers a click released inside its rect, GUITexture and
// GUIText keep what is set and GUITexture.HitTest checks its screen rect.
namespace UnityEngine
{
	public class GUIElement : Behaviour { }

	public class GUITexture : GUIElement
	{
		public Texture texture;
		public Rect pixelInset;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		public bool HitTest(Vector3 screenPosition)
		{
			Vector3 p = transform.position;
			return new Rect(p.x * Screen.width + pixelInset.x, p.y * Screen.height + pixelInset.y, pixelInset.width, pixelInset.height).Contains(screenPosition);
		}
	}

	public class GUIText : GUIElement
	{
		public string text;
		public Color color = Color.white;
		public Vector2 pixelOffset;
	}

	public static class GUI
	{
		public static bool enabled = true;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void Label(Rect position, string text)
		{
			record("Label", position, text, null);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			record("DrawTexture", position, null, image);
		}

		public static bool Button(Rect position, string text)
		{
			record("Button", position, text, null);
			Vector3 m = Input.mousePosition;
			return enabled && Input.GetMouseButtonUp(0) && position.Contains(new Vector2(m.x, Screen.height - m.y));
		}

		static void record(string kind, Rect position, string text, Texture image)
		{
			Host.Gui.Add(new Host.GuiCall { Kind = kind, Position = position, Text = text, Image = image, Matrix = matrix, Enabled = enabled });
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}

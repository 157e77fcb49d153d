/// <summary>
/// Names a single action value, AdImage.
/// </summary>
public enum ActionName
{
	AdImage
}

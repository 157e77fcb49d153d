/// <summary>
/// Declares no named values, so any value is a number cast to it.
/// </summary>
public enum Themes
{
}

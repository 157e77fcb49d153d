/// <summary>
/// Four size classes, from LD = 0 through UD = 3, in declared order.
/// </summary>
public enum ScreenSizes
{
	LD,
	MD,
	HD,
	UD
}

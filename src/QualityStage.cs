/// <summary>
/// Three quality levels, from Low = 0 through High = 2.
/// </summary>
public enum QualityStage
{
	Low,
	Medium,
	High
}

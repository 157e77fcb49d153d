using UnityEngine;

[System.Serializable]
public struct Range
{
	public float Min;
	public float Max;
	
	/// <summary>
	/// Es wird ein Wert zwischen Min und Max in einem Zahlenraum zurückgegeben. Ratio kann z.B. zwischen 0-1 liegen.
	/// </summary>
	/// <param name="ratio">
	/// A <see cref="System.Single"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Single"/>
	/// </returns>
	public  float GetRangeValue( float ratio )
	{
		// Ratios at or beyond 0 and 1 clamp to Min and Max. With Min 2, Max 6 and ratio 0.25 the
		// result is 3.
		if( ratio <= 0.0f )
			return Min;
		else if( ratio >= 1.0f )
			return Max;
		else
			return Min + ((Max-Min) * Mathf.Max( 0f, Mathf.Min( 1f, ratio )));
	}
	
	public float Convert01( float value )
	{
		// If Min equals Max, every value hits one of the clamps, so the division never sees a zero
		// Size.
		if( value <= Min )
			return 0.0f;
		else if( value >= Max )
			return 1.0f;
		else
			return ((value-Min) / Size);
	}
	
	/// <summary>
	/// Maps Min..Max onto -1..1. With Min 0, Max 10 and value 7.5: (7.5 - 5) / 5 = 0.5.
	/// </summary>
	public float ConvertMinus1( float value )
	{
		if( value <= Min )
			return -1.0f;
		else if( value >= Max )
			return 1.0f;
		else
			return ((value-Center) / SizeHalf);
	}
	
	/// <summary>
	/// Ignores Min's offset and scales by half the Size. With Min -4, Max 4 and value 2: 4 / 8 =
	/// 0.5.
	/// </summary>
	public float ConvertSymMinus1( float value )
	{
		if( value <= Min )
			return -1.0f;
		else if( value >= Max )
			return 1.0f;
		else
			return ((value * 2.0f) / Size);
	}
	
	public bool InsideIncl( float value )
	{
		return (Min <= value && Max >= value);
	}
	
	public bool InsideExcl( float value )
	{
		return (Min < value && Max > value);
	}
	
	public float Size
	{ 
		get { return (Max-Min); }
	}
	
	public float SizeHalf
	{ 
		get { return (((Max-Min))*0.5f); }
	}
	
	public float Center
	{ 
		get { return (((Max-Min)*0.5f)+Min); }
	}
}

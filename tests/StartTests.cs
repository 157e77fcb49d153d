/*
 * Checks that the example program prints the expected start and driving lines, and how Range
 * converts values at and beyond both of its ends.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// the start (the example plays the host) and the range math used throughout
public class StartTests : SceneTest
{
	[Fact]
	public void Job25_ExampleRunsTheFirstSceneThenTheDrivingLevel()
	{
		var output = new StringWriter();
		TextWriter console = Console.Out;
		// Output is captured and restored in finally, so a Main that throws cannot leave later
		// tests writing into this buffer.
		Console.SetOut(output);
		try
		{
			// Main is private and static, hence the NonPublic lookup; an exception from it arrives
			// wrapped in a TargetInvocationException.
			Assembly.Load("Example").GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		}
		finally
		{
			Console.SetOut(console);
		}
		string text = output.ToString();
		Assert.Contains("First scene loads level 'policy'", text);
		Assert.Contains("player: throttle 1.00 brake 0.00 steer 0.00 key 1 blinker Left", text);
		Assert.Matches(@"Npc_\d+ heads for waypoint wp2", text);
	}

	[Fact]
	public void Job26_RangeConvertsAndClampsAtItsEnds()
	{
		// With Min 2 and Max 6: GetRangeValue maps 0.25 to 2 + 0.25 × 4 = 3 and clamps -1 and 2 to
		// the ends, Convert01(5) is (5 - 2) / 4 = 0.75, and ConvertMinus1(5) is 0.75 × 2 - 1 =
		// 0.5.
		var range = new Range { Min = 2f, Max = 6f };
		Assert.Equal(new[] { 2f, 3f, 6f }, new[] { range.GetRangeValue(-1f), range.GetRangeValue(0.25f), range.GetRangeValue(2f) });
		Assert.Equal(new[] { 0f, 0.75f, 1f }, new[] { range.Convert01(1f), range.Convert01(5f), range.Convert01(7f) });
		Assert.Equal(new[] { -1f, 0.5f, 1f }, new[] { range.ConvertMinus1(2f), range.ConvertMinus1(5f), range.ConvertMinus1(6f) });
		// For the symmetric range 2 maps to 2 / 4 = 0.5 and -5 clamps to -1.
		var symmetric = new Range { Min = -4f, Max = 4f };
		Assert.Equal(new[] { -1f, 0.5f, 1f }, new[] { symmetric.ConvertSymMinus1(-5f), symmetric.ConvertSymMinus1(2f), symmetric.ConvertSymMinus1(4f) });
		Assert.Equal(new[] { true, false, true }, new[] { range.InsideIncl(2f), range.InsideExcl(2f), range.InsideExcl(4f) });
		Assert.Equal(new[] { 4f, 2f, 4f }, new[] { range.Size, range.SizeHalf, range.Center });
	}
}

using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// every test starts from a new empty scene: the engine stand-in is static
public abstract class SceneTest
{
	protected SceneTest()
	{
		// Clears the static engine state, so no test sees another's objects.
		Host.Reset();
	}
}

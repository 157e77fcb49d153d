/// <summary>
/// Set of IK target transforms
/// </summary>
[System.Serializable]
public struct IkTargets
{
    /// <summary>
    /// Every slot is read by Retarget on both this set and the source set, so all six must be
    /// assigned in both.
    /// </summary>
    public UnityEngine.Transform Body, Look, HandLeft, HandRight, FootLeft, FootRight;

    /// <summary>
    /// Moves the transforms themselves by copying world position and rotation from each matching
    /// source, leaving scale untouched. Because the fields are references, calling this on a copy
    /// of the struct still moves the same objects.
    /// </summary>
    public void Retarget(IkTargets newTargets)
    {
        Body.position = newTargets.Body.position;
        Body.rotation = newTargets.Body.rotation;
        Look.position = newTargets.Look.position;
        Look.rotation = newTargets.Look.rotation;
        HandLeft.position = newTargets.HandLeft.position;
        HandLeft.rotation = newTargets.HandLeft.rotation;
        HandRight.position = newTargets.HandRight.position;
        HandRight.rotation = newTargets.HandRight.rotation;
        FootLeft.position = newTargets.FootLeft.position;
        FootLeft.rotation = newTargets.FootLeft.rotation;
        FootRight.position = newTargets.FootRight.position;
        FootRight.rotation = newTargets.FootRight.rotation;
    }
}

using UnityEngine;

/// <summary>
/// Where a station's belt holds its links.
/// </summary>
public class BeltLinks : MonoBehaviour
{
    public Transform[] linkPositions;

    public Vector3 GetLinkPosition(int index)
    {
        return linkPositions[index].position;
    }
}

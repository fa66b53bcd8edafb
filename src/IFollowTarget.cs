using UnityEngine;

/// <summary>
/// Something a follower walks after: where it is and the platform it is heading for.
/// </summary>
public interface IFollowTarget
{
    Transform GetTargetPlatfrom();

    Vector3 GetPosition();
}

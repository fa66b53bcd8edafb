using UnityEngine;

/// <summary>
/// Something a follower walks after: where it is and the platform it is heading for.
/// </summary>
public interface IFollowTarget
{
    Transform GetTargetPlatform();

    Vector3 GetPosition();
}

using UnityEngine;

/// <summary>
/// The computer's input: it holds while its pawn may grow a plank and lets go when the plank is
/// near its target; now and then it aims a target's width short or long and misses.
/// </summary>
public class ARAIPlayerController : ARPlayerController
{
    private const float MISS_CHANCE = 0.25f;

    private ARBridge m_bridge;
    private float m_aim;

    public override bool CheckInput()
    {
        ARBridge bridge = m_info.activeBridge;
        if (bridge == null)
            return m_info.nextPlatform != null;

        if (bridge != m_bridge)
        {
            m_bridge = bridge;
            m_aim = Random.value < MISS_CHANCE ? m_info.nextPlatform.GetWidth() * (Random.value < 0.5f ? -1f : 1f) : 0f;
        }

        return bridge.GetState() == ARBridge.State.SCALING && bridge.DistanceToTarget() > m_aim;
    }
}

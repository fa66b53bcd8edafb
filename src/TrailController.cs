using System.Collections.Generic;
using Core.Utils;

/// <summary>
/// Keeps the caged animals of the run and the trail of those freed, in the order they joined it.
/// </summary>
public class TrailController : MonoSingleton<TrailController>
{
    private readonly List<FollowController> m_caged = new List<FollowController>();
    private readonly List<FollowController> m_trail = new List<FollowController>();

    protected override void Init()
    {
        GameEvents.AnimalUnlocked += HandleAnimalUnlocked;
        GameEvents.Reset += HandleReset;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.AnimalUnlocked -= HandleAnimalUnlocked;
        GameEvents.Reset -= HandleReset;
    }

    public void CreateCaged(FollowController follower)
    {
        m_caged.Add(follower);
    }

    /// <summary>
    /// Puts a follower freed by a failed (too long) plank at the head of the trail, as if it had
    /// been the first one freed.
    /// </summary>
    public void FakeWasFirst(FollowController follower)
    {
        m_caged.Remove(follower);
        m_trail.Remove(follower);
        m_trail.Insert(0, follower);
    }

    public int NumberOfAnimalsInTrail()
    {
        m_trail.RemoveAll(f => f == null);
        return m_trail.Count;
    }

    private void HandleAnimalUnlocked(FollowController follower)
    {
        m_caged.Remove(follower);
        if (!m_trail.Contains(follower))
        {
            m_trail.Add(follower);
        }
    }

    private void HandleReset()
    {
        m_caged.Clear();
        m_trail.Clear();
    }
}

using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

/// <summary>
/// The freed animals in the order they follow the player: each follows the player or the animal
/// before it. Their state is kept on each platform reached and put back on Continue. A run that
/// starts with an animal's platform ahead shows the notification widget for it.
/// </summary>
public class TrailController : MonoSingleton<TrailController>
{
    [SerializeField] private Transform m_container;
    [SerializeField] private AnimalNotificationWidget m_notificationPrefab;

    private readonly List<FollowController> m_trail = new List<FollowController>();

    protected override void Init()
    {
        GameEvents.AnimalUnlocked += HandleAnimalUnlocked;
        GameEvents.ArrivedAtPlatform += HandleArrivedAtPlatform;
        GameEvents.StartGame += HandleStartGame;
        GameEvents.Reset += HandleReset;
    }

    /// <summary>
    /// Continue is handled after Gameplay's handler (subscribed in Awake) has put the player back.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        GameEvents.Continue += HandleContinue;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.AnimalUnlocked -= HandleAnimalUnlocked;
        GameEvents.ArrivedAtPlatform -= HandleArrivedAtPlatform;
        GameEvents.StartGame -= HandleStartGame;
        GameEvents.Reset -= HandleReset;
        GameEvents.Continue -= HandleContinue;
    }

    /// <summary>
    /// A caged animal leaves its cage's hierarchy, so it stays when the opened cage goes.
    /// </summary>
    public void CreateCaged(FollowController follower)
    {
        follower.SetContainer(m_container);
    }

    /// <summary>
    /// An animal freed on a too-long fall is put first, right behind the player.
    /// </summary>
    public void FakeWasFirst(FollowController follower)
    {
        m_trail.Remove(follower);
        m_trail.Insert(0, follower);
    }

    public int NumberOfAnimalsInTrail()
    {
        m_trail.RemoveAll(follower => follower == null);
        return m_trail.Count;
    }

    private IFollowTarget TargetOf(int index)
    {
        return index == 0 ? (IFollowTarget)Gameplay.Instance.GetPlayerPawn() : m_trail[index - 1];
    }

    private void HandleAnimalUnlocked(FollowController follower)
    {
        if (!m_trail.Contains(follower))
            m_trail.Add(follower);
        for (int i = 0; i < m_trail.Count; i++)
            m_trail[i].SetTarget(TargetOf(i));
    }

    private void HandleArrivedAtPlatform()
    {
        foreach (var follower in m_trail)
            follower.StoreState();
    }

    private void HandleContinue()
    {
        for (int i = 0; i < m_trail.Count; i++)
        {
            if (i > 0)
                m_trail[i].SetPreviousTarget(TargetOf(i));
            m_trail[i].Revert();
        }
    }

    private void HandleStartGame()
    {
        var settings = PlankGameSettingsManager.Instance.GetGameSettings();
        if (!settings.gameplaySettings.usePlatformAnimals || settings.levelSettings.enabled || FTUE.Instance.GetActive())
            return;

        foreach (var location in WorldManager.Instance.GetLocations())
        {
            if (!SaveDataManager.GetBool("caged_animal_unlock", location.animalID))
            {
                var widget = Instantiate(m_notificationPrefab, UI.ScreenManager.Instance.GetCanvas().transform, false);
                widget.Configure(location.platformNumber, location.animalID);
                return;
            }
        }
    }

    private void HandleReset()
    {
        m_trail.Clear();
    }
}

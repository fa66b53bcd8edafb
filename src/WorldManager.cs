using Core.Utils;
using UnityEngine;
using PlatformSettings = PlankServerObjects.PlankGameSettings.GameplaySettings.PlatformSettings;
using AnimalLocation = PlankServerObjects.PlankGameSettings.GameplaySettings.PlatformAnimalSettings.Location;
using LevelLocation = PlankServerObjects.PlankGameSettings.LevelSettings.Location;

/// <summary>
/// The active world (the default one or the prehistoric one, kept in saved data) and what differs
/// by world: the platform prefabs, the platform settings and the caged animal locations.
/// </summary>
public class WorldManager : MonoSingleton<WorldManager>
{
    /// <summary>The order matches ThemeManager's theme lists.</summary>
    public enum World
    {
        DEFAULT,
        JURASSIC
    }

    private const string WORLD_KEY = "current_world";

    /// <summary>Indexed by Gameplay.PlatformID: START, SMALL, MEDIUM, LARGE, FINISH.</summary>
    [SerializeField] private Platform[] m_platforms;
    [SerializeField] private Platform[] m_prehistoricPlatforms;

    private World m_world;

    protected override void Init()
    {
        m_world = (World)SaveDataManager.GetInt(WORLD_KEY, (int)World.DEFAULT);
        GameEvents.Reset += UnlockWithKey;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.Reset -= UnlockWithKey;
    }

    /// <summary>
    /// A key collected in the run unlocks the prehistoric world when the run ends.
    /// </summary>
    private void UnlockWithKey()
    {
        if (SaveDataManager.GetBool("prehistoric_key_has_been_collected") && !SaveDataManager.GetBool("prehistoric_world_is_unlocked"))
        {
            SaveDataManager.SetBool("prehistoric_world_is_unlocked", true);
            GameEvents.SendNewWorldUnlockedEvent();
        }
    }

    public World GetWorldType()
    {
        return m_world;
    }

    /// <summary>
    /// Changes to the other world (the new-world button's press) and saves it: the start platform
    /// sinks and the new world's rises, and listeners of SwappedWorlds pick up its themes and texts.
    /// </summary>
    public void SwapWorld()
    {
        m_world = m_world == World.DEFAULT ? World.JURASSIC : World.DEFAULT;
        SaveDataManager.SetInt(WORLD_KEY, (int)m_world);
        SaveDataManager.SetBool("has_seen_new_world", true);
        Gameplay.Instance.SwapWorld();
        GameEvents.SendSwappedWorldsEvent();
    }

    public Platform GetPlatform(Gameplay.PlatformID id)
    {
        return (m_world == World.JURASSIC ? m_prehistoricPlatforms : m_platforms)[(int)id];
    }

    public PlatformSettings GetPlatformSettings(int index)
    {
        return GetPlatformSettingsList()[index];
    }

    public int NumPlatformSettings()
    {
        return GetPlatformSettingsList().Length;
    }

    public AnimalLocation[] GetLocations()
    {
        var animals = PlankGameSettingsManager.Instance.GetGameSettings().gameplaySettings.platformAnimalSettings;
        return m_world == World.JURASSIC ? animals.locationsPrehistoric : animals.locations;
    }

    public LevelLocation[] GetLevelLocations()
    {
        var levels = PlankGameSettingsManager.Instance.GetGameSettings().levelSettings;
        return m_world == World.JURASSIC ? levels.dinoLevelLocations : levels.levelLocations;
    }

    private PlatformSettings[] GetPlatformSettingsList()
    {
        var gameplay = PlankGameSettingsManager.Instance.GetGameSettings().gameplaySettings;
        return m_world == World.JURASSIC ? gameplay.platformSettingsPrehistoric : gameplay.platformSettings;
    }
}

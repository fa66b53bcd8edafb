/*
 * Sets up each non-start platform. On Start it tries, in order, to spawn the prehistoric-world
 * key, a caged animal and a prize, and stops after the key or the cage if either one spawns; the
 * platform then bounces up. Each check has two modes, chosen by whether level settings are
 * enabled. Level mode relies on the level data and the platform count. The other mode relies on
 * platform numbers, XP, session counts and elapsed time. When a level is completed, every flag
 * animator plays its intro.
 */
using System;
using Core.Utils;
using UnityEngine;
using Core.XP;
using UI;
using UI.Popups;
using PlankServerObjects;
using Core.Audio;
using LanneVik;

public class Platform : PlatformBase
{
    private const string ANIM_INTRO = "Intro";
    private const string ANIM_IDLE = "Idle";
    private const string ANIM_OUTRO = "Outro";
    private const string ANIM_HIDDEN = "Hidden";
    private const int STAGE_BONUS_GIFT = 2;

    [SerializeField] private Prize m_prizePrefab;
    [SerializeField] private Cage m_cagePrefab;
    [SerializeField] private GameObject m_keyPrefab;
    [SerializeField] private UIAnimator[] m_flags;

    protected override void Awake()
    {
        base.Awake();
        GameEvents.LevelComplete += HandleLevelComplete;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.LevelComplete -= HandleLevelComplete;
    }

    private void HandleLevelComplete()
    {
        // Skipped when no flag array is assigned.
        if (m_flags != null)
        {
            for (int i = 0; i < m_flags.Length; i++)
            {
                m_flags[i].PlayAnimation(ANIM_INTRO);
            }
        }
    }

    private bool CheckKeySpawn(PlankServerObjects.PlankGameSettings.GameplaySettings settings)
    {
        // A one-based number compared with keyPlinthNumber: with a count of 4, this platform is
        // number 5.
        int platformNumber = MonoSingleton<Gameplay>.Instance.GetNumPlatforms() + 1;

        if (settings.prehistoricWorldSettings.prehistoricWorldMasterSwitch)
        {
            bool worldAlreadyUnlocked = SaveDataManager.GetBool("prehistoric_world_is_unlocked");

            bool allConditionsMet = false;

            PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
            if (gameSettings.levelSettings.enabled)
            {
                PlankServerObjects.PlankGameSettings.LevelSettings.LevelData data = MonoSingleton<LevelManager>.Instance.GetLevelData();
                // In level mode the key can appear on the platform where the count equals the
                // level's platform total, once the level number reaches levelPrehistoricKey.
                // Example: 10 platforms, a count of 10, level 6 and a key level of 5 meet the
                // conditions.
                allConditionsMet = MonoSingleton<Gameplay>.Instance.GetNumPlatforms() == data.numberPlatforms && MonoSingleton<LevelManager>.Instance.levelNumber >= gameSettings.levelSettings.levelPrehistoricKey;
            }
            else if (platformNumber == settings.prehistoricWorldSettings.keyPlinthNumber)
            {
                //Grab required variables
                int playSessions = settings.prehistoricWorldSettings.requiredPlaySessions;
                int attemptsWithoutNew = settings.prehistoricWorldSettings.requiredAttemptsWithNoNewPet;
                int animalsNeeded = settings.prehistoricWorldSettings.requiredNumOfPets;
                int levelRequired = settings.prehistoricWorldSettings.requiredXPLevel;
                int currentLevel = MonoSingleton<XPManager>.Instance.GetLevel();
                int animalSoFar = MonoSingleton<TrailController>.Instance.NumberOfAnimalsInTrail();
                int playSessionsSoFar = SaveDataManager.GetInt("sessions_played");
                int attemptsSoFar = SaveDataManager.GetInt("sessions_without_new_animal");

                //Check all conditions are met
                if (settings.prehistoricWorldSettings.xpLevelUsedForPrehistoricUnlock)
                {
                    // In XP mode only the XP level matters; sessions, attempts and the animal
                    // count are ignored.
                    allConditionsMet = currentLevel >= levelRequired;
                }
                else
                {
                    // Otherwise all three counters must reach their thresholds. For example, 3
                    // sessions, 2 attempts and 4 animals against requirements of 3, 2 and 5 fails
                    // on the animal count.
                    allConditionsMet = playSessionsSoFar >= playSessions && attemptsSoFar >= attemptsWithoutNew && animalSoFar >= animalsNeeded;
                }
            }            

            // The conditions are evaluated even when the world is already unlocked, but nothing
            // spawns in that case. Returning true skips the animal and prize checks.
            if (worldAlreadyUnlocked == false)
            {
                if (allConditionsMet)
                {
                    // Parented to the platform with worldPositionStays false, so the prefab's
                    // position is taken relative to the platform.
                    Instantiate(m_keyPrefab, transform, false);
                    return true;
                }
            }
        }

        return false;
    }

    private void CheckPrizeSpawn(PlankServerObjects.PlankGameSettings.GameplaySettings settings)
    {
        bool allItemsUnlocked = MonoSingleton<XPManager>.Instance.HasUnlockedAllItems();
        bool bonusGiftAvailable = SaveDataManager.GetBool("bonus_prize_available");

        // No prize appears while every item is unlocked or a bonus prize is already waiting.
        if (allItemsUnlocked == false && bonusGiftAvailable == false)
        {
            PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
            if (gameSettings.levelSettings.enabled)
            {
                PlankServerObjects.PlankGameSettings.LevelSettings.LevelData data = MonoSingleton<LevelManager>.Instance.GetLevelData();

                // In level mode a prize never appears at a count of 0 or on the final platform. It
                // appears at most once while Gameplay's spawnedPrizeBox stays set.
                if (MonoSingleton<Gameplay>.Instance.GetNumPlatforms() != 0 &&
                    MonoSingleton<Gameplay>.Instance.GetNumPlatforms() != data.numberPlatforms && MonoSingleton<Gameplay>.Instance.spawnedPrizeBox == false)
                {
                    int[] levelPrizeBox = MonoSingleton<LevelManager>.Instance.GetLevelPrizeBox();
                    // Only levels listed in the active world's prize-box array can spawn a prize.
                    if (Array.IndexOf(levelPrizeBox, MonoSingleton<LevelManager>.Instance.levelNumber) != -1)
                    {
                        // The chance grows with progress. With 10 platforms, a count of 3 gives
                        // 3/9 ≈ 0.33, and a count of 9 gives 9/9 = 1.
                        float chance = MonoSingleton<Gameplay>.Instance.GetNumPlatforms() / (data.numberPlatforms - 1f);

                        float random = UnityEngine.Random.value;

                        if (random < chance)
                        {
                            MonoSingleton<Gameplay>.Instance.spawnedPrizeBox = true;
                            Instantiate(m_prizePrefab, transform);
                        }
                    }
                }
            }
            else
            {
                // Time mode; all values are epoch milliseconds.
                long currentTime = Date.GetEpochTimeMills();
                long timeSinceLastPrize = SaveDataManager.GetLong("time_since_last_prize");
                long endOfFTUETime = SaveDataManager.GetLong("end_of_ftue_time", -1);

                long timeSinceOpening = currentTime - timeSinceLastPrize;
                // A missing or non-positive end-of-FTUE time gives -1, which fails any
                // non-negative minTimePlaying. So no time-mode prize appears until the FTUE end
                // time is recorded.
                long timeSinceFTUE = endOfFTUETime <= 0 ? -1 : currentTime - endOfFTUETime;

                bool timeRequirementsMet = timeSinceOpening > settings.platformPrizeSettings.minTimeSinceLastReward;
                bool playingTimeRequirementsMet = timeSinceFTUE > settings.platformPrizeSettings.minTimePlaying;

                if (timeRequirementsMet)
                {
                    // Both time gates must pass before spawnChance is compared with a uniform
                    // random value.
                    if (playingTimeRequirementsMet && UnityEngine.Random.value < settings.platformPrizeSettings.spawnChance)
                    {
                        Instantiate(m_prizePrefab, transform);
                    }
                }
            }
        }
    }

    private bool CheckAnimalSpawn(PlankServerObjects.PlankGameSettings.GameplaySettings settings)
    {
        if (settings.usePlatformAnimals)
        {
            PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
            if (gameSettings.levelSettings.enabled)
            {
                PlankServerObjects.PlankGameSettings.LevelSettings.LevelData data = MonoSingleton<LevelManager>.Instance.GetLevelData();

                // In level mode a cage can appear only on the level's final platform. It needs a
                // location whose level matches the current one and whose animal has not been
                // freed.
                if (MonoSingleton<Gameplay>.Instance.GetNumPlatforms() == data.numberPlatforms)
                {
                    PlankServerObjects.PlankGameSettings.LevelSettings.Location[] locations = MonoSingleton<WorldManager>.Instance.GetLevelLocations();
                    for (int i = 0; i < locations.Length; i ++)
                    {
                        if (MonoSingleton<LevelManager>.Instance.levelNumber == locations[i].level)
                        {
                            string animalID = locations[i].animalID;

                            // Keyed by animal ID, so each animal stays caged until its own unlock
                            // flag is set.
                            bool hasBeenUnlocked = SaveDataManager.GetBool("caged_animal_unlock", animalID);

                            if (!hasBeenUnlocked)
                            {
                                Cage cage = Instantiate(m_cagePrefab, transform, false);
                                cage.Configure(animalID);

                                // Returns at the first cage, so at most one spawns and the prize
                                // check is skipped.
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Platform mode matches this platform's one-based number against each location's
                // platformNumber.
                int platformNumber = MonoSingleton<Gameplay>.Instance.GetNumPlatforms() + 1;

                PlankServerObjects.PlankGameSettings.GameplaySettings.PlatformAnimalSettings.Location[] locations = MonoSingleton<WorldManager>.Instance.GetLocations();
                for (int i = 0; i < locations.Length; i++)
                {
                    if (platformNumber == locations[i].platformNumber)
                    {
                        string animalID = locations[i].animalID;

                        bool hasBeenUnlocked = SaveDataManager.GetBool("caged_animal_unlock", animalID);

                        if (!hasBeenUnlocked)
                        {
                            var cageObj = Instantiate(m_cagePrefab, transform, false);
                            cageObj.Configure(animalID);

                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    protected override void Start()
    {
        base.Start();

        // Looked up in the children after base Start has run.
        m_collider = GetComponentInChildren<BoxCollider>();

        // Start platforms get no spawns and no bounce.
        if (m_isStartPlatform == false)
        {
            // The bonus-gift tutorial stage blocks all three spawn checks, but not the bounce.
            if (MonoSingleton<FTUE>.Instance.GetActive(STAGE_BONUS_GIFT) == false)
            {
                PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();
                if (!CheckKeySpawn(settings.gameplaySettings))
                {
                    if (!CheckAnimalSpawn(settings.gameplaySettings))
                    {
                        CheckPrizeSpawn(settings.gameplaySettings);
                    }
                }
            }

            StartCoroutine(BounceUp());
        }
    }
}

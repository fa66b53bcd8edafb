/*
 * Nested plain classes with public fields and no logic, one class per section and one field per
 * JSON key. Keys are matched to these field names, so renaming a field changes which key fills it.
 * A key or section missing from the payload leaves its field at 0, false or null.
 */
namespace PlankServerObjects
{
    /// <summary>
    /// The game's settings as the remote-settings server sends them, read with Newtonsoft.Json.
    /// Times marked (ms) are milliseconds; the scripts convert them. Per-world values have a
    /// prehistoric twin that WorldManager picks by the active world.
    /// </summary>
    public class PlankGameSettings : Evrario.GameSettings
    {
        public GameplaySettings gameplaySettings;
        public LevelSettings levelSettings;
        public FTUESettings ftueSettings;
        public NoAdsSettings noAdsSettings;
        public CustomisationSettings customisationSettings;
        public InventorySettings inventorySettings;

        /// <summary>
        /// Nested types live inside their section, so code names them as
        /// PlankGameSettings.GameplaySettings.PlatformSettings and so on.
        /// </summary>
        public class GameplaySettings
        {
            public float walkSpeed;
            public float maxPlankOvershoot;
            public float plankDropTime;             // (ms)
            public float zoomTime;
            /// <summary>Plank growth in units per second held.</summary>
            public float plankGrowTime;
            public float minPlankLength;
            public float fudgeFactor;
            public int numPlatformsBeforeNew;
            public int startThemeIndex;
            public bool plankWaitsForPlayerToTurn;
            public bool usePlatformAnimals;
            public bool showFreePrizeButton;
            /// <summary>
            /// A long, like the other millisecond timers below; a float holds whole milliseconds
            /// exactly only up to 2^24, about 4.6 hours.
            /// </summary>
            public long freePrizeTimer;             // (ms)
            public HelperLineSettings helperLineSettings;
            /// <summary>Entry 0 is the fallback; the others apply from their platformStart on.</summary>
            public PlatformSettings[] platformSettings;
            /// <summary>
            /// Same element type as platformSettings, so each entry carries its own platformStart,
            /// distances and size chances.
            /// </summary>
            public PlatformSettings[] platformSettingsPrehistoric;
            public PlatformAnimalSettings platformAnimalSettings;
            public PrehistoricWorldSettings prehistoricWorldSettings;
            public PlatformPrizeSettings platformPrizeSettings;

            public class HelperLineSettings
            {
                public int tutorialDistance;
                public float platformGrowTimeFactor;
                /// <summary>
                /// One level deeper than its siblings, so the JSON needs an object inside
                /// helperLineSettings to supply levelToShowFTUE.
                /// </summary>
                public HelperLineSettingsLevels helperLineSettingsLevels;

                public class HelperLineSettingsLevels
                {
                    public int levelToShowFTUE;
                }
            }

            public class PlatformSettings
            {
                public int platformStart;
                /// <summary>Offset on each axis of the diagonal step to the next platform.</summary>
                public float minDistance;
                public float maxDistance;
                /// <summary>
                /// The three size chances are independent fields, and this class places no rule on
                /// how they relate.
                /// </summary>
                public float smallPlatformProb;
                public float mediumPlatformProb;
                public float largePlatformProb;
            }

            public class PlatformAnimalSettings
            {
                public float spacing;
                public float spacingPrehistoric;
                public Location[] locations;
                public Location[] locationsPrehistoric;

                public class Location
                {
                    public string animalID;
                    /// <summary>1-based platform number the cage stands on.</summary>
                    public int platformNumber;
                }
            }

            public class PrehistoricWorldSettings
            {
                public bool prehistoricWorldMasterSwitch;
                public bool showNewWorldButtonBeforeAvailable;
                public int keyPlinthNumber;
                public bool xpLevelUsedForPrehistoricUnlock;
                public int requiredXPLevel;
                public int requiredPlaySessions;
                public int requiredAttemptsWithNoNewPet;
                public int requiredNumOfPets;
            }

            public class PlatformPrizeSettings
            {
                /// <summary>
                /// Both timers are millisecond longs, while spawnChance is a float that this class
                /// does not range-check.
                /// </summary>
                public long minTimeSinceLastReward;     // (ms)
                public long minTimePlaying;             // (ms)
                public float spawnChance;
            }
        }

        public class LevelSettings
        {
            public bool enabled;
            public int themeChangesPerLevel;
            public int levelPrehistoricKey;
            /// <summary>
            /// Each level array has a dino-prefixed counterpart of the same type, filled from its
            /// own key.
            /// </summary>
            public LevelData[] levelData;
            public LevelData[] dinoLevelData;
            /// <summary>Levels that end with a reward box.</summary>
            public int[] levelCharacters;
            public int[] dinoLevelCharacters;
            /// <summary>Levels whose platforms may hold a prize box.</summary>
            public int[] levelPrizeBox;
            public int[] dinoLevelPrizeBox;
            public Location[] levelLocations;
            public Location[] dinoLevelLocations;

            public class LevelData
            {
                public int levelStart;
                public int numberPlatforms;
            }

            /// <summary>
            /// A different type from PlatformAnimalSettings.Location: it ties an animalID to a
            /// level number instead of a platform number.
            /// </summary>
            public class Location
            {
                public int level;
                public string animalID;
            }
        }

        public class FTUESettings
        {
            public float plankGrowSpeed;
            /// <summary>
            /// Same name and unit as GameplaySettings.plankDropTime but a separate value, read from
            /// the ftueSettings object.
            /// </summary>
            public float plankDropTime;             // (ms)
            public float characterRunSpeed;
            public int planksBeforePlayButton;
            public float pauseTimer;                // (ms)
            public int numRepeatsOfFTUE2;
            public float distanceBetweenPlatforms;
            /// <summary>0 small, 1 medium, anything else large.</summary>
            public int platformType;
        }

        public class NoAdsSettings
        {
            /// <summary>
            /// Both flags are false when absent from the payload.
            /// </summary>
            public bool openSpecialPrize;
            public bool openTimedPrize;
        }

        public class CustomisationSettings
        {
            public string retentionGiveAwayGroupName;
        }

        public class InventorySettings
        {
            /// <summary>
            /// Each entry pairs an item code with a millisecond long; if the key is missing the
            /// array stays null, not empty.
            /// </summary>
            public RetentionUnlockItem[] retentionItemUnlocks;

            public class RetentionUnlockItem
            {
                public string inventoryItemCode;
                public long timeToUnlock;           // (ms)
            }
        }
    }
}

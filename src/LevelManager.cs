/*
 * Tracks level progress separately for the default and Jurassic worlds. The current level is read
 * from save data for whichever world is active. On the LevelComplete event, the active world's
 * counter goes up by one and both counters are saved. The class also picks the level data,
 * character list and prize-box list for the active world from the server game settings.
 */
using Core.Utils;
using Core.Localisation;

public class LevelManager : MonoSingleton<LevelManager>
{
    /// <summary>
    /// These cached counters are written back to save data in SetLevelComplete. The levelNumber
    /// getter reads save data directly, not these fields.
    /// </summary>
    private int m_dinoLevelNumber;
    private int m_levelNumber;

    public int levelNumber
    {
        get 
        {
            // Any world type other than the two listed falls back to the default counter.
            switch (MonoSingleton<WorldManager>.Instance.GetWorldType())
            {
                case WorldManager.World.DEFAULT:
                    return SaveDataManager.GetInt("level_number", 1);
                case WorldManager.World.JURASSIC:
                    return SaveDataManager.GetInt("dino_level_number", 1);
            }

            return SaveDataManager.GetInt("level_number", 1);
        }
        // The setter only updates the cached field for the active world. Saving happens in
        // SetLevelComplete.
        private set 
        {
            switch (MonoSingleton<WorldManager>.Instance.GetWorldType())
            {
                case WorldManager.World.DEFAULT:
                    m_levelNumber = value;
                    break;
                case WorldManager.World.JURASSIC:
                    m_dinoLevelNumber = value;
                    break;
                default:
                    m_levelNumber = value;
                    break;
            }
        }
    }

    protected override void Init()
    {
        m_levelNumber = SaveDataManager.GetInt("level_number", 1);
        m_dinoLevelNumber = SaveDataManager.GetInt("dino_level_number", 1);
        GameEvents.LevelComplete += SetLevelComplete;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.LevelComplete -= SetLevelComplete;
    }

    public PlankServerObjects.PlankGameSettings.LevelSettings.LevelData GetLevelData()
    {
        PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();

        PlankServerObjects.PlankGameSettings.LevelSettings.LevelData[] levelData = null;
        switch (MonoSingleton<WorldManager>.Instance.GetWorldType())
        {
            case WorldManager.World.JURASSIC:
                levelData = settings.levelSettings.dinoLevelData;
                break;
            default:
                levelData = settings.levelSettings.levelData;
                break;
        }

        // Starts from the first entry, so a level at or below the first levelStart still gets
        // data. Indexing entry 0 requires a non-empty array.
        PlankServerObjects.PlankGameSettings.LevelSettings.LevelData data = levelData[0];

        // Keeps the last entry whose levelStart is strictly below the current level, which relies
        // on the entries being sorted by levelStart. Example with starts 1, 5 and 10 at level 7:
        // i=0 takes the first entry, i=1 takes the second, and i=2 stops because 7 <= 10, so the
        // entry starting at 5 is returned. At level 5 the loop stops at i=1 and returns the entry
        // starting at 1.
        for (int i = 0; i < levelData.Length; i ++)
        {
            if (levelNumber <= levelData[i].levelStart)
            {
                break;
            }

            data = levelData[i];
        }

        return data;
    }

    public int[] GetLevelCharacters()
    {
        PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();
        switch (MonoSingleton<WorldManager>.Instance.GetWorldType())
        {
            case WorldManager.World.DEFAULT:
                return settings.levelSettings.levelCharacters;
            case WorldManager.World.JURASSIC:
                return settings.levelSettings.dinoLevelCharacters;
        }

        return settings.levelSettings.levelCharacters;
    }

    public int[] GetLevelPrizeBox()
    {
        PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();
        switch (MonoSingleton<WorldManager>.Instance.GetWorldType())
        {
            case WorldManager.World.DEFAULT:
                return settings.levelSettings.levelPrizeBox;
            case WorldManager.World.JURASSIC:
                return settings.levelSettings.dinoLevelPrizeBox;
        }

        return settings.levelSettings.levelPrizeBox;
    }

    public void SetLevelComplete()
    {
        // Reads the saved value for the active world, adds one, and stores the result in that
        // world's cached field.
        levelNumber += 1;

        //We should always save both
        SaveDataManager.SetInt("level_number", m_levelNumber);
        SaveDataManager.SetInt("dino_level_number", m_dinoLevelNumber);
        PlankSaveManager.Instance.Save(false);
    }
}

/*
 * Drives an animator-based progress bar for the current level. Update scrubs a fill animation to
 * the share of the level's platforms already passed, plus the share of the plank currently being
 * crossed. Arriving at a platform advances the count, and swapping worlds resets it. Start sets
 * the animator speed to zero, so the animation is only positioned by normalised time and never
 * plays on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Localisation;
using Core.Utils;
using LanneVik;

public class LevelProgressBar : MonoBehaviour
{
    private const string ANIM_XPBAR0TO100PERCENT = "XPBar0to100Percent";
    private const int STAGE_BONUS_GIFT = 2;

    [SerializeField] private Text m_levelFrom;
    [SerializeField] private Text m_levelTo;
    [SerializeField] private Image m_fillBar;
    [SerializeField] protected Animator m_barAnim;

    private int m_plankNumber;
    private PlankServerObjects.PlankGameSettings.LevelSettings.LevelData m_level;
    private bool m_tutorialActive;

	private void Awake()
	{
		GameEvents.ArrivedAtPlatform += GameEvents_ArrivedAtPlatform;
		GameEvents.SwappedWorlds += GameEvents_SwappedWorlds;
	}

	private void OnDestroy()
	{
		GameEvents.ArrivedAtPlatform -= GameEvents_ArrivedAtPlatform;
		GameEvents.SwappedWorlds -= GameEvents_SwappedWorlds;
	}

    private void Update()
    {
        if (MonoSingleton<FTUE>.Instance.GetActive(STAGE_BONUS_GIFT) == false)
        {
            // Read as a float so the division below is not integer division.
            float platformNumber = m_level.numberPlatforms;
            // Example: with 10 platforms, 3 reached and a plank progression of 0.5, the position
            // is 3/10 + 0.5 × 0.1 = 0.35 of the animation.
            float percentageComplete = (m_plankNumber / platformNumber);
            percentageComplete += MonoSingleton<Gameplay>.Instance.GetPlankProgression() * (1f / platformNumber);
            m_barAnim.Play(ANIM_XPBAR0TO100PERCENT, 0, percentageComplete);
        }
    }

    private void GameEvents_ArrivedAtPlatform()
    {
        // While the bonus-gift tutorial stage is active, an arrival only sets a flag. The first
        // arrival after the stage ends clears that flag instead of counting, so the tutorial
        // platform never adds to the tally.
        if (MonoSingleton<FTUE>.Instance.GetActive(STAGE_BONUS_GIFT) == false)
        {
            if (m_tutorialActive == false)
            {
                m_plankNumber++;
            }
            else
            {
                m_tutorialActive = false;
            }
        }
        else
        {
            m_tutorialActive = true;
        }
    }

	/// <summary>
	/// The new world's level data and labels are taken, and its tally starts from its start platform.
	/// </summary>
	private void GameEvents_SwappedWorlds()
	{
		m_level = MonoSingleton<LevelManager>.Instance.GetLevelData();
		m_plankNumber = 0;
		m_levelFrom.text = MonoSingleton<LevelManager>.Instance.levelNumber.ToString();
        m_levelTo.text = (MonoSingleton<LevelManager>.Instance.levelNumber + 1).ToString();
	}

    private void Start()
    {
        m_barAnim.speed = 0f;
        m_level = MonoSingleton<LevelManager>.Instance.GetLevelData();
        m_levelFrom.text = MonoSingleton<LevelManager>.Instance.levelNumber.ToString();
        m_levelTo.text = (MonoSingleton<LevelManager>.Instance.levelNumber + 1).ToString();
    }
}

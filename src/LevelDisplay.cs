/*
 * Shows the current level number with a localised label. The display is active only while level
 * settings are enabled, and it refreshes on Awake, on OnEnable and on every game reset.
 */
using UnityEngine;
using Core.Localisation;
using Core.Utils;

public class LevelDisplay : MonoBehaviour
{
    [SerializeField] private TextMesh m_levelNumber;
    [SerializeField] private TextMesh m_level;

    private void Awake()
    {
        UpdateLevelText();

        // Removed again in OnDestroy, so the static event keeps no handler on a destroyed display.
        GameEvents.Reset += UpdateLevelText;
    }

    private void OnDestroy()
    {
        GameEvents.Reset -= UpdateLevelText;
    }

    private void UpdateLevelText()
    {
        PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();

        gameObject.SetActive(settings.levelSettings.enabled);

        m_levelNumber.text = MonoSingleton<LevelManager>.Instance.levelNumber.ToString();
        m_level.text = TextManager.Get("PlatformStart.Level");
    }

    private void OnEnable()
    {
        UpdateLevelText();
    }
}

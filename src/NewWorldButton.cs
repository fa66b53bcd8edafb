/*
 * Sets up the prehistoric-world button from server settings and save data, both on Start and
 * whenever a new world is unlocked. The button is shown only when the master switch is on and the
 * world is either already unlocked or set to be shown early. While the world is locked, the button
 * cannot be clicked and shows the required level. Otherwise it plays an animation that depends on
 * which world is active and on whether the new world has been seen.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Utils;
using Core.Localisation;

public class NewWorldButton : BaseBehaviour
{
    private const string LEVEL_TEXT = "StartScreen.Level";
    private const string WORLD_LOCKED_ANIM = "PrehistoricWorldLocked";
    private const string NEW_WORLD_ANIM = "PrehistoricWorldButton";
    private const string NEW_WORLD_NOT_SEEN_YET_ANIM = "PrehistoricWorldUnlocked";
    private const string OLD_WORLD_ANIM = "OldWorld";

    [SerializeField] private GameObject m_activeObject;
    [SerializeField] private CanvasGroup m_canvasGroup;
    [SerializeField] private Button m_buttonComponent;
    [SerializeField] private Text m_newWorldText;
    [SerializeField] private Text m_oldWorldText;
    [SerializeField] private GameObject m_newWorldImage;
    [SerializeField] private GameObject m_oldWorldImage;
    [SerializeField] private Text m_requiredLevelText;

    private Animator m_animator;

    protected override void Start()
    {
        base.Start();
        UpdateButtonUsabilityState();
    }

    protected override void Awake()
    {
        base.Awake();
        GameEvents.NewWorldUnlocked += UpdateButtonUsabilityState;
        m_animator = GetComponent<Animator>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.NewWorldUnlocked -= UpdateButtonUsabilityState;
    }

    public void UpdateButtonUsabilityState()
    {
        PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();
        PlankServerObjects.PlankGameSettings.GameplaySettings gameplaySettings = settings.gameplaySettings;

        bool showButton = gameplaySettings.prehistoricWorldSettings.showNewWorldButtonBeforeAvailable;
        bool masterSwitchOn = gameplaySettings.prehistoricWorldSettings.prehistoricWorldMasterSwitch;
        bool hasUnlockedDinoWorld = SaveDataManager.GetBool("prehistoric_world_is_unlocked");

        // The conditional applies after the ||, so this reads as (unlocked or show early) ? master
        // switch : false. Example: an unlocked world with the master switch off gives false, which
        // hides the button.
        bool buttonIsActive = hasUnlockedDinoWorld || showButton ? masterSwitchOn : false;
        m_activeObject.SetActive(buttonIsActive);

        if (buttonIsActive)
        {
            if (showButton && !hasUnlockedDinoWorld)
            {
                // Disabling the Button component blocks clicks while the locked state stays
                // visible.
                m_buttonComponent.enabled = false;
                int requiredLevel = gameplaySettings.prehistoricWorldSettings.requiredXPLevel;

                // With level settings on, the key's level replaces the XP level in the requirement
                // label.
                if (settings.levelSettings.enabled)
                {
                    requiredLevel = settings.levelSettings.levelPrehistoricKey;
                }

                m_requiredLevelText.text = string.Format(TextManager.Get(LEVEL_TEXT), requiredLevel);
                m_requiredLevelText.gameObject.SetActive(true);
                m_animator.Play(WORLD_LOCKED_ANIM, 0, -1f);
            }
            else
            {
                m_buttonComponent.enabled = true;
                m_requiredLevelText.gameObject.SetActive(false);
                // Any world other than DEFAULT counts as prehistoric here.
                bool activeWorldIsPrehistoric = MonoSingleton<WorldManager>.Instance.GetWorldType() != WorldManager.World.DEFAULT;
                if (!activeWorldIsPrehistoric)
                {
                    // This flag picks between the plain new-world animation and the
                    // unlocked-but-not-yet-seen one.
                    if (SaveDataManager.GetBool("has_seen_new_world", false))
                    {
                        m_animator.Play(NEW_WORLD_ANIM, 0, -1f);
                    }
                    else
                    {
                        m_animator.Play(NEW_WORLD_NOT_SEEN_YET_ANIM, 0, -1f);
                    }
                }
                else
                {
                    m_animator.Play(OLD_WORLD_ANIM, 0, -1f);
                }
            }
        }

        //Hides level text if it's not being used to determind the unlocking
        Color textCol = m_requiredLevelText.color;
        // Only the alpha changes, so the label stays active but becomes invisible when XP level is
        // not the unlock rule.
        textCol.a = gameplaySettings.prehistoricWorldSettings.xpLevelUsedForPrehistoricUnlock ? 1f : 0f;
        m_requiredLevelText.color = textCol;
    }
}

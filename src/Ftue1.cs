/*
 * Drives the first tutorial. On Start it either skips to the start screen, when "tutorial_played"
 * is saved, or shows its content, pushes the gameplay screen with a disabled Lets Play button,
 * applies its theme and starts Gameplay's FTUE1 loop. FTUE.UpdateTutorialState drives the hand
 * animation through UpdateFTUEHand. EnableLetsPlayButton and then OnLetsPlayPressed set the
 * PlayHasBeenPressed flag that FTUE reads. CancelFTUE hides the content and saves the flag, so
 * later starts skip the tutorial.
 */
using Core.Audio;
using Core;
using Core.Utils;
using Evrario.Utils;
using UI;
using UnityEngine;


public class FTUE1 : MonoSingleton<FTUE1>
{
    private const string ANIM_HANDPRESSING = "HandPress";
    private const string ANIM_HANDWAITING = "HandIdle";

    private const string ANIM_NORMAL = "Normal";
    private const string ANIM_HIGHLIGHTED = "Highlighted";
    private const string ANIM_PRESSED = "Pressed";
    private const string ANIM_DISABLED = "Disabled";

    private GameObject m_ftueGameObject;
    private bool m_onCooldown = false;

    /// <summary>
    /// UpdateFTUEHand reacts only to hold and release. AIM_INSTRUCTION and any other value leave
    /// the hand animation unchanged.
    /// </summary>
    public const int HOLD_INSTRUCTION = 0;
    public const int RELEASE_INSTRUCTION = 1;
    public const int AIM_INSTRUCTION = 2;


    [SerializeField]
    private UIAnimator m_letsPlayButton;

    [SerializeField]
    private UIAnimator m_ftueHand;

    [SerializeField]
    private GameObject m_ftueContent = null;

    [SerializeField]
    private Theme m_ftueTheme;

    private bool m_playHasBeenPressed = false;
    public bool PlayHasBeenPressed {get { return m_playHasBeenPressed; }}


    protected override void Init()
    {
    }

    /// <summary>
    /// This reads only the saved flag and ignores whether the object is active.
    /// </summary>
    public bool GetActive()
    {
        bool localTutorialPlayed = SaveDataManager.GetBool("tutorial_played");
        return (!localTutorialPlayed);
    }

    protected override void Awake()
    {
        base.Awake();

        EvrarioEvents.GameSettingsUpdated += HandleReceivedGameSettings;
    }

    protected override void Start()
    {
        base.Start();

        if (SaveDataManager.GetBool("tutorial_played") == true)
        {
            m_ftueContent.SetActive(false);
            
            PlankScreenManager.PushScreen(ScreenID.START_SCREEN);
        }
        else
        {
            Begin();
        }
    }


    private void Begin()
    {
        m_ftueContent.SetActive(true);
        
        PlankScreenManager.PushScreen(ScreenID.GAMEPLAY_SCREEN);
        // The button stays in its disabled animation state until EnableLetsPlayButton plays the
        // normal one.
        m_letsPlayButton.PlayAnimation(ANIM_DISABLED);
        transform.SetAsLastSibling();

        m_ftueTheme.ApplyAll(1);

        MonoSingleton<Gameplay>.Instance.StartFTUE1Loop();
    }

    public void UpdateFTUEHand(int instruction)
    {
        if (instruction == HOLD_INSTRUCTION)
        {
            // After OnLetsPlayPressed hides the hand, isActiveAndEnabled is false, so later
            // instructions are ignored.
            if (m_ftueHand.isActiveAndEnabled)
            {
                m_ftueHand.PlayAnimation(ANIM_HANDPRESSING);
            }
        }
        else if (instruction == RELEASE_INSTRUCTION)
        {
            if (m_ftueHand.isActiveAndEnabled)
            {
                m_ftueHand.PlayAnimation(ANIM_HANDWAITING);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        EvrarioEvents.GameSettingsUpdated -= HandleReceivedGameSettings;
    }




    private void HandleReceivedGameSettings()
    {
    }

    public void EnableLetsPlayButton()
    {
        m_letsPlayButton.PlayAnimation(ANIM_NORMAL);
        transform.SetAsLastSibling();
    }

    public void OnLetsPlayPressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, Core.Audio.Tags.Id.UI, 1.0f);
        // Nothing in this class clears the flag once it is set.
        m_playHasBeenPressed = true;

        m_letsPlayButton.gameObject.SetActive(false);
        m_ftueHand.gameObject.SetActive(false);
    }



    public void CancelFTUE()
    {
        m_ftueContent.SetActive(false);
        // FTUE2 writes the same key, so cancelling either tutorial marks the tutorial as played
        // for both on later starts.
        SaveDataManager.SetBool("tutorial_played", true);
    }
}

/*
 * Drives the second tutorial, which shows a hand animation together with one text message chosen
 * by instruction. Start mirrors the first tutorial: a saved "tutorial_played" flag sends the
 * player to the start screen, and otherwise Begin shows the content, applies the theme and starts
 * Gameplay's FTUE2 loop. In the combined group, FTUE switches this object on after the first
 * tutorial, so the gameplay screen is not pushed a second time. Instructions arrive through
 * ShowTutorial, and CancelFTUE hides the content and saves the shared flag.
 */
using Core.Audio;
using Core;
using Core.Utils;
using Evrario.Utils;
using UI;
using UnityEngine;


public class FTUE2 : MonoSingleton<FTUE2>
{
    private const string ANIM_HANDPRESSING = "HandPressingRepeatedly2";
    private const string ANIM_HANDHOLDING = "HandPress";
    private const string ANIM_HANDRELEASING = "HandLiftOff";
    private const string ANIM_HIDE = "HandHiding";

    private GameObject m_ftueGameObject;
    private bool m_onCooldown = false;

    /// <summary>
    /// The instruction values also index m_text_messages in ShowTutorial. HOLD2 and KEEP_HOLDING
    /// play the same hand animation.
    /// </summary>
    public const int HOLD_INSTRUCTION = 0;
    public const int RELEASE_INSTRUCTION = 1;
    public const int KEEP_HOLDING_INSTRUCTION = 2;
    public const int HOLD2_INSTRUCTION = 3;
    public const int NULL_INSTRUCTION = 4;


    [SerializeField]
    private UIAnimator m_ftueHand;

    [SerializeField]
    private GameObject m_ftueContent = null;

    [SerializeField]
    private GameObject[] m_text_messages;


    [SerializeField]
    private Theme m_ftueTheme;

    private bool m_playHasBeenPressed = false;
    public bool PlayHasBeenPressed { get { return m_playHasBeenPressed; } }


    protected override void Init()
    {
    }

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
        
        // In the combined group, FTUE1 already pushed the gameplay screen, so it is skipped here.
        if (MonoSingleton<FTUEABGameSettings>.Instance.GetChosenFTUEID() != FTUE.FTUEBOTH_ID)
        {
            PlankScreenManager.PushScreen(ScreenID.GAMEPLAY_SCREEN);
        }

        transform.SetAsLastSibling();

        m_ftueTheme.ApplyAll(1);

        MonoSingleton<Gameplay>.Instance.StartFTUE2Loop();
    }

    public void UpdateFTUEHand(int instruction)
    {
        // When the hand is inactive, every instruction is ignored.
        if (m_ftueHand.isActiveAndEnabled)
        {
            switch (instruction)
            {
                case HOLD_INSTRUCTION:
                    m_ftueHand.PlayAnimation(ANIM_HANDPRESSING);
                    break;
                case HOLD2_INSTRUCTION:
                    m_ftueHand.PlayAnimation(ANIM_HANDHOLDING);
                    break;
                case RELEASE_INSTRUCTION:
                    m_ftueHand.PlayAnimation(ANIM_HANDRELEASING);
                    break;
                case KEEP_HOLDING_INSTRUCTION:
                    m_ftueHand.PlayAnimation(ANIM_HANDHOLDING);
                    break;
                case NULL_INSTRUCTION:
                    m_ftueHand.PlayAnimation(ANIM_HIDE);
                    break;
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


    /// <summary>
    /// For example, instruction 2 shows m_text_messages[2]. NULL_INSTRUCTION (4) shows a message
    /// only if the array has at least five entries. A negative or out-of-range value leaves every
    /// message hidden.
    /// </summary>
    public void ShowTutorial(int instruction)
    {
        UpdateFTUEHand(instruction);

        // Hiding everything first ensures at most one message is visible afterwards.
        for (int i = 0; i < m_text_messages.Length; i++) 
        {
            m_text_messages[i].SetActive(false);
        }

        for (int i = 0; i < m_text_messages.Length; i++)
        {
            if (i == instruction)
            {
                m_text_messages[i].SetActive(true);
            }
        }
    }

    public void CancelFTUE()
    {
        m_ftueContent.SetActive(false);
        // This is the same key FTUE1 saves, so either tutorial's cancel makes both skip on later
        // starts.
        SaveDataManager.SetBool("tutorial_played", true);
    }
}

/*
 * Runs one of two tutorial objects, FTUE1 or FTUE2, chosen by the A/B group id from
 * FTUEABGameSettings. On Start it turns on a single tutorial's GameObject. When the group asks for
 * both, it starts with the first, and TransitionOrEndTutorial later switches to the second or
 * tells Gameplay the tutorial is finished. Other callers pass instructions, button enabling and
 * cancellation through here, and each is forwarded to whichever child is currently active in the
 * hierarchy. GetActive combines that activity with the saved "tutorial_played" flag.
 */
using Core;
using Core.Utils;
using UnityEngine;


public class FTUE : MonoSingleton<FTUE>
{
	protected override void Init()
	{
	}

    public const int FTUE1_ID = 0;
    public const int FTUE2_ID = 1;
    public const int FTUEBOTH_ID = 2;
    public const int FTUE_NULL_ID = -1;

    /// <summary>
    /// Tutorial stages checked during play; the colour swap holds while either tutorial runs.
    /// </summary>
    public static class InlevelFTUE
    {
        public const int COLOUR_SWAP = FTUEBOTH_ID;
    }

    /// <summary>
    /// FTUEBOTH_ID means either tutorial counts. Once "tutorial_played" is saved as true, the
    /// result is false even if a tutorial object is still active.
    /// </summary>
    public bool GetActive(int ftueNum = FTUEBOTH_ID)
    {
        bool performTutorialFTUE;
        if (ftueNum == FTUEBOTH_ID)
        {
            performTutorialFTUE = FTUEIsActive(FTUE1_ID) || FTUEIsActive(FTUE2_ID);
        }
        else
        {
            performTutorialFTUE = FTUEIsActive(ftueNum);
        }

        bool localTutorialPlayed = SaveDataManager.GetBool("tutorial_played");
        return performTutorialFTUE && (!localTutorialPlayed);
    }

    /// <summary>
    /// Any id other than FTUE1_ID, including FTUE_NULL_ID, falls through to the second tutorial.
    /// </summary>
    private bool FTUEIsActive(int ftueNum)
    {
        if (ftueNum == FTUE1_ID)
        {
            return m_ftue1.gameObject.activeInHierarchy;
        }

        return m_ftue2.gameObject.activeInHierarchy;
    }

    [SerializeField]
    private FTUE1 m_ftue1;

    [SerializeField]
    private FTUE2 m_ftue2;

    /// <summary>
    /// This is true only while the first tutorial is active and its button has been pressed; the
    /// second tutorial's flag is never consulted.
    /// </summary>
    public bool PlayHasBeenPressed
    {
        get { 	return m_ftue1.gameObject.activeInHierarchy
                        && m_ftue1.PlayHasBeenPressed;}
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        // Being the last sibling makes this object draw above its siblings under the same UI
        // parent.
        transform.SetAsLastSibling();

        EnableCorrectTutorial();		

    }

    private void EnableCorrectTutorial()
    {
        int id = MonoSingleton<FTUEABGameSettings>.Instance.GetChosenFTUEID();
        // Group C starts with the first tutorial; the second arrives later through
        // TransitionOrEndTutorial.
        if (id == FTUEBOTH_ID)
        {
            id = FTUE1_ID;
        }

        EnableTutorial(id);

        // For FTUE_NULL_ID, EnableTutorial has just deactivated both children, so the start screen
        // is pushed here instead.
        if (id != FTUE1_ID && id != FTUE2_ID)
        {
            PlankScreenManager.PushScreen(ScreenID.START_SCREEN);

        }
    }


    public void TransitionOrEndTutorial()
    {
        int id = MonoSingleton<FTUEABGameSettings>.Instance.GetChosenFTUEID();
        if (id == FTUEBOTH_ID)
        {
            EnableTutorial(FTUE2_ID);
        }
        else
        {
            MonoSingleton<Gameplay>.Instance.FinishFTUE();
        }
    }

    /// <summary>
    /// At most one child ends up active, and any unknown id deactivates both.
    /// </summary>
    private void EnableTutorial(int ftueID)
    {
        m_ftue1.gameObject.SetActive(ftueID == FTUE1_ID);
        m_ftue2.gameObject.SetActive(ftueID == FTUE2_ID);
    }

    public void UpdateTutorialState(int instruction)
    {
        if (m_ftue1.gameObject.activeInHierarchy)
        {
            m_ftue1.UpdateFTUEHand(instruction);
        }
        if (m_ftue2.gameObject.activeInHierarchy)
        {
            m_ftue2.ShowTutorial(instruction);
        }
    }

    public void EnableLetsPlayButton()
    {
        transform.SetAsLastSibling();
        if (m_ftue1.gameObject.activeInHierarchy)
        {
            m_ftue1.EnableLetsPlayButton();
        }
    }

    public void CancelFTUE()
    {
        if (m_ftue1.gameObject.activeInHierarchy)
        {
            m_ftue1.CancelFTUE();
        }
        if (m_ftue2.gameObject.activeInHierarchy)
        {
            m_ftue2.CancelFTUE();
        }
    }
}

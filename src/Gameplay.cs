/*
 * Runs the core plank-crossing loop: holding input grows a bridge from the current platform toward
 * the next one, releasing it rotates it down, the result is graded, and a coroutine walks the
 * player across before the next platform is spawned or the run ends. Update is a per-frame state
 * machine driven by the flags m_scaleBridge, m_dropBridge and m_walking. WalkToPlatform calls
 * GeneratePlatform, which makes the next platform active, spawns a new one diagonally away, starts
 * the camera zoom and may start a theme. The two tutorial coroutines watch the same flags to step
 * their prompts. Every event subscription made in Awake is removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;                 
using Core.Analytics;
using UnityEngine;
using Application = UnityEngine.Application;
using UnityEngine.UI;
using Core.Audio;
using Core.Utils;
using UI;
using UI.Popups;
using UnityEngine.Networking;

public class Gameplay : MonoSingleton<Gameplay>
{
    /// <summary>
    /// Upper limit for the pitch-up ladder loop volume; LadderLoopSFXVolume clamps to it.
    /// </summary>
    const float LADDER_LOOP_MAX_VOLUME = 0.15f;
    /// <summary>
    /// Volume is the bridge length times 1/4, so a plank of length 0.6 already reaches the 0.15
    /// cap.
    /// </summary>
    const float LADDER_LOOP_VOLUME_SCALE = 1.0f / 4.0f;
    const float LADDER_LOOP_MINIMUM_PITCH = 1.0f;
    /// <summary>
    /// Pitch is 1 + length/8, so a plank of length 8 plays the loop at pitch 2.
    /// </summary>
    const float LADDER_LOOP_PITCH_SCALE = 1.0f / 8.0f;

    /// <summary>
    /// Fade time SwitchToFirstGameplayTheme passes to the theme manager when the tutorial ends.
    /// </summary>
    const float TIME_TO_FADE_FROM_TUTORIAL_COLOUR_SCHEME = 0.3f;

    /// <summary>
    /// RemoveOldPlatformsAndBridges trims the tracked platforms to this count, oldest first.
    /// </summary>
    const int MAX_PLATFORMS_ACTIVE = 15;

    /// <summary>
    /// Key passed to WorldManager.GetPlatform to choose which platform prefab to spawn.
    /// </summary>
    public enum PlatformID
    {
        START = 0,
        SMALL,
        MEDIUM,
        LARGE,
        FINISH,
        NUM_OF
    };

    [SerializeField] private Bridge          m_bridgePrefab         = null;
    [SerializeField] private TapeMeasure     m_tapeMeasure           = null;
    [SerializeField] private Camera          m_camera                = null;
    [SerializeField] private Canvas          m_gameplayCanvas        = null;
    [SerializeField] private PlayerPawn      m_player                = null;
    /// <summary>
    /// GeneratePlatform overwrites this on every call, so the inspector value applies only until
    /// the first platform is generated.
    /// </summary>
    [SerializeField] private int             m_numPlatformsBeforeNewTheme = 5;
    /// <summary>
    /// Update uses this as a rate, adding it times deltaTime to the bridge's Y scale on each held
    /// frame, so 6 means 6 units per second.
    /// </summary>
    [SerializeField] private float           m_plankGrowTime         = 6.0f;
    /// <summary>
    /// Multiplies the grow rate while the tape measure is active, e.g. 6 × 0.5 gives 3 units per
    /// second.
    /// </summary>
    [SerializeField] private float           m_helperPlankGrowTimeFactor = 1.0f;
    [SerializeField] private float           m_zoomTime              = 1.0f;
    [SerializeField] private float           m_plankDropTime         = 0.5f;
    /// <summary>
    /// Distance past the next platform's centre at which a still-held plank drops on its own.
    /// </summary>
    [SerializeField] private float           m_maxPlankOvershoot     = 2.0f;
    [SerializeField] private float           m_walkSpeed             = 4.0f;
    /// <summary>
    /// Added to the bridge's scale after a too-long release and subtracted after a too-short one,
    /// along the bridge's up vector.
    /// </summary>
    [SerializeField] private float           m_fudgeFactor           = 0f;

    /// <summary>
    /// Starts true, so Update does nothing until HandleStartGame clears it; set again when the
    /// player falls.
    /// </summary>
    private bool                            m_gameOver              = true;
    /// <summary>
    /// Cached by BridgeFall so the same body can be made non-kinematic after the delay.
    /// </summary>
    private Rigidbody                       m_activeBridgeRigidbody = null;
    
    /// <summary>
    /// These three are copied from the tutorial settings when either tutorial coroutine starts, and
    /// replace the normal values while tutorial 1 is active.
    /// </summary>
    private float                           m_ftuePlankGrowSpeed = 0f;
    private float                           m_ftuePlankDropTime = 0f;
    private float                           m_ftueCharacterRunSpeed = 0f;

    /// <summary>
    /// The bridge being grown, dropped or walked; null between crossings, which is what makes
    /// Update create a new one on the next hold.
    /// </summary>
    private Bridge                          m_activeBridge          = null;
    /// <summary>
    /// Every bridge created; trimmed together with m_platforms and destroyed in Reset.
    /// </summary>
    private List<Bridge>                    m_bridges               = new List<Bridge>();

    /// <summary>
    /// The platform the player stands on; the bridge and tape measure are parented to it.
    /// </summary>
    private Platform                        m_activePlatform        = null;    
    private Platform                        m_nextPlatform          = null;
    
    /// <summary>
    /// Holds every generated platform but not the start platform, so Reset and trimming never
    /// destroy the start platform.
    /// </summary>
    private List<Platform>                  m_platforms             = new List<Platform>();

    /// <summary>
    /// The start transforms below are captured in Awake and restored by Reset.
    /// </summary>
    private Vector3                         m_playerStartPos        = Vector3.zero;
    private Vector3                         m_cameraStartPos        = Vector3.zero;
    private Quaternion                      m_playerStartRot        = Quaternion.identity;
    private float                           m_cameraZoom            = 0f;
    private float                           m_defaultFixedDeltaTime = 0f;

    /// <summary>
    /// Set when a landed plank is graded and consumed when its drop finishes, then reset to NONE.
    /// </summary>
    private ScoreMarker.Grade               m_plankQuality          = ScoreMarker.Grade.NONE;

    /// <summary>
    /// True from the frame a bridge is created until the release branch of Update runs, which
    /// therefore fires once per plank.
    /// </summary>
    private bool                            m_scaleBridge           = false;
    private bool                            m_dropBridge            = false;
    private bool                            m_walking               = false;
    private bool                            m_levelComplete         = false;
    /// <summary>
    /// Chooses the diagonal direction of the next platform and flips after each successful
    /// crossing; true places it at +x.
    /// </summary>
    private bool                            m_side                  = true;

    /// <summary>
    /// Number of perfect landings in a row; it raises the perfect score and picks the combo sound.
    /// </summary>
    private int                             m_consecutivePerfects   = 0;
    enum State { MADE_IT, TOO_SHORT, TOO_LONG }
    /// <summary>
    /// Result of the last graded plank; read by WalkToPlatform, BridgeFall's caller and the
    /// HasFailed/WasTooLong queries.
    /// </summary>
    private State                           m_plankLengthState      = State.MADE_IT;

    /// <summary>
    /// Platform count at which a landing also takes a shared-moment snapshot.
    /// </summary>
    const int SCREEN_SHOT_PLATFORM = 3;

    // Start bridge drop state
    private float                           m_dropTimer             = 0f;
    /// <summary>
    /// Makes Update grow the plank with no touch while set; Update clears it when the plank reaches
    /// the next platform's centre, and FTUE1Loop waits for that.
    /// </summary>
    private bool                            m_ftueMouseDown         = false;
    /// <summary>
    /// True while the last input event was a DOWN press, false after any other press type.
    /// </summary>
    private bool                            m_touch                 = false;

    /// <summary>
    /// While set, Update will not grow a plank; cleared by OnExitHelperPopup.
    /// </summary>
    private bool                            m_showingHelperPopup    = false;
    /// <summary>
    /// Lets GetThemeProgression tell the platform a theme began on from the one that completes the
    /// previous theme.
    /// </summary>
    private bool                            m_isFirstPlatformInTheme = false;
    
    /// <summary>
    /// Last theme progression computed; returned unchanged while the game is over.
    /// </summary>
    private float                           m_progression           = 0f;

    /// <summary>
    /// Set only from the snapshot callback, so failed or pending snapshots are retried on later
    /// walks.
    /// </summary>
    bool                                    m_takenSharedMomentScreenGrab = false;
    Platform                                m_startPlatform = null;

    /// <summary>
    /// Fetched in HandleStartGame; numberPlatforms decides when the finish platform spawns and when
    /// the level ends.
    /// </summary>
    private PlankServerObjects.PlankGameSettings.LevelSettings.LevelData m_level;

    /// <summary>
    /// Clear gap to the next platform, recorded in GeneratePlatform for analytics.
    /// </summary>
    private float                           m_platformDistance      = 0f;

    /// <summary>
    /// Counted by OnAnimalUnlocked and read by SessionEnd; SessionStart clears it.
    /// </summary>
    private int                             m_animalsUnlockedThisSession = 0;

    /// <summary>
    /// Cleared at the start of each run.
    /// </summary>
    public bool spawnedPrizeBox { get; set; } = false;

    // Collision data for analytics
    private float m_failDist = 0.0f;
    /// <summary>
    /// Together with m_failDist, recorded on every graded release, not only on failures.
    /// </summary>
    private float m_failSize = 0.0f;

    protected override void Init()
    {

    }

    /// <summary>
    /// Awake stores the starting camera and player transforms before anything moves them, so Reset
    /// can restore them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_cameraStartPos = m_camera.transform.position;
        m_cameraZoom = m_camera.orthographicSize;
        m_playerStartPos = m_player.transform.position;
        m_playerStartRot = m_player.transform.rotation;

        m_tapeMeasure.gameObject.SetActive(false);

        // Kept so it can be read back through DefaultFixedDeltaTime.
        m_defaultFixedDeltaTime = Time.fixedDeltaTime;

        CrossPromotionBanner.ConfigureCrossPromotionBannerAds("banner");

        // Each handler added here is removed in OnDestroy, so a destroyed instance is never called
        // by these static events.
        GameEvents.StartGame += HandleStartGame;
        GameEvents.Reset += Reset;
        GameEvents.Continue += HandleContinue;
        GameEvents.ShowTapeMeasure += HandleShowTapeMeasure;

        GameEvents.NewWorldUnlocked += RemoveKeyAboveHead;
        GameEvents.AnimalUnlocked += OnAnimalUnlocked;
        GameEvents.KeyCollected += ShowKeyFloatingOverPlayersHead;

        InputEvents.Input += HandleInputEvent;
    }

    /// <summary>
    /// Called for every input event, so m_touch tracks whether the screen is currently held.
    /// </summary>
    void HandleInputEvent(InputEvents.PressType press)
    {
        m_touch = (press == InputEvents.PressType.DOWN);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.StartGame -= HandleStartGame;
        GameEvents.Reset -= Reset;
        GameEvents.ShowTapeMeasure -= HandleShowTapeMeasure;
        GameEvents.Continue -= HandleContinue;

        GameEvents.NewWorldUnlocked -= RemoveKeyAboveHead;
        GameEvents.AnimalUnlocked -= OnAnimalUnlocked;
        GameEvents.KeyCollected -= ShowKeyFloatingOverPlayersHead;

        InputEvents.Input -= HandleInputEvent;
    }
    /// <summary>
    /// Counts platforms generated this run; GeneratePlatform increments it only outside the
    /// tutorials, and a start, tutorial end, level completion or SetNumPlatforms resets it.
    /// </summary>
    int m_numPlatforms = 0;
    /// <summary>
    /// The start platform is created once here and becomes the active platform; SwitchStartPlatform
    /// is the only place that replaces it.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        m_progression = 0.0f;
        m_numPlatforms = 0;

        m_startPlatform = Instantiate<Platform>(WorldManager.Instance.GetPlatform(PlatformID.START), transform);
        m_activePlatform = m_startPlatform;
    }

    /// <summary>
    /// Puts the player back on the platform it failed from and discards the failed bridge; the
    /// active and next platforms are kept, so the same gap is tried again. It needs m_activeBridge
    /// to be set, and WalkToPlatform leaves it set on failure.
    /// </summary>
    private void HandleContinue()
    {
        m_player.transform.position = m_activePlatform.transform.position;
        m_player.Reset();

        Destroy(m_activeBridge.gameObject);
        m_activeBridge = null;

        m_walking = false;
        m_gameOver = false;
        m_plankLengthState = State.MADE_IT;
        
        m_consecutivePerfects = 0;
    }

    /// <summary>
    /// Resets the per-run state and loads level data before GeneratePlatform, which reads
    /// m_level.numberPlatforms to size themes and choose the finish platform.
    /// </summary>
    private void HandleStartGame()
    {
        spawnedPrizeBox = false;
        m_gameOver = false;
        m_levelComplete = false;
        m_failDist = 0.0f;
        m_failSize = 0.0f;
        
        m_consecutivePerfects = 0;

        m_level = LevelManager.Instance.GetLevelData();
        m_numPlatforms = 0;
        
        if (m_activeBridge != null)
        {
            Destroy(m_activeBridge.gameObject);
            m_activeBridge = null;
        }

        if(m_activePlatform == null)
        {
            Destroy(m_activePlatform.gameObject);
            m_activePlatform = null;
        }

        // After Reset the active and next platforms are both the start platform, so this first
        // call spawns platform 1 next to the start.
        GeneratePlatform();
        m_player.RotateToFacePlatform(m_nextPlatform.transform, true);
        m_takenSharedMomentScreenGrab = false;

        m_tapeMeasure.gameObject.SetActive(false);

        PlankServerObjects.PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
        // With levels enabled a theme is started here as well, separately from any theme
        // GeneratePlatform starts.
        if (gameSettings.levelSettings.enabled)
        {
            StartNewTheme();
        }        
    }

    public void RemoveKeyAboveHead()
    {
        m_player.RemoveKeyFloatingOverHead();
    }

    /// <summary>
    /// Sends the start event and runs the auto-growing first tutorial.
    /// </summary>
    public void StartFTUE1Loop()
    {
        GameEvents.SendStartEvent();
        StartCoroutine(FTUE1Loop());
    }

    /// <summary>
    /// Each pass waits for Update to create the plank, grow it to the target and clear
    /// m_ftueMouseDown, then waits out the drop and the walk before pausing and repeating; it stops
    /// once play is pressed or the tutorial becomes inactive.
    /// </summary>
    private IEnumerator FTUE1Loop()
    {
        var gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
        var ftueSettings = gameSettings.ftueSettings;
        m_ftuePlankGrowSpeed = ftueSettings.plankGrowSpeed;
        // The settings give milliseconds; 500 becomes 0.5 seconds.
        m_ftuePlankDropTime = ftueSettings.plankDropTime / 1000f;
        m_ftueCharacterRunSpeed = ftueSettings.characterRunSpeed;

        // Waits until no popup is open before starting.
        while(PopupBase.IsTherePopupActive())
        {
            yield return null;            
        }
        
        GameEvents.SendStartTutorialEvent();

        int numPlanksMade = 0;
        FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.MAKE_PLANK_TEXT_DOWN);
        while(FTUE.Instance.GetActive(FTUE.FTUE1_ID))
        {
            // Setting this makes Update grow the next plank automatically.
            m_ftueMouseDown = true;
            // The play button is offered only after the configured number of planks; with 0 it
            // shows from the first pass.
            if (numPlanksMade >= ftueSettings.planksBeforePlayButton)
                FTUE.Instance.EnableLetsPlayButton();

            while (m_activeBridge == null)
                yield return null;

            while(m_ftueMouseDown ==true)
                yield return null;

            FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.TAP_TO_LET_GO_TEXT_DOWN);

            while (m_dropBridge == true)
                yield return null;

            while (m_walking == true)
                yield return null;
            
            // The pause between planks is skipped once play has been pressed.
            if(FTUE.Instance.PlayHasBeenPressed != true)
                yield return new WaitForSeconds(ftueSettings.pauseTimer / 1000f);

            FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.MAKE_PLANK_TEXT_DOWN);
            numPlanksMade++;

            if(FTUE.Instance.PlayHasBeenPressed == true)
            {
                m_numPlatforms = 0;
                break;
            }
        }
        
        FTUE.Instance.TransitionOrEndTutorial();
    }

    /// <summary>
    /// Restarts the platform count so the first real platform is number 1, fades to the first
    /// theme, saves the end time and reports the tutorial variant; variants other than 0, 1 and 2
    /// send no analytics event.
    /// </summary>
    public void FinishFTUE()
    {
        GameEvents.SendEndTutorialEvent();
        FTUE.Instance.CancelFTUE();
        m_numPlatforms = 0;
        SwitchToFirstGameplayTheme();
        SaveDataManager.SetLong("end_of_ftue_time",Date.GetEpochTimeMills());
        
        switch (FTUEABGameSettings.Instance.GetChosenFTUEID())
        {
            case 0:
                Dispatcher.SendEvent("tutorial_played", "method", "video");
                break;

            case 1:
                Dispatcher.SendEvent("tutorial_played", "method", "interactive");
                break;

            case 2:
                Dispatcher.SendEvent("tutorial_played", "method", "all");
                break;
        }
    }

    /// <summary>
    /// For variant 2 no start event is sent here before the loop starts.
    /// </summary>
    public void StartFTUE2Loop()
    {
        if (FTUEABGameSettings.Instance.GetChosenFTUEID() != 2)
        {
            GameEvents.SendStartEvent();
        }
        StartCoroutine(FTUE2Loop());
    }
    
    /// <summary>
    /// Runs numRepeats rounds; in each, the player must hold until the plank reaches the next
    /// platform's centre, where Update stops its growth. A release before that shows a retry prompt
    /// and waits for a new touch. After the last round it calls FinishFTUE.
    /// </summary>
    private IEnumerator FTUE2Loop()
    {
        var gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
        var ftueSettings = gameSettings.ftueSettings;
        m_ftuePlankGrowSpeed = ftueSettings.plankGrowSpeed;
        m_ftuePlankDropTime = ftueSettings.plankDropTime / 1000f;
        m_ftueCharacterRunSpeed = ftueSettings.characterRunSpeed;

        // With 0 or fewer repeats the loop is skipped and FinishFTUE runs as soon as no popup is
        // open.
        int numRepeats = ftueSettings.numRepeatsOfFTUE2;

        while (PopupBase.IsTherePopupActive())
        {
            yield return null;
        }

        GameEvents.SendStartTutorialEvent();

        // Assigned inside the growth loop's condition and read after it, so it holds the gap left
        // at the moment the touch ended.
        float remainingDistance = 0f;
        int i = 0;
        while(i<numRepeats)
        {            
            while (m_dropBridge)
                yield return null;

            while (m_walking)
                yield return null;

            FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.MAKE_PLANK_TEXT_DOWN);

            // Keeps the first hold prompt from being shown again on retries within the same round.
            bool clickPosted = false;
            do
            {
                // Wait for player input
                while (!m_touch)
                    yield return null;

                if (!clickPosted)
                {
                    FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.PLANK_TEXT_DOWN);
                }

                StartLadderAudioLoops();

                // Goal bar growing.
                while (m_touch && (remainingDistance = BridgeDistance()) > 0)
                    yield return null;

                // The touch ended short of the goal bar, so the round repeats after the next
                // touch.
                if (remainingDistance > 0)
                {
                    FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.GET_IT_RIGHT_TEXT_DOWN);
                    clickPosted = true;
                    PauseGame(true);

                    while (!m_touch)
                        yield return null;

                    PauseGame(false);
                }
            }
            while (remainingDistance > 0);

            // Sets the length exactly to the centre distance minus the platform offset, removing
            // any growth past the goal from the last frame; centres 10 apart with offset 1 give
            // length 9.
            m_activeBridge.transform.localScale = new Vector3(m_activeBridge.transform.localScale.x,
                (m_activePlatform.transform.position - m_nextPlatform.transform.position).magnitude - m_activePlatform.GetOffset(),
                m_activeBridge.transform.localScale.z);

            StopLadderAudioLoops();

            // If the player is still holding, prompt them to let go and wait for the release.
            if (m_touch)
            {
                FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.TAP_TO_LET_GO_TEXT_DOWN);

                while (m_touch)
                    yield return null;
            }

            FTUE.Instance.UpdateTutorialState(FTUEConstants.TUTORIAL_STATES.TAP_TO_GET_IT_RIGHT_TEXT_DOWN);

            i++;
        }

        FinishFTUE();
    }
    
    private void PauseGame(bool pause)
    {
    }

    /// <summary>
    /// Saving the flag stops GeneratePlatform from showing the helper popup again; Update hides the
    /// tape measure after the next drop.
    /// </summary>
    private void HandleShowTapeMeasure()
    {
        SaveDataManager.SetBool("helper_line_tutorial_complete", true);
        m_tapeMeasure.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the finish prefab once the level's platform count is reached; otherwise it picks the
    /// settings entry whose platformStart is the largest not above m_numPlatforms, keeping entry 0
    /// if none applies, and rolls a weighted size from it.
    /// </summary>
    private Platform GetPlatformPrefab()
    {
        PlankServerObjects.PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
        PlankServerObjects.PlankGameSettings.GameplaySettings.PlatformSettings platformSettings = WorldManager.Instance.GetPlatformSettings(0);

        if (gameSettings.levelSettings.enabled && m_numPlatforms == m_level.numberPlatforms)
        {
            return WorldManager.Instance.GetPlatform(PlatformID.FINISH);
        }

        // Smallest non-negative distance since an entry's start wins; with starts 5 and 10 and
        // count 12 the differences are 7 and 2, so the entry starting at 10 is used; ties keep the
        // earlier index.
        int min = Int32.MaxValue;
        // Find platform setting
        for (int i = 1; i < WorldManager.Instance.NumPlatformSettings(); i++)
        {
            int platformsSinceStart = m_numPlatforms - WorldManager.Instance.GetPlatformSettings(i).platformStart;
            if (platformsSinceStart >= 0 && platformsSinceStart < min)
            {
                min = platformsSinceStart;
                platformSettings = WorldManager.Instance.GetPlatformSettings(i);
            }
        }

        
        float totalSize = platformSettings.smallPlatformProb + platformSettings.mediumPlatformProb + platformSettings.largePlatformProb;
        // Weighted roll: with weights 0.5, 0.3, 0.2 the roll is in 0–1; 0.6 lies in (0.5, 0.8] and
        // gives MEDIUM.
        float rand = UnityEngine.Random.Range(0.0f, totalSize);

        // Generate platform based on size
        if (platformSettings.smallPlatformProb > 0 && rand <= platformSettings.smallPlatformProb)
            return WorldManager.Instance.GetPlatform(PlatformID.SMALL);
        else if (platformSettings.mediumPlatformProb > 0 && rand > platformSettings.smallPlatformProb && rand <= platformSettings.smallPlatformProb + platformSettings.mediumPlatformProb)
            return WorldManager.Instance.GetPlatform(PlatformID.MEDIUM);
        else if (platformSettings.largePlatformProb > 0 && rand > platformSettings.smallPlatformProb + platformSettings.mediumPlatformProb)
            return WorldManager.Instance.GetPlatform(PlatformID.LARGE);

        // Reached when the roll lands on a boundary of a zero-weight size, e.g. a roll of 0 with
        // no small weight, or when every weight is zero.
        return WorldManager.Instance.GetPlatform(PlatformID.LARGE);
    }

    /// <summary>
    /// Negated so that a plank past the centre reports positive and a short one negative; stopping
    /// 1.5 short returns -1.5.
    /// </summary>
    public float GetFailDist()
    {
        return -m_failDist;
    }

    public float GetPlatformDistanceForAnalytics()
    {
        return m_platformDistance;
    }

    public float GetFailSize()
    {
        return m_failSize;
    }

    public int GetNumPlatforms()
    {
        return m_numPlatforms;
    }

    /// <summary>
    /// Destroys every tracked platform and bridge, clears the flags, points both active and next at
    /// the surviving start platform and restores the camera and player, so the next
    /// GeneratePlatform builds from the start platform.
    /// </summary>
    private void Reset()
    {       
        for (var i = 0; i < m_platforms.Count; i++)
        {
            if (m_platforms[i] != null)
            {
                Destroy(m_platforms[i].gameObject);
                m_platforms[i] = null;
            }
            
            if (m_bridges[i] != null)
            {
                Destroy(m_bridges[i].gameObject);
                m_bridges[i] = null;
            }
        }

        m_consecutivePerfects = 0;

        m_platforms.Clear();
        m_bridges.Clear();

        m_side = true;
        m_scaleBridge = false;
        m_dropBridge = false;
        m_walking = false;

        m_activePlatform = m_nextPlatform = m_startPlatform;

        m_camera.orthographicSize = m_cameraZoom;
        m_camera.transform.position = m_cameraStartPos;

        m_player.transform.position = m_playerStartPos;
        m_player.transform.rotation = m_playerStartRot;
    }

    /// <summary>
    /// Reloads all tunables from the game settings on every call, so settings changes apply from
    /// the next platform on; then it makes the old next platform active, spawns and places a new
    /// one, and triggers the camera zoom, the helper popup and theme changes.
    /// </summary>
    private void GeneratePlatform()
    {       
        PlankServerObjects.PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
        PlankServerObjects.PlankGameSettings.FTUESettings ftueSettings = gameSettings.ftueSettings;

        m_walkSpeed = gameSettings.gameplaySettings.walkSpeed;
        m_maxPlankOvershoot = gameSettings.gameplaySettings.maxPlankOvershoot;
        m_plankDropTime = gameSettings.gameplaySettings.plankDropTime / 1000f;
        m_zoomTime = gameSettings.gameplaySettings.zoomTime;
        m_plankGrowTime = gameSettings.gameplaySettings.plankGrowTime;
        m_helperPlankGrowTimeFactor = gameSettings.gameplaySettings.helperLineSettings.platformGrowTimeFactor;
        m_fudgeFactor = gameSettings.gameplaySettings.fudgeFactor;

        if (gameSettings.levelSettings.enabled)
        {
            // Integer division: 9 platforms with 2 theme changes gives (9 + 1) / 2 = 5; Max keeps
            // it at least 1 so the modulo below never divides by zero.
            m_numPlatformsBeforeNewTheme = Mathf.Max(1, (m_level.numberPlatforms + 1) / gameSettings.levelSettings.themeChangesPerLevel);
        }
        else
        {
            m_numPlatformsBeforeNewTheme = gameSettings.gameplaySettings.numPlatformsBeforeNew;
        }
        
        m_maxPlankOvershoot = gameSettings.gameplaySettings.maxPlankOvershoot;

        Platform prefab;

        // Null only before the first platform exists; then the start platform stays active.
        if (m_nextPlatform != null)
        {
            m_activePlatform = m_nextPlatform;
        }

        // During either tutorial the platform count does not advance, and the type comes from
        // tutorial settings.
        if (!FTUE.Instance.GetActive(FTUE.FTUEBOTH_ID))
        {
            // Incremented before choosing the prefab, so GetPlatformPrefab sees the number of the
            // platform being created; in a 10-platform level the tenth is the finish.
            ++m_numPlatforms;
            prefab = GetPlatformPrefab();
        }
        else
        {
            switch (ftueSettings.platformType)
            {
                case 0: prefab = WorldManager.Instance.GetPlatform(PlatformID.SMALL);
                    break;
                case 1: prefab = WorldManager.Instance.GetPlatform(PlatformID.MEDIUM);
                    break;                
                default: prefab = WorldManager.Instance.GetPlatform(PlatformID.LARGE);
                    break;
            }
        }

        // The platform is added before trimming, so the count checked includes it.
        m_nextPlatform = Instantiate(prefab, transform, false);
        m_platforms.Add(m_nextPlatform);

        RemoveOldPlatformsAndBridges();
        
        // Faces the platform along the diagonal it is placed on; the angle alternates with m_side.
        m_nextPlatform.transform.eulerAngles = !m_side
            ? new Vector3(0, -45f, 0)
            : new Vector3(0, 225f, 0);

        // Same selection rule as GetPlatformPrefab, repeated here to get the distance range.
        PlankServerObjects.PlankGameSettings.GameplaySettings.PlatformSettings platformSettings = WorldManager.Instance.GetPlatformSettings(0);
        int min = Int32.MaxValue;
        // Find platform setting
        for (int i = 1; i < WorldManager.Instance.NumPlatformSettings(); i++)
        {
            int platformsSinceStart = m_numPlatforms - WorldManager.Instance.GetPlatformSettings(i).platformStart;
            if (platformsSinceStart >= 0 && platformsSinceStart < min)
            {
                min = platformsSinceStart;
                platformSettings = WorldManager.Instance.GetPlatformSettings(i);
            }
        }

        float diagonalDistance;
        // Tutorial 1 uses a fixed distance so every auto-grown plank crosses the same gap.
        if (FTUE.Instance.GetActive(FTUE.FTUE1_ID))
        {
            diagonalDistance = ftueSettings.distanceBetweenPlatforms;
        }
        else
        {
            float min_distance = platformSettings.minDistance;
            float max_distance = platformSettings.maxDistance;
            diagonalDistance = UnityEngine.Random.Range(min_distance, max_distance);
        }

        // The distance is applied to both x and z, so the centre gap is √2 times it; 4 with m_side
        // true gives an offset of (4, 0, 4), about 5.66 apart.
        m_nextPlatform.transform.position = m_activePlatform.transform.position + new Vector3(!m_side ? -diagonalDistance : diagonalDistance, -0, diagonalDistance);

        // Clear gap is centre distance minus the active offset minus half the next width; 5.66 − 1
        // − 1.5 gives 3.16.
        m_platformDistance = (m_activePlatform.transform.position - m_nextPlatform.transform.position).magnitude - m_activePlatform.GetOffset() - m_nextPlatform.GetWidth() * 0.5f;
        
        StartCoroutine(ZoomCamera());

        // Outside tutorials and until the helper flag is saved, the popup shows on every platform
        // of the configured level, or on every platform from tutorialDistance on when levels are
        // off.
        if (!FTUE.Instance.GetActive(FTUE.FTUEBOTH_ID) && !SaveDataManager.GetBool("helper_line_tutorial_complete", false))
        {
            if(gameSettings.levelSettings.enabled)
            {
                var settings = gameSettings.gameplaySettings.helperLineSettings.helperLineSettingsLevels;
                int levelNumber = LevelManager.Instance.levelNumber;

                if (settings != null && settings.levelToShowFTUE == levelNumber)
                {
                    ShowFTUE();
                }
            }
            else
            {
                var helperSettings = gameSettings.gameplaySettings.helperLineSettings;

                if (m_numPlatforms >= helperSettings.tutorialDistance)
                {
                    ShowFTUE();
                }
            }
        }

        // A new theme starts every m_numPlatformsBeforeNewTheme platforms, and never during
        // either tutorial.
        if (m_numPlatforms % m_numPlatformsBeforeNewTheme == 0 && !FTUE.Instance.GetActive(FTUE.FTUEBOTH_ID))
        {
            // With a theme length of 5 this fires on platforms 5, 10, 15 and so on.
            StartNewTheme();
        }

        // Runs the device speed check when it reports one is needed.
        if(SlowDeviceCheck.IsCheckNeeded())
        {
            SlowDeviceCheck.StartCheck(false);
        }
    }

    /// <summary>
    /// Setting m_showingHelperPopup blocks plank growth in Update until the popup's close callback
    /// clears it.
    /// </summary>
    private void ShowFTUE()
    {
        m_showingHelperPopup = true;
        GameEvents.SendStartTutorialEvent();
        PopupHelperLineTutorial.ShowPopup<PopupHelperLineTutorial>("Prefabs/Popups/PopupHelperLineTutorial", OnExitHelperPopup);
    }

    /// <summary>
    /// Removes the same number of entries from the front of both lists, the oldest first; with 16
    /// tracked platforms, one bridge and one platform are destroyed.
    /// </summary>
    void RemoveOldPlatformsAndBridges()
    {
        if (m_platforms.Count > MAX_PLATFORMS_ACTIVE)
        {
            int numToRemove = m_platforms.Count - MAX_PLATFORMS_ACTIVE;
            for (int i = 0; i < numToRemove; ++i)
            {
                if (m_bridges[0] != null)
                {
                    Destroy(m_bridges[0].gameObject);
                    m_bridges[0] = null;
                }

                m_bridges.RemoveAt(0);
            }

            for (int i = 0; i < numToRemove; ++i)
            {
                if (m_platforms[0] != null)
                {
                    Destroy(m_platforms[0].gameObject);
                    m_platforms[0] = null;
                }

                m_platforms.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// The popup's result argument is ignored; closing it re-enables plank growth.
    /// </summary>
    void OnExitHelperPopup(int i)
    {
        GameEvents.SendEndTutorialEvent();
        m_showingHelperPopup = false;
    }

    void SwitchToFirstGameplayTheme()
    {
        // Fades to the first theme over TIME_TO_FADE_FROM_TUTORIAL_COLOUR_SCHEME seconds.
        StartCoroutine(ThemeManager.Instance.GoToTheme(ThemeManager.Instance.themes[0], TIME_TO_FADE_FROM_TUTORIAL_COLOUR_SCHEME));
    }

    /// <summary>
    /// The theme manager is given GetThemeProgression to poll; the flag makes the platform the
    /// theme began on report partial progress instead of 1.
    /// </summary>
    void StartNewTheme()
    {
        m_isFirstPlatformInTheme = true;
        StartCoroutine(ThemeManager.Instance.GoToNextConditional(GetThemeProgression));
    }

    /// <summary>
    /// Ratio of the player's distance from the active centre to the centre gap: 0 on the active
    /// platform and about 1 on arrival. It is not clamped, so overshooting gives more than 1.
    /// </summary>
    public float GetPlankProgression()
    {
        if (m_activePlatform != null && m_nextPlatform != null)
        {
            float distToStart = Vector3.Distance(m_player.transform.position, m_activePlatform.transform.position);
            float totalDist = Vector3.Distance(m_activePlatform.transform.position, m_nextPlatform.transform.position); 

            return distToStart / totalDist;
            
        }
        return 0.0f;
    }

    // This function handles total theme progression eg. How far into the entire theme are we
    float GetThemeProgression()
    {
        // Frozen while the game is over, so the theme blend does not move after a fall.
        if (m_gameOver)
            return m_progression;

        PlankServerObjects.PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();
        if (gameSettings.levelSettings.enabled)
        {
            m_numPlatformsBeforeNewTheme = Mathf.Max(1, (m_level.numberPlatforms + 1) / gameSettings.levelSettings.themeChangesPerLevel);
        }

        // With a theme length of 5 and 7 platforms, a = 2/5 = 0.4; halfway across, b = 0.5/5 =
        // 0.1, giving 0.5.
        var a = (m_numPlatforms % m_numPlatformsBeforeNewTheme) / (float)m_numPlatformsBeforeNewTheme;
        
        var plankProg = GetPlankProgression();

        var b = plankProg / m_numPlatformsBeforeNewTheme;
        var prog = a + b;

        // At a multiple of the theme length, a is 0; a freshly started theme reports just the
        // crossing progress, otherwise the previous theme is reported as complete with 1.
        if (m_numPlatforms % m_numPlatformsBeforeNewTheme == 0)
        {
            
            if (m_isFirstPlatformInTheme)
            {
                m_progression = prog;
            }
            else
            {       
                m_progression = 1.0f;
            }            
        }
        else
        {            
            m_isFirstPlatformInTheme = false;
            m_progression = prog;
        }
        
        return m_progression;
    }

    /// <summary>
    /// After any popup closes, this eases over m_zoomTime to an orthographic size of twice the x
    /// gap, capped at 23, and moves the camera to the x midpoint at a fixed height, 16 units behind
    /// the next platform in z.
    /// </summary>
    private IEnumerator ZoomCamera()
    {
        float elapsedTime = 0.0f;
        float startZoom = 0.0f;
        Vector3 startPos = Vector3.zero;
        Vector3 endPos = Vector3.zero; 
        float zoomTarget = 0.0f;
        float progress = 0.0f;

        const float CAMERA_MAX_ZOOM = 23.0f;

        while (PopupBase.IsTherePopupActive())
        {
            yield return null;
        }

        elapsedTime = 0.0f;
        startZoom = m_camera.orthographicSize;
        startPos = m_camera.transform.position;

        Vector3 offset = m_nextPlatform.transform.position - m_activePlatform.transform.position;
        offset.y = 0.0f;

        // An x gap of 5 gives size 10; a gap of 15 gives 30, which the clamp below caps at 23.
        zoomTarget = Mathf.Abs(offset.x) * 2.0f;

        while (elapsedTime < m_zoomTime)
        {
            const float CAMERA_DEFAULT_Y = 17.0f;
            const float CAMERA_DEFAULT_Z = 16.0f;

            // Min makes the final frame land exactly on progress 1; with a zoom time of 0 or less
            // the loop never runs and the camera stays put.
            elapsedTime = Mathf.Min(elapsedTime + Time.deltaTime, m_zoomTime);
            progress = (elapsedTime / m_zoomTime);
            m_camera.orthographicSize = Mathf.Clamp(Mathf.Lerp(startZoom, zoomTarget, progress), 0.0f, CAMERA_MAX_ZOOM);
            m_camera.transform.position = Vector3.Lerp(startPos, new Vector3(m_activePlatform.transform.position.x + offset.x * 0.5f, CAMERA_DEFAULT_Y, m_nextPlatform.transform.position.z - CAMERA_DEFAULT_Z), progress);

            yield return null;
        }
    }

    /// <summary>
    /// Length 0.4 gives 0.1; length 2 gives 0.5, clamped to 0.15.
    /// </summary>
    private float LadderLoopSFXVolume()
    {
        float volume = m_activeBridge.transform.localScale.y;
        volume *= LADDER_LOOP_VOLUME_SCALE;
        volume = Mathf.Clamp(volume, 0.0f, LADDER_LOOP_MAX_VOLUME);
        return volume;
    }

    /// <summary>
    /// Positive while the plank ends short of the next centre, zero or negative once it reaches or
    /// passes it; returns float.MaxValue with no bridge, so callers treat that as not reached.
    /// </summary>
    private float BridgeDistance()
    {
        if (m_activeBridge == null || m_activePlatform == null)
            return float.MaxValue;

        // Centres 5.66 apart, offset 1 and length 3 leave 1.66.
        return (m_activePlatform.transform.position - m_nextPlatform.transform.position).magnitude - (m_activeBridge.transform.localScale.y + m_activePlatform.GetOffset());
    }

    /// <summary>
    /// Both loops play on their own channels; Update changes the pitch-up channel's pitch and
    /// volume each frame.
    /// </summary>
    private void StartLadderAudioLoops()
    {
        // Add ladder noise here as well.
        AudioManager.Instance.Play(AudioClips.LADDER, AudioChannels.CHANNEL_LADDER, 0, true, true, null, gameObject);
        AudioManager.Instance.Play(AudioClips.LADDER_PITCHUP, AudioChannels.CHANNEL_LADDERPITCHUP, 0, true, true, null, gameObject);
    }

    private void StopLadderAudioLoops()
    {
        AudioManager.Instance.Stop(AudioChannels.CHANNEL_LADDER);
        AudioManager.Instance.Stop(AudioChannels.CHANNEL_LADDERPITCHUP);
    }

    /// <summary>
    /// One of three branches runs per frame: growth while held, the tutorial 2 hold-at-goal case,
    /// or the one-time release branch that grades the plank. The drop animation then runs whenever
    /// m_dropBridge is set.
    /// </summary>
    protected override void Update()
    {
        // Nothing runs after a fall or a finished level until a start or continue clears these.
        if (m_gameOver || m_levelComplete)
        {
            return;
        }

        if ((m_touch || m_ftueMouseDown) && (!m_dropBridge && !m_walking) && (m_player.AllowInput()) && !m_showingHelperPopup)
        {
            // During tutorial 1 only the automatic hold grows the plank; a real touch is ignored.
            if (!FTUE.Instance.GetActive(FTUE.FTUE1_ID) || m_ftueMouseDown)
            {
                if (m_activeBridge == null)
                {
                    // The bridge is parented to the active platform at its offset, and the tape
                    // measure is moved to the same spot to measure it.
                    m_scaleBridge = true;
                    m_activeBridge = Instantiate<Bridge>(m_bridgePrefab, m_activePlatform.transform,false);
                    m_activeBridge.transform.localPosition = new Vector3(m_activePlatform.GetOffset(), 0, 0);
                    m_bridges.Add(m_activeBridge);
                    m_tapeMeasure.transform.SetParent(m_activePlatform.transform,false);
                    m_tapeMeasure.transform.localPosition = new Vector3(m_activePlatform.GetOffset(), .1f, 0);
                    StartLadderAudioLoops();
                }
                
                AudioSource ladderLoopChannel = AudioManager.Instance.GetAudioSourceForChannel(AudioChannels.CHANNEL_LADDERPITCHUP);
                // Length 4 gives pitch 1 + 4/8 = 1.5.
                ladderLoopChannel.pitch = LADDER_LOOP_MINIMUM_PITCH + m_activeBridge.transform.localScale.y * LADDER_LOOP_PITCH_SCALE;
                // this works because the ladder scales from the bottom!
                ladderLoopChannel.volume = LadderLoopSFXVolume();

                float growTime = m_plankGrowTime;

                if (m_tapeMeasure.gameObject.activeInHierarchy)
                {
                    // The helper's factor applies only while the tape measure is shown.
                    growTime *= m_helperPlankGrowTimeFactor;
                }

                // In tutorial 2 the plank stops growing at the goal bar. Outside it, growth is
                // unbounded until release or auto-drop.
                if (!FTUE.Instance.GetActive(FTUE.FTUE2_ID) || BridgeDistance() > 0.0f)
                {
                    // The tutorial hold uses m_ftuePlankGrowSpeed instead of the normal rate.
                    m_activeBridge.transform.localScale += Vector3.up * Time.deltaTime * (!m_ftueMouseDown ? growTime : m_ftuePlankGrowSpeed);
                }

                m_tapeMeasure.SetLength(m_activeBridge.transform.localScale.y);

                // Measured after this frame's growth.
                float distance = BridgeDistance();
                // Tutorial 1 snaps the plank to the exact target, ends the automatic hold so
                // FTUE1Loop can continue, and starts the drop.
                if (m_ftueMouseDown && distance < 0)
                {
                    m_activeBridge.transform.localScale = new Vector3(m_activeBridge.transform.localScale.x,(m_activePlatform.transform.position - m_nextPlatform.transform.position).magnitude - m_activePlatform.GetOffset(),m_activeBridge.transform.localScale.z);
                    m_ftueMouseDown = false;
                    m_dropBridge = true;
                }

                // With a max overshoot of 2, a plank 2.1 past the centre drops; m_scaleBridge
                // stays set, so next frame the release branch grades it while it is already
                // dropping.
                if (distance < -m_maxPlankOvershoot)
                {
                    m_dropBridge = true;
                }
            }
        }
        else if (FTUE.Instance.GetActive(FTUE.FTUE2_ID) && BridgeDistance() > 0.0f)
        {
            // stop audio if we haven't released and reached goal bar
            StopLadderAudioLoops();
        }
        else if (m_scaleBridge)
        {
            // Cleared first so this grading runs only once per plank.
            m_scaleBridge = false;

            PlankServerObjects.PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();

            StopLadderAudioLoops();

            AudioManager.Instance.PlayOneShot(AudioClips.INGAME_PLANK_WHOOSH, AudioChannels.CHANNEL_PLATFORM);

            var scale = m_activeBridge.transform.localScale;
            // A plank under the minimum length is discarded and not dropped, and removing it from
            // m_bridges keeps the lists aligned; the player can hold again.
            if (scale.y < gameSettings.gameplaySettings.minPlankLength)
            {
                GameEvents.SendTinyPlankEvent();
                m_dropBridge = false;
                m_bridges.Remove(m_activeBridge);
                Destroy(m_activeBridge.gameObject);
                m_activeBridge = null;
            }
            else if (!FTUE.Instance.GetActive(FTUE.FTUE1_ID))
            {
                // Outside tutorial 1 every plank of valid length drops and is graded; in tutorial
                // 1 the previous result is kept.
                m_dropBridge = true;

                // Same measure as BridgeDistance: positive means short of the centre, negative
                // past it.
                float dist = (m_activePlatform.transform.position - m_nextPlatform.transform.position).magnitude - (m_activeBridge.transform.localScale.y + m_activePlatform.GetOffset());

                // Dist to end of platform (+ success, - fail)
                m_failDist = dist;
                // Size of platform
                m_failSize = m_nextPlatform.GetWidth();

                // Check if bridge was too long
                if (dist < -m_nextPlatform.GetWidth() * 0.5f)
                {
                    m_activeBridge.transform.localScale += m_activeBridge.transform.up * m_fudgeFactor;

                    m_plankLengthState = State.TOO_LONG;
                }
                // Check if bridge was too short
                else if (dist > m_nextPlatform.GetWidth() * 0.5f)
                {
                    m_plankLengthState = State.TOO_SHORT;
                    m_activeBridge.transform.localScale -= m_activeBridge.transform.up * m_fudgeFactor;

                    // Falls
                    StartCoroutine(BridgeFall());
                }
                // We must have made it
                else
                {                    
                    m_plankLengthState = State.MADE_IT;

                    // Graded by the absolute distance from the centre.
                    m_plankQuality = m_nextPlatform.GetGrade(Mathf.Abs(dist));

                    // The last platform of a level always counts as perfect.
                    if (gameSettings.levelSettings.enabled && m_numPlatforms == m_level.numberPlatforms)
                    {
                        m_plankQuality = ScoreMarker.Grade.PERFECT;
                    }

                    switch (m_plankQuality)
                    {
                        case ScoreMarker.Grade.PERFECT:
                            // A perfect scores 4 plus the streak so far: 4, then 5, then 6; the
                            // streak is incremented after the event.
                            GameEvents.SendMadeItEvent(4 + m_consecutivePerfects, m_plankQuality, m_side, m_consecutivePerfects);
                            m_consecutivePerfects++;
                            break;
                        case ScoreMarker.Grade.GREAT:
                            GameEvents.SendMadeItEvent(3, m_plankQuality, m_side, 0);
                            break;
                        case ScoreMarker.Grade.GOOD:
                            GameEvents.SendMadeItEvent(2, m_plankQuality, m_side, 0);
                            break;
                        case ScoreMarker.Grade.OKAY:
                            GameEvents.SendMadeItEvent(1, m_plankQuality, m_side, 0);
                            break;
                    }

                    if (m_plankQuality != ScoreMarker.Grade.PERFECT)
                        m_consecutivePerfects = 0;
                }
            }            
        }

        if (m_dropBridge)
        {
            // Tutorial 1 uses its own drop time.
            float dropTime = !FTUE.Instance.GetActive(FTUE.FTUE1_ID) ? m_plankDropTime : m_ftuePlankDropTime;

            // Clamping makes the final frame reach exactly 90° of rotation.
            m_dropTimer = Mathf.Min(m_dropTimer + Time.deltaTime, dropTime);
            m_activeBridge.transform.localEulerAngles = Vector3.Lerp(Vector3.zero, Vector3.back * 90, m_dropTimer / dropTime);

            // The clamp above makes the timer equal dropTime exactly, so this passes on the last
            // frame of the drop.
            if (Mathf.Approximately(m_dropTimer, dropTime))
            {
                m_dropBridge = false;
                m_walking = true;
                m_dropTimer = 0.0f;
                // Landed and too-long planks both hit the platform; a too-short one does not.
                if (m_plankLengthState != State.TOO_SHORT)
                    GameEvents.SendPlankHitPlatformEvent();

                if(m_plankLengthState == State.MADE_IT)
                {
                    HapticFeedbackManager.HEAVY_IMPACT_HAPTIC.Trigger(false);

                    GameObject landingVFX = (GameObject)Resources.Load("LandingVFX");
                    Instantiate(landingVFX, m_nextPlatform.transform, false);

                    AudioManager.Instance.PlayOneShot(AudioClips.INGAME_PLANK_BUMP, AudioChannels.CHANNEL_PLATFORM);

                    switch (m_plankQuality)
                    {
                        case ScoreMarker.Grade.GOOD:
                            AudioManager.Instance.PlayOneShot(AudioClips.INGAME_GOOD, AudioChannels.CHANNEL_SFX);
                            break;
                        case ScoreMarker.Grade.GREAT:
                            AudioManager.Instance.PlayOneShot(AudioClips.INGAME_GREAT, AudioChannels.CHANNEL_SFX);
                            break;
                        case ScoreMarker.Grade.PERFECT:
                            {
                                // The streak was already incremented at release, so 1 means the
                                // first perfect.
                                if(m_consecutivePerfects == 1)
                                    AudioManager.Instance.PlayOneShot(AudioClips.PERFECT, AudioChannels.CHANNEL_SFX);
                                else if(m_consecutivePerfects == 2)
                                    AudioManager.Instance.PlayOneShot(AudioClips.INGAME_PERFECT_COMBO_1, AudioChannels.CHANNEL_SFX);
                                else
                                    AudioManager.Instance.PlayOneShot(AudioClips.INGAME_PERFECT_COMBO_2, AudioChannels.CHANNEL_SFX);
                            }
                            break;
                    }

                    m_plankQuality = ScoreMarker.Grade.NONE;
                }
                
                // The tape measure is emptied and hidden after every drop, so it shows for one
                // plank per HandleShowTapeMeasure.
                m_tapeMeasure.SetLength(0f);
                m_tapeMeasure.gameObject.SetActive(false);
                StartCoroutine(WalkToPlatform());                
            }
        }
    }

    /// <summary>
    /// Keeps the too-short bridge kinematic while the player starts across, then gives it to
    /// physics once the player is halfway across the centre gap or the time to walk its length has
    /// passed; length 3 at speed 4 waits at most 0.75 seconds.
    /// </summary>
    private IEnumerator BridgeFall()
    {
        PlankServerObjects.PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();

        m_activeBridgeRigidbody = m_activeBridge.GetComponent<Rigidbody>();
        m_activeBridgeRigidbody.isKinematic = true;

        float fallDelay = m_activeBridge.transform.localScale.y / gameSettings.gameplaySettings.walkSpeed;
        float time = 0;
        while (time < fallDelay)
        {
            time += Time.deltaTime;
            float distToEnd = Vector3.Distance(m_player.transform.position, m_nextPlatform.transform.position);
            float totalDist = Vector3.Distance(m_activePlatform.transform.position, m_nextPlatform.transform.position);
            // Fraction of the centre gap covered, measured from the distance still left to the
            // next centre.
            float prog = (totalDist - distToEnd) / totalDist;
            if (prog >= 0.5f)
                time = fallDelay;
            yield return null;
        }

        m_activeBridgeRigidbody.isKinematic = false;
    }

    public bool HasFailed()
    {
        return m_plankLengthState == State.TOO_LONG || m_plankLengthState == State.TOO_SHORT;
    }

    public bool WasTooLong()
    {
        return m_plankLengthState == State.TOO_LONG;
    }

    /// <summary>
    /// Walks the player in a straight line for bridge length divided by speed; a landed plank walks
    /// to the next centre, a failed one to a point length + 1 along the gap direction. Afterwards
    /// it spawns the next platform, ends the level, or ends the run.
    /// </summary>
    private IEnumerator WalkToPlatform()
    {
        float elapsedTime = 0.0f;
        Vector3 startPos = m_player.transform.position;

        // Every state overwrites this default below.
        Vector3 target = m_startPlatform.transform.position;

        // Tried on every walk until a snapshot callback succeeds.
        if (!m_takenSharedMomentScreenGrab)
            TryToTakeSharedMomentPic();

        switch(m_plankLengthState)
        {
            case State.TOO_SHORT:
            case State.TOO_LONG:
                target = startPos + (m_nextPlatform.transform.position - m_activePlatform.transform.position).normalized * (m_activeBridge.transform.localScale.y + 1);
                break;
            case State.MADE_IT:
                target = m_nextPlatform.transform.position;
                break;
        }

        // Height is kept so the player only moves across the plane.
        target.y = startPos.y;
        
        float walkSpeed = (!FTUE.Instance.GetActive(FTUE.FTUE1_ID) ? m_walkSpeed : m_ftueCharacterRunSpeed);
        // Length 4 at speed 4 takes 1 second.
        float walkTime = m_activeBridge.transform.localScale.y / walkSpeed;

        
        while (elapsedTime < walkTime)
        {
            elapsedTime = Mathf.Min(elapsedTime + Time.deltaTime, walkTime);
            float progress = elapsedTime / walkTime;
            // Once falling, the player is no longer moved along the line.
            if (m_player.IsFalling() == false)
            {
                m_player.transform.position = Vector3.Lerp(startPos, target, progress);
                m_player.Walk();
            }


            // Losing ground ends the walk early unless the plank was too short, in which case the
            // player is set falling and the loop keeps running.
            if (m_player.CheckForGroundBelowMe() == false)
            {
                // First layer - we've walked off the edge         
                if (m_plankLengthState == State.TOO_SHORT)
                {                    
                    m_player.Falling();

                    yield return null;
                }
                else
                    break;
            }
            else
                yield return null;
        }
        
        // Cleaning up - we've either made it or died

        AudioManager.Instance.Stop(AudioChannels.CHANNEL_WALKING);
        if (m_plankLengthState == State.MADE_IT)
        {

            bool hasInternet = Application.internetReachability != NetworkReachability.NotReachable;
            // The third platform also triggers a snapshot when online.
            if (hasInternet && m_numPlatforms == SCREEN_SHOT_PLATFORM)
            {
                StartCoroutine(TakeSharedMomentPic(m_player.transform.position));
            }
            
            // The next platform goes on the other diagonal; clearing the bridge lets Update create
            // a new one, while the old one stays in m_bridges until it is trimmed or reset.
            m_side = !m_side;
            m_walking = false;
            m_activeBridge = null;

            PlankServerObjects.PlankGameSettings gameSettings = PlankGameSettingsManager.Instance.GetGameSettings();

            if (gameSettings.levelSettings.enabled)
            {
                // The level ends after landing on its last platform; the count resets and the tape
                // measure moves to the start platform.
                if (m_numPlatforms < m_level.numberPlatforms)
                {
                    GeneratePlatform();
                }
                else
                {
                    m_numPlatforms = 0;
                    m_levelComplete = true;
                    m_ftueMouseDown = false;
                    m_touch = false;
                    m_tapeMeasure.transform.SetParent(m_startPlatform.transform, false);
                    GameEvents.SendLevelCompleteEvent();
                }
            }
            else
                GeneratePlatform();

            
            // After a level ends this faces the last platform, since no new one was generated.
            m_player.RotateToFacePlatform(m_nextPlatform.transform, true);
            GameEvents.SendArrivedAtPlatformEvent();                                    
        }
        else
        {
           // Animal clean up
            if (m_plankLengthState == State.TOO_LONG)
            {
                // A too-long plank throws the player forward.
                m_player.ThrowForward();
            }
            else if(m_player.CheckForGroundBelowMe())
            {
                // A player still on ground is thrown toward the midpoint between the two centres.
                Vector3 throwTo = m_activePlatform.transform.position + (m_nextPlatform.transform.position - m_activePlatform.transform.position) / 2.0f;
                m_player.ThrowIntoTheAbyss(throwTo);
            }
            
            // Stops Update; the failed bridge stays set so HandleContinue can remove it.
            m_gameOver = true;

            AudioManager.Instance.PlayOneShot(AudioClips.INGAME_ANIMAL_FALLS, AudioChannels.CHANNEL_SFX);
            PlayFallingSound();

            // Destroying a GameObject destroys its children, so moving the tape measure to the
            // start platform keeps it alive when Reset destroys the platform it was attached to.
            m_tapeMeasure.transform.SetParent(m_startPlatform.transform, false);
            m_player.Falling();

            GameEvents.SendFailedEvent();
        }
    }

    /// <summary>
    /// Plays one randomly chosen non-null falling clip of the equipped skin; Random.Range with ints
    /// excludes the upper bound, so every index is valid.
    /// </summary>
    void PlayFallingSound()
    {
        var currentlyEquippedCategory = SaveDataManager.GetString("player_equipped_category", PlayerPawn.PLAYER_MODEL_CATEGORY);
        var animalSkin = (PlayerModelAccessor) InventoryItemThemeManager.Instance.GetCurrentlyEquippedItemFromCategory(currentlyEquippedCategory);
        List<AudioClipReference> sounds = new List<AudioClipReference>();

        int fallingSoundCount = animalSkin.fallingSounds.Length;
        for (int i = 0; i < fallingSoundCount; i++)
        {
            if (animalSkin.fallingSounds[i] != null)
            {
                sounds.Add(animalSkin.fallingSounds[i]);
            }
        }
        AudioClipReference chosenClip = sounds[UnityEngine.Random.Range(0, sounds.Count)];
        AudioManager.Instance.PlayOneShot(chosenClip, AudioChannels.CHANNEL_SFX);
    }

    

    /// <summary>
    /// Snapshots are only attempted while the device reports network reachability.
    /// </summary>
    void TryToTakeSharedMomentPic()
    {
        bool hasInternet = Application.internetReachability != NetworkReachability.NotReachable;
        if (hasInternet)
        {
            StartCoroutine(TakeSharedMomentPic(m_player.transform.position));
        }
    }

    /// <summary>
    /// Waiting for the end of the frame lets the frame finish rendering before the canvas is
    /// captured around the player's viewport position.
    /// </summary>
    IEnumerator TakeSharedMomentPic(Vector3 worldPosition)
    {
        yield return new WaitForEndOfFrame();

        var viewportPos = Camera.main.WorldToViewportPoint(worldPosition);
        SnapShot.TakeCanvasSnapshot(viewportPos, (texture2d) =>
             {
                 PopupShareMoment.SetScreenShot(texture2d);
                 PopupShareMoment.SetCharacterImageAndName(m_player.GetEquippedCharacterImage().texture, m_player.GetEquippedCharacterName());
                 m_takenSharedMomentScreenGrab = true;
                });
    }

    /// <summary>
    /// A stored mute of 0 means sound is on; toggling from 0 sets listener volume 0 and stores 1,
    /// and toggling back restores volume 1 and stores 0.
    /// </summary>
    public void ToggleAudio()
    {
        bool isEnabled = PlayerPrefs.GetInt("mute", 0) == 0;
        AudioListener.volume = !isEnabled ? 1.0f : 0.0f;
        PlayerPrefs.SetInt("mute", !isEnabled ? 0 : 1);
    }

    public void SetNumPlatforms(int count)
    {
        m_numPlatforms = count;
    }

    /// <summary>
    /// Going to the background ends a session; returning starts a new one.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SessionEnd();
        }
        else
        {
            SessionStart();

            var screen = ScreenManager.Instance.GetCurrentScreen();
            if (screen != null)
            {
                screen.GetScreenID();
            }
        }
    }

    void SessionStart()
    {
        m_animalsUnlockedThisSession = 0;
    }

    /// <summary>
    /// Counts every session, and counts sessions without an unlock separately, restarting that
    /// count at 0 after any session with an unlock.
    /// </summary>
    void SessionEnd()
    {        
        var sessions_played = SaveDataManager.GetInt("sessions_played", 0);
        sessions_played++;
        SaveDataManager.SetInt("sessions_played", sessions_played);

        if(m_animalsUnlockedThisSession == 0)
        {
            var sessions_without_new_animal = SaveDataManager.GetInt("sessions_without_new_animal", 0);
            sessions_without_new_animal++;
            SaveDataManager.SetInt("sessions_without_new_animal", sessions_without_new_animal);
        }
        else
        {
            SaveDataManager.SetInt("sessions_without_new_animal", 0);
        }
    }

    public void OnAnimalUnlocked(FollowController followController)
    {
        m_animalsUnlockedThisSession++;
    }

    public void SetFTUEMouseDown(bool isDown)
    {
        m_ftueMouseDown = isDown;
    }

    public PlayerPawn GetPlayerPawn()
    {
        return m_player;
    }

    /// <summary>
    /// Gives the position relative to the centre of the canvas parent's rect; viewport (0.75, 0.5)
    /// on a 1080-wide rect gives (270, 0).
    /// </summary>
    public Vector2 WorldPosToScreenPos(Vector3 worldPos)
    {
        RectTransform rect = m_gameplayCanvas.transform.parent.gameObject.GetComponent<RectTransform>();
        Vector3 viewPortPoint = m_camera.WorldToViewportPoint(worldPos);
        return new Vector2((viewPortPoint.x - 0.5f) * rect.sizeDelta.x, (viewPortPoint.y - 0.5f) * rect.sizeDelta.y);
    }

    public bool CurrentPlatformSide { get { return m_side; } }
    public float DefaultFixedDeltaTime { get { return m_defaultFixedDeltaTime; } }

    public void ShowKeyFloatingOverPlayersHead()
    {
        if (m_player != null)
        {
            m_player.ShowKeyFloatingOverHead();
        }
    }

    /// <summary>
    /// Guards SwapWorld against starting a second swap while one is running.
    /// </summary>
    bool m_swappingWorlds = false;
    /// <summary>
    /// The swap chains through callbacks: the start platform goes down, SwitchStartPlatform
    /// replaces it, the new one comes up, and FinishedSwapping clears the guard.
    /// </summary>
    public void SwapWorld()
    {
        if (m_swappingWorlds == false)
        {
            m_swappingWorlds = true;
            m_startPlatform.StartPlatformGoesDown(SwitchStartPlatform);
            m_player.SetupForThemeTransition(true);
        }
    }

    public void SwitchStartPlatform()
    {
        // Destroy takes effect only at the end of the frame, so detaching first removes the old
        // platform from this object's children right away.
        m_startPlatform.transform.parent = null;
        Destroy(m_startPlatform.gameObject);

        m_startPlatform = Instantiate<Platform>(WorldManager.Instance.GetPlatform(PlatformID.START), transform);
        // The new start platform becomes active; m_nextPlatform is left as it was.
        m_activePlatform = m_startPlatform;
        // The tape measure is reparented before the old platform's deferred destruction, so it is
        // not destroyed with it.
        m_tapeMeasure.transform.SetParent(m_startPlatform.transform, false);

        m_startPlatform.StartPlatformComesUp(FinishedSwapping);
    }

    public void FinishedSwapping()
    {
        m_swappingWorlds = false;
        m_player.SetupForThemeTransition(false);
    }
}

/*
 * Runs the AR match screen. Start sets up the two score widgets and plays an intro countdown, and
 * when it finishes the gameplay object is activated and the game starts. While the screen is alive
 * it listens to the static AR game events: it shows feedback for the local player's results, runs
 * a respawn countdown after any failure and hands over to the game-over screen when the match
 * ends. Handlers are attached in Awake and detached in OnDestroy, so a destroyed screen is not
 * called back by the static events.
 */
using System.Collections;
using Core.Audio;
using Core.Localisation;
using Core.Utils;
using UI;
using UnityEngine;

public class ARGamePlayScreen : UI.Screen
{
    [SerializeField]
    private ScoringFlavour m_flavour;
    [SerializeField]
    private UIAnimator m_countDown;
    [SerializeField]
    private UIAnimator m_respawnCountdownAnim;
    [SerializeField]
    private ARPlayerScoreWidget m_hostScore;
    [SerializeField]
    private ARPlayerScoreWidget m_clientScore;

    private const string ANIM_ARCOUNTDOWN = "ARCountdown";
    private const string ANIM_ARCOUNTDOWNRESPAWN = "ARCountdownRespawn";
    private const float RESPAWN_COUNTDOWN_TIME = 2f;

    protected override void Awake()
    {
        base.Awake();

        GameEvents.ARMadeIt += HandleMadeIt;
        GameEvents.ARFailed += HandleFailed;
        GameEvents.ARGameOver += HandleGameOver;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameEvents.ARMadeIt -= HandleMadeIt;
        GameEvents.ARFailed -= HandleFailed;
        GameEvents.ARGameOver -= HandleGameOver;
    }

    protected override void Start()
    {
        base.Start();

        // The flag marks which widget belongs to the host: one is configured true, the other
        // false.
        m_hostScore.Configure(true);
        m_clientScore.Configure(false);
        GameStartCountDown();
    }

    private void HandleMadeIt(PlayerInfo playerInfo)
    {
        if(playerInfo.isLocal)
        {
            // Flavours are spawned as children of this screen without keeping world position, so
            // they take their place in the screen's layout.
            ScoringFlavour flavour = Instantiate(m_flavour, transform, false);
            flavour.Configure(0, playerInfo.plankQuality, 0, null);
        }
    }

    private void HandleFailed(PlayerInfo playerInfo)
    {
        if(playerInfo.isLocal)
        {
            Core.Utils.HapticFeedbackManager.HEAVY_IMPACT_HAPTIC.Trigger(false);
            ScoringFlavour flavour = Instantiate(m_flavour, transform, false);
            flavour.ConfigureFailed();
        }

        // Runs for every failing player, local or remote; only the haptic and the failed flavour
        // above are limited to the local player.
        StartCoroutine(RespawnCountdown(playerInfo));
    }

    private void HandleGameOver(PlayerInfo playerInfo)
    {
        ARGameOverScreen gameOverScreen = PlankScreenManager.ReplaceScreen(ScreenID.MULTIPLAYER_GAMEOVER_SCREEN, false) as ARGameOverScreen;
        gameOverScreen.Configure(playerInfo);
    }

    private IEnumerator RespawnCountdown(PlayerInfo playerInfo)
    {
        yield return new WaitForSeconds(1f);
        // Started after the one-second wait, so the respawn event fires about three seconds after
        // the failure: one second here plus RESPAWN_COUNTDOWN_TIME.
        StartCoroutine(FinishedRespawnCountdown(playerInfo));

        if(playerInfo.isLocal)
        {
            m_respawnCountdownAnim.gameObject.SetActive(true);
            m_respawnCountdownAnim.PlayAnimation(ANIM_ARCOUNTDOWNRESPAWN);
        }
    }

    private IEnumerator FinishedRespawnCountdown(PlayerInfo playerInfo)
    {
        yield return new WaitForSeconds(RESPAWN_COUNTDOWN_TIME);
        GameEvents.SendARPlayerRespawnedEvent(playerInfo);
        m_respawnCountdownAnim.gameObject.SetActive(false);
    }

    private void GameStartCountDown()
    {
        m_countDown.gameObject.SetActive(true);
        // OnGameStartCountdownFinished is the animation's completion callback, so gameplay does
        // not begin until the countdown has played.
        m_countDown.PlayAnimation(ANIM_ARCOUNTDOWN, OnGameStartCountdownFinished);
    }

    private void OnGameStartCountdownFinished()
    {
        GameObject gameplayObject = MonoSingleton<ARManager>.Instance.GetGameplayObject();
        ARGameplay gameplay = gameplayObject.GetComponent<ARGameplay>();

        gameplayObject.SetActive(true);
        gameplay.StartGame();
        m_countDown.gameObject.SetActive(false);
    }

    public void OnHomePressed()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_BACK);
        PlankARManager.CloseARGame(true);
    }

    public void OnResumePressed()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE);
    }
}

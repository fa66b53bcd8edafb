using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// PlankARManager.
/// 
/// Plank Specific manager. Derived from ARManager to provide a
/// singleton access, but it's not required and can be switched to the
/// factory model where you have one specialised ARManager per game.
/// </summary>
public class PlankARManager : ARManager
{
    private int m_hostScore;

    private int m_clientScore;

    private string m_opponentPlayerId;

    private bool m_prevStateOfBannerAds;

    /// <summary>
    /// Accesss to the Component to make easy the referencing. If substituting with
    /// a normal singleton it would be PlankARManager.Instance.Method().
    /// </summary>
    public static PlankARManager Instance
    {
        get
        {
            return GetTypedInstance<PlankARManager>();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Static events must be removed in OnDestroy to avoid calls into a destroyed manager.
        NetworkEvents.CommunicationError += NetworkDisconnection;
        GameEvents.ARGameOver += HandleGameOver;
        NetworkEvents.PlayerIdShared += HandlePlayerIdReceived;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        NetworkEvents.CommunicationError -= NetworkDisconnection;
        GameEvents.ARGameOver -= HandleGameOver;
        NetworkEvents.PlayerIdShared -= HandlePlayerIdReceived;
    }

	private void HandlePlayerIdReceived(string playerId)
	{
        m_opponentPlayerId = playerId;
    }

    /// <summary>
    /// The player passed with the game over event is the round winner, so that side gets the point.
    /// </summary>
    private void HandleGameOver(PlayerInfo playerInfo)
    {
        if (playerInfo.isHost)
        {
            m_hostScore++;
        }
        else
        {
            m_clientScore++;
        }
    }

    /// <summary>
    /// Called when there is a disconnection in the network,
    /// restarts the game.
    /// </summary>
    private void NetworkDisconnection()
    {
        Core.Utils.PopupBase.ShowPopup<ARConnectionInterruptedPopup>("Prefabs/PopUps/ARConnectionInterruptedPopup",
            (button) =>
            {
                // A lost connection closes the game without the interstitial.
                CloseARGame(false);
            });
        
        Core.Analytics.Dispatcher.SendEvent("ar_lost_connection");
    }

    public static void StartARGame()
    {
        Instance.ResetScores();

        // Banner state is saved before banners are hidden, so CloseARGame can restore it.
        Instance.m_prevStateOfBannerAds = Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.AreBannerAdsEnabled();

        Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.EnableBannerAds(false);
    }

    public static void CloseARGame(bool showInterstitial = true)
    {
        // AR is turned off before the network shuts down and the level is cleared.
        Core.Utils.MonoSingleton<ARManager>.Instance.ActivateAR(false);

        // The cast assumes the active network manager is a EllavioNetworkManager.
        if (NetworkManager.singleton != null)
            ((EllavioNetworkManager)NetworkManager.singleton).ShutDown();

        var gameplayObject = Core.Utils.MonoSingleton<ARManager>.Instance.GetGameplayObject();
        var gameplay = gameplayObject.GetComponent<ARGameplay>();
        gameplay.ClearLevel();

        Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.EnableBannerAds(Instance.m_prevStateOfBannerAds);

        PlankScreenManager.ReplaceScreen(ScreenID.START_SCREEN, false);

        if (showInterstitial)
        {
            Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.TryToShowInterstitial("interstitial_close_ar", null);
        }
    }

    /// <summary>
    /// Scores last between rounds until StartARGame resets them.
    /// </summary>
    public int GetScore(bool isHost)
    {
        return !isHost ? m_clientScore : m_hostScore;
    }

    public string GetOpponentPlayerId()
    {
        return m_opponentPlayerId;
    }

    public void ResetScores()
    {
        m_hostScore = 0;
        m_clientScore = 0;
    }
}

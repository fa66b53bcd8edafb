/*
 * Shows the win or lose result of a finished AR match and offers a rematch or a return home.
 * Configure picks the animation from the winner. A local rematch restarts against the AI and
 * switches screens at once. A network rematch restarts the pawns, sends PLAYER_READY after a
 * second and may send a rematch request. The switch to gameplay then waits for the network
 * GameStart event. Opponent requests arrive through RematchRequested, which sets a flag that the
 * rematch button reads.
 */
using UnityEngine;
using System.Collections;

using UI;
using Core.Utils;

public class ARGameOverScreen : UI.Screen 
{
	[SerializeField]
	private UIAnimator m_gameOver = null;
	[SerializeField]
	private GameObject m_rematchRequested = null;

	private const string ANIM_ARGAMEWON = "ARGameWon";
	private const string ANIM_ARGAMELOST = "ARGameLost";

	/// <summary>
	/// Set when the opponent's rematch request arrives. It stays true for the life of this screen.
	/// </summary>
	private bool m_opponentRequestedRematch = false;

	protected override void Awake()
	{
		base.Awake();

		// Handlers are added here and removed in OnDestroy so the static events hold no reference
		// to a destroyed screen.
		NetworkEvents.RematchRequested += RematchRequested;
		NetworkEvents.GameStart += HandleNetworkGameStart;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		NetworkEvents.RematchRequested -= RematchRequested;
		NetworkEvents.GameStart -= HandleNetworkGameStart;
	}

	private void RematchRequested()
	{
		MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.DOG_BARK, UI.UIManager.AUDIO_CHANNEL, 1.0f);

		m_opponentRequestedRematch = true;
		m_rematchRequested.SetActive(true);
	}

	private void HandleNetworkGameStart()
	{
		PlankScreenManager.ReplaceScreen(ScreenID.MULTIPLAYER_GAMEPLAY_SCREEN, false);
	}

	public void Configure(PlayerInfo winner)
	{
		m_gameOver.gameObject.SetActive(true);

		if(winner.isLocal)
		{
			MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.NEW_HIGH_SCORE, UI.UIManager.AUDIO_CHANNEL, 1.0f);
			m_gameOver.PlayAnimation(ANIM_ARGAMEWON);
		}
		else
		{
			m_gameOver.PlayAnimation(ANIM_ARGAMELOST);
		}
	}

	public void OnRematchPressed()
	{
		GameObject gameplayObject = MonoSingleton<ARManager>.Instance.GetGameplayObject();
		ARGameplay gameplay = gameplayObject.GetComponent<ARGameplay>();

		MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, UI.UIManager.AUDIO_CHANNEL, 1.0f);

		// The AI game restarts and shows gameplay immediately. The network branch instead waits
		// for HandleNetworkGameStart to swap screens.
		if (ARGameplay.s_gameType == ARGameplay.GameType.LOCAL)
		{
			gameplay.RestartVSAI();
			PlankScreenManager.ReplaceScreen(ScreenID.MULTIPLAYER_GAMEPLAY_SCREEN, false);

		}
		else
		{
			m_gameOver.gameObject.SetActive(false);

			// Determine if you're host
			bool imHost = false;
			// ImHost is read from the networking singleton. When that singleton is missing or of
			// another type, this side restarts as a client.
			EllavioNetworkManager networkManager = UnityEngine.Networking.NetworkManager.singleton as EllavioNetworkManager;
			if (networkManager != null && networkManager.ImHost) 
			{
				imHost = true;
			}

			gameplay.RestartNetworkGame(imHost);

			StartCoroutine(SendPlayerReadyAfterDelay());

			// REMATCH_REQUEST is sent only when no request has come from the opponent, so a
			// rematch the opponent already asked for gets no second request.
			if (!m_opponentRequestedRematch)
			{
				NetworkMessenger.SendNetworkMessage(NetworkMessenger.REMATCH_REQUEST, new MirroredMessage());
			}
		}

		Core.Analytics.Dispatcher.SendEvent("ar_next_option", "choice", "rematch");
	}

	private IEnumerator SendPlayerReadyAfterDelay()
	{
		yield return new WaitForSeconds(1.0f);
		NetworkMessenger.SendNetworkMessage(NetworkMessenger.PLAYER_READY, null);
	}

	public void OnHomePressed()
	{
		MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_BACK, UI.UIManager.AUDIO_CHANNEL, 1.0f);
		PlankARManager.CloseARGame(true);
		Core.Analytics.Dispatcher.SendEvent("ar_next_option", "choice", "home");
	}

}

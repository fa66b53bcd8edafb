/*
 * Runs the AR plank game, either one local player against an AI pawn or two pawns over the
 * network. Init methods clear the container, spawn the pawns and call Configure. Configure places
 * the board at a height derived from the device, spawns a level and gives each pawn a PlayerInfo
 * on its start platform. Once StartGame sets the in-progress flag, Update steps each player
 * through a fixed cycle: raise the next platform, spawn a bridge, grow it while input is held,
 * drop it, then score it once. Reaching the last platform ends the game. In multiplayer, only the
 * host broadcasts the finish.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;

using Core.Utils;

public class ARGameplay : BaseBehaviour
{
	[SerializeField]
	private ARBridge m_bridgePrefab = null;
	[SerializeField]
	private Transform m_gameplayContainer = null;
	[SerializeField]
	private ARLevel[] m_levels = null;
	[SerializeField]
	private ARPlayerPawn m_localPlayerPrefab = null;
	[SerializeField]
	private ARPlayerPawn m_aiPlayerPrefab = null;
	[SerializeField]
	private ARPlayerPawn m_networkPlayerPrefab = null;
	[SerializeField]
	private GameObject m_smokeParticles = null;

	/// <summary>
	/// Walk-speed multipliers applied after a drop, chosen by the plank's grade.
	/// </summary>
	[SerializeField]
	private float m_goodSpeedBoost = 1.1f;
	[SerializeField]
	private float m_greatSpeedBoost = 1.5f;
	[SerializeField]
	private float m_perfectSpeedBoost = 2.0f;

	/// <summary>
	/// Configure subtracts m_distanceUnderCamera from the device height, then clamps the result
	/// between m_minHeight and m_maxHeight.
	/// </summary>
	[SerializeField]
	private float m_distanceUnderCamera = 0.25f;
	[SerializeField]
	private float m_minHeight = 0.25f;
	[SerializeField]
	private float m_maxHeight = 0.25f;

	// This hope fully serves as a tuning knob for random near misses
	public const float MAX_PLANK_OVERSHOOT = 2.0f;
	/// <summary>
	/// Passed to ARBridge.StartDropping. There it lengthens a too-long plank or shortens a
	/// too-short one by this amount.
	/// </summary>
	private const float FUDGE_FACTOR = 0.1f;
	private const float PLANK_GROW_SPEED = 9.0f;

	/// <summary>
	/// The clamped height of the board, set in Configure. Smoke spawns this far below each
	/// platform, and platforms bounce up by it.
	/// </summary>
	private float m_gameHeight;
	private float m_deviceHeight;
	private Vector3 m_oldGravity;
	private ARLevel m_currentLevel;
	private bool m_gameInProgress = false;
	private PlayerInfo[] m_playerInfos;
	private int m_currentLevelID = 0;

	public enum GameType
	{
		NONE, 
		LOCAL,
		MULTIPLAYER,
	}

	/// <summary>
	/// Static, so other scripts such as the game-over screen can tell whether the last game was
	/// against the AI or over the network.
	/// </summary>
	public static GameType s_gameType = GameType.NONE;

	protected override void OnEnable()
	{
		base.OnEnable();

		// Gravity is scaled by ten times the container's x scale so falls match the shrunken
		// world. For example, a scale of 0.05 halves gravity. OnDisable restores the saved value.
		m_oldGravity = Physics.gravity;
		Vector3 targetGravity = m_oldGravity;
		targetGravity *= m_gameplayContainer.localScale.x * 10.0f;
		Physics.gravity = targetGravity;
	}

	protected override void OnDisable()
	{
		Physics.gravity = m_oldGravity;

		base.OnDisable();
	}

	public void RestartVSAI()
	{
		InitGameVersusAI(m_deviceHeight);
	}

	// Restart with the next level in the list - useful for multiplayer games.
	public void RestartNetworkGame(bool host)
	{
		int levelID = GetLevelID();
		InitNetworkGame(levelID, host, m_deviceHeight);
	}

	public void InitGameVersusAI(float deviceHeight)
	{
		s_gameType = GameType.LOCAL;

		ClearLevel();

		ARPlayerPawn localPlayer = Instantiate<ARPlayerPawn>(m_localPlayerPrefab, m_gameplayContainer);		
		ARPlayerPawn aiPlayer = Instantiate<ARPlayerPawn>(m_aiPlayerPrefab, m_gameplayContainer);
	
		int levelId = GetLevelID();
		Configure(levelId, deviceHeight, localPlayer, aiPlayer);
	}

	public void InitNetworkGame(int level, bool host, float deviceHeight)
	{
		s_gameType = GameType.MULTIPLAYER;

		ClearLevel();
		// Swapping prefabs by host keeps the host's pawn at index 0 on both machines. Each device
		// spawns its own pawn as local.
		ARPlayerPawn player1 = Instantiate<ARPlayerPawn>(host ? m_localPlayerPrefab : m_networkPlayerPrefab, m_gameplayContainer);
		ARPlayerPawn player2 = Instantiate<ARPlayerPawn>(host ? m_networkPlayerPrefab : m_localPlayerPrefab, m_gameplayContainer);

		Configure(level, deviceHeight, player1, player2);
	}

	// Resets global gameplay
	public void ClearLevel()
	{
		if (m_currentLevel != null) 
		{
			// Children are destroyed from the end so removing one does not shift the indices still
			// to visit. Destruction only runs once a level has been spawned.
			for (int i = m_gameplayContainer.childCount - 1; i >= 0; i--) 
			{
				Destroy (m_gameplayContainer.GetChild(i).gameObject);
			}
		}
		m_gameInProgress = false;
	}

	public void Configure(int levelId, float deviceHeight, params ARPlayerPawn[] players)
	{
		m_deviceHeight = deviceHeight;
		m_currentLevelID = levelId;

		m_playerInfos = new PlayerInfo[players.Length];

		// Worked example: a device height of 1.2 minus 0.25 gives 0.95, which the clamp then
		// limits. With both default bounds at 0.25, any height yields 0.25.
		deviceHeight -= m_distanceUnderCamera;

		m_gameHeight = Mathf.Clamp(deviceHeight, m_minHeight, m_maxHeight);

		m_gameplayContainer.localPosition = Vector3.up * m_gameHeight;

		// Instantiate level
		m_currentLevel = Instantiate<ARLevel>(m_levels[levelId], m_gameplayContainer);
		m_currentLevel.Configure();

		for(int i = 0; i < players.Length; i++)
		{
			// Player i starts on the level's start platform i. The level must supply at least as
			// many start platforms as there are pawns.
			ARPlatform startPlatform = m_currentLevel.GetStartPlatform(i);

			if(m_smokeParticles != null)
			{
				GameObject smoke = Instantiate(m_smokeParticles, startPlatform.transform.position - Vector3.up * m_gameHeight, m_smokeParticles.transform.localRotation);
				smoke.transform.SetParent(m_currentLevel.transform);
			}

			m_playerInfos[i] = new PlayerInfo(i, startPlatform);
			players[i].Configure(m_playerInfos[i]);
		}
	}

	/// <summary>
	/// The first level is random. Later calls step to the next index and wrap around. With three
	/// levels, index 1 gives 2 and index 2 gives 0.
	/// </summary>
	public int GetLevelID()
	{
		if (m_currentLevel == null) 
		{
			// Level doesn't exist in AR yet - get a random one.
			return UnityEngine.Random.Range(0, m_levels.Length);
		}
		else
		{
			// Already in a level, get the next one.
			return ((m_levels.Length - 1) <= m_currentLevelID ? 0 : m_currentLevelID + 1);	
		}
	}

	public void StartGame()
	{
		m_gameInProgress = true;
		GameEvents.SendARStartEvent();
	}

	private void TryGeneratePlatform(PlayerInfo playerInfo)
	{
		// A new platform is raised only after nextPlatform has been cleared. numPlatforms is
		// incremented first, so the first generated platform is number 1.
		if(playerInfo.nextPlatform == null)
		{
			playerInfo.numPlatforms++;

			ARPlatform platform = m_currentLevel.GetPlatform(playerInfo.playerIndex, playerInfo.numPlatforms);
			playerInfo.nextPlatform = platform;

			platform.gameObject.SetActive(true);

			if(m_smokeParticles != null)
			{
				GameObject smoke = Instantiate(m_smokeParticles, platform.transform.position - Vector3.up * m_gameHeight, m_smokeParticles.transform.localRotation);
				smoke.transform.SetParent(m_currentLevel.transform);
			}

			StartCoroutine(platform.BounceUpAR(m_gameHeight));
		}
	}

	private void TryGenerateBridge(PlayerInfo playerInfo)
	{
		// A bridge is spawned on the active platform only while the player is scaling and has no
		// bridge. Configure aims it at nextPlatform, so that must already be set.
		if(playerInfo.activeBridge == null && playerInfo.isScaling == true)
		{
			ARBridge bridge = Instantiate(m_bridgePrefab, playerInfo.activePlatform.transform, false);
			bridge.Configure(playerInfo);

			playerInfo.activeBridge = bridge;
		}
	}

	private void TryScaleBridge(PlayerInfo playerInfo)
	{
		if(playerInfo.isInputActive && playerInfo.isScaling == true)
		{
			float distanceToTarget = playerInfo.activeBridge.DistanceToTarget();

			// If the bridge is too long and overshoot the target, drop the bridge.
			if(distanceToTarget < -MAX_PLANK_OVERSHOOT)
			{
				DropBridge(playerInfo);
			}
			// Else scale the bridge.
			else
			{
				playerInfo.activeBridge.Scale(PLANK_GROW_SPEED);
			}
		}
	}

	private void TryDropBridge(PlayerInfo playerInfo)
	{
		if (playerInfo.isScaling == true && playerInfo.isInputActive == false)
		{
			DropBridge(playerInfo);
		}
	}

	private void DropBridge(PlayerInfo playerInfo)
	{
		// Clearing isScaling first stops TryScaleBridge and TryDropBridge from acting on this
		// bridge again.
		playerInfo.isScaling = false;

		ARBridge activeBridge = playerInfo.activeBridge;

		// StartDropping computes the result and grade, so they are read only after this call.
		activeBridge.StartDropping(FUDGE_FACTOR);

		// Send Bridge Size
		if (s_gameType == GameType.MULTIPLAYER && playerInfo.isLocal)
		{
			// Only the local player's plank length goes over the network, so the remote copy can
			// replay the same size.
			PlankMessage msg = new PlankMessage();
			msg.size = activeBridge.GetSize();
			NetworkMessenger.SendNetworkMessage(NetworkMessenger.PLANK_DONE, msg);
		}

		playerInfo.state = PlayerInfo.State.DROPPING;

		playerInfo.plankLengthState = activeBridge.GetResult();
		playerInfo.plankQuality = activeBridge.GetQuality();

		// For example, an initial speed of 2 with a GREAT plank and the default 1.5 boost gives a
		// walk speed of 3.
		playerInfo.walkSpeed = playerInfo.initialWalkSpeed * GetSpeedBoost(playerInfo.plankQuality);

	}

	private void TryScorePoints(PlayerInfo playerInfo)
	{

		if(playerInfo.activeBridge == null)
		{
			return;
		}

		// hasBeenScored makes each bridge count once. Scoring waits until the bridge has left
		// SCALING and DROPPING, which means it has landed or is falling.
		if(playerInfo.activeBridge.hasBeenScored == false)
		{
			ARBridge.State state = playerInfo.activeBridge.GetState();
			ARBridge.Result result = playerInfo.activeBridge.GetResult();

			if(state != ARBridge.State.SCALING && state != ARBridge.State.DROPPING)
			{
				if(result == ARBridge.Result.MADE_IT)
				{
					ScorePoints(playerInfo);
				}
				else
				{
					GameEvents.SendARFailedEvent(playerInfo);
				}

				playerInfo.activeBridge.hasBeenScored = true;
			}
		}
	}

	private void ScorePoints(PlayerInfo playerInfo)
	{
		bool lastPlatform = false;
		// Landing on the player's last platform ends play. Clearing m_gameInProgress stops Update
		// for every player.
		if (playerInfo.nextPlatform == m_currentLevel.GetLastPlatform(playerInfo.playerIndex))
		{
			m_gameInProgress = false;
			lastPlatform = true;

			// The host is the only one that can end the game.(or singleplayer)
			EllavioNetworkManager networkManager = NetworkManager.singleton as EllavioNetworkManager;
			// The || stops at a LOCAL game, so the network manager is read only in multiplayer.
			if (s_gameType == GameType.LOCAL || networkManager.ImHost) 
			{
				if (s_gameType == GameType.MULTIPLAYER)
				{
					PlayerIDMessage msg = new PlayerIDMessage();
					msg.playerID = playerInfo.playerIndex;
					// The host sends the winner's index to every client. The client side needs no
					// further action here besides analytics.
					NetworkServer.SendToAll(NetworkMessenger.GAME_FINISHED, msg);

					SendGameOverAnalytics(false, playerInfo.isLocal);
				}
				else
				{
					GameEvents.SendARGameOverEvent(playerInfo);
					SendGameOverAnalytics(true, playerInfo.isLocal);
				}
			}
			else
			{
				//We've won, but opponent has not ended the game as of yet
				SendGameOverAnalytics(false, playerInfo.isLocal);
			}
		}

		if(!lastPlatform)
		{
			GameEvents.SendARMadeItEvent(playerInfo);
		}
	}

	private void SendGameOverAnalytics(bool versusAi, bool win)
	{
		// The second argument is passed playerInfo.isLocal. A "win" therefore means the local
		// player reached the end.
		Core.Analytics.Dispatcher.Param[] gameInfo = new Core.Analytics.Dispatcher.Param[]
		{
			new Core.Analytics.Dispatcher.Param("opponent", !versusAi ? PlankARManager.Instance.GetOpponentPlayerId() : "Ai"),
			new Core.Analytics.Dispatcher.Param("count", m_currentLevel.GetLevelSize()),
			new Core.Analytics.Dispatcher.Param("result", !win ? "loss" : "win")
		};

		Core.Analytics.Dispatcher.SendEvent("ar_game_over_stats", gameInfo);
	}
		
	protected override void Update()
	{
		// Nothing runs before StartGame or after a game ends. m_playerInfos exists only after
		// Configure.
		if(m_gameInProgress == false)
		{
			return;
		}

		// Update all platforms in gameplay
		for(int i = 0; i < m_playerInfos.Length; i++)
		{
			PlayerInfo playerInfo = m_playerInfos[i];

			// The order matters: a platform must exist before a bridge can aim at it, and a bridge
			// must exist before it can grow, drop or score.
			TryGeneratePlatform(playerInfo);
			TryGenerateBridge(playerInfo);
			TryScaleBridge(playerInfo);
			TryDropBridge(playerInfo);

			TryScorePoints(playerInfo);
		}
	}

	/// <summary>
	/// Grades other than GOOD, GREAT and PERFECT leave the walk speed unchanged.
	/// </summary>
	private float GetSpeedBoost(ScoreMarker.Grade grade)
	{
		switch(grade)
		{
			case ScoreMarker.Grade.GOOD:
				return m_goodSpeedBoost;
			case ScoreMarker.Grade.GREAT:
				return m_greatSpeedBoost;
			case ScoreMarker.Grade.PERFECT:
				return m_perfectSpeedBoost;
			default:
				return 1.0f;
		}
	}
}

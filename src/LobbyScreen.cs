/*
 * Drives the AR lobby from mode choice to the gameplay screen. Versus AI, the player picks a
 * detected surface, the gameplay object is placed there, and the game starts after a delay. Versus
 * a friend on a local network, the host picks a surface, sends its position in a map message, maps
 * the area and sends the serialized AR world map. The client collects that map through transmitter
 * events, relocalizes, aligns to the host's transform and reports MAP_SYNC_DONE. Awake subscribes
 * the network and AR handlers and OnDestroy removes them, while m_waitingMap and m_sendingMap
 * track which transmitter handlers are still attached.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Networking;
using UnityEngine.XR.iOS;
using UnityEngine.Networking.NetworkSystem;

using System.Collections;

using Core.Ads;
using Core.Analytics;
using Core.Localisation;
public class LobbyScreen : UI.Screen
{
	/// <summary>
	/// PlayerPrefs key set to 1 once permission is reported rejected. Start re-verifies permission
	/// only when this key is greater than 0.
	/// </summary>
	private const string CAMERA_PERMISSION_REJECTED="CameraPermissionRejected";

	/// <summary>
	/// Seconds to wait before showing the move-around prompt.
	/// </summary>
	private const float MOVE_AROUND_DELAY = 1.0f;
	/// <summary>
	/// Further seconds after which the prompt text switches to the map-green hint.
	/// </summary>
	private const float CHANGE_TEXT_DELAY = 5.0f;
	/// <summary>
	/// Seconds StartGame waits before replacing this screen with gameplay.
	/// </summary>
	private const float LOBBY_DELAY = 2.0f;

	[SerializeField]
	private GameObject m_netWorkModel;
	[SerializeField]
	private Text m_debugState;
	[SerializeField]
	private Text m_debugData;
	[SerializeField]
	private Text m_debugId;
	[SerializeField]
	private Text m_userFeedback;
	[SerializeField]
	private Button m_chooseARGameAreaButton;
	[SerializeField]
	private GameObject m_chooseMode;
	[SerializeField]
	private GameObject m_moveAround;
	[SerializeField]
	private Text m_moveAroundText;
	[SerializeField]
	private GameObject m_standNextToFriend;
    [SerializeField]
	private Text m_wifiTip;
    [SerializeField]
	private Text m_colourText;

	/// <summary>
	/// Stays null until friend mode calls InitNetwork, which is why Update checks it first.
	/// </summary>
	private EllavioNetworkManager m_networkManager;
	private Text m_chooseARGameAreaButtonText;

	/// <summary>
	/// Set only by OnPlayVersusAI. It decides whether surface placement and GameReady skip the
	/// network path.
	/// </summary>
	private bool m_playingVersusBot;

	/// <summary>
	/// Client-side flags. TryToSetMap places the level only when the world map has relocalized and
	/// the host's map message has arrived.
	/// </summary>
	private bool m_mapReceived;
	private bool m_mapPositionReceived;

	/// <summary>
	/// The host's map message, holding position, rotation, level id and height, which TryToSetMap
	/// and EditorSetMap read.
	/// </summary>
	private MapMessage m_ARmapInfo;

	private ARGameplay m_arStarter;

	protected override void Awake()
	{
		base.Awake();

		PlankARManager.StartARGame();

		// Only the mode choice panel starts visible; the later states turn the other panels on.
		m_chooseMode.gameObject.SetActive(true);
		m_chooseARGameAreaButton.gameObject.SetActive (false);
		m_moveAround.SetActive(false);
		m_standNextToFriend.SetActive (false);
		m_wifiTip.gameObject.SetActive(false);

		NetworkEvents.PlayerConnected += NetworkPlayerConnected;
		NetworkEvents.GameReady += NetworkGameReady;
		NetworkEvents.GameStart += NetworkGameStart;
		NetworkEvents.MapTransformReceived += HandleMapInfoReceived;
		NetworkEvents.MapSyncDone += HandleMapSyncDone;

		AREvents.SurfaceLost += HandleARSurfaceLost;
		AREvents.SurfaceDetected += HandleARSurfaceDetected;

		m_playingVersusBot = false;
		m_chooseARGameAreaButtonText = m_chooseARGameAreaButton.GetComponentInChildren<Text>(true);
        m_userFeedback.text = string.Empty;
	}

	protected override void Start()
	{
		base.Start();

	    if(PlayerPrefs.GetInt(CAMERA_PERMISSION_REJECTED, 0) > 0)
	    {
	        // The result comes back as a string to CameraPermissionCallback, named here by object
	        // name and method name.
	        iOSCameraPermission.VerifyPermission( this.name, "CameraPermissionCallback" );
	    }
	}

	private void CameraPermissionCallback(string result)
    {
        // Only the literal "false" counts as a rejection; any other result is ignored.
        if(result == "false")
        {
            ARConnectionInterruptedPopup popup = Core.Utils.PopupBase.ShowPopup<ARConnectionInterruptedPopup>("Prefabs/PopUps/ARConnectionInterruptedPopup", button =>
            {
                    PlankARManager.CloseARGame(true);
            });
            popup.Init(TextManager.Get("ARLobby.YouNeedCameraPermission"),TextManager.Get("ARLobby.Ok")); 
            // Records the rejection so the next Start re-verifies permission.
            PlayerPrefs.SetInt(CAMERA_PERMISSION_REJECTED,1);
        }
    }

	private void GoToStateSearchOpponent()
    {
		InitNetwork();
        m_userFeedback.text = TextManager.Get("ARLobby.SearchingPlayers");

		
	}

	private void InitNetwork()
	{
		// Reuses an existing network manager and restarts it, or creates one from the prefab when
		// none exists yet.
		if(NetworkManager.singleton == null)
		{
			GameObject net = Instantiate(m_netWorkModel);
			m_networkManager = net.GetComponent<EllavioNetworkManager>();
		}
		else
		{
			m_networkManager = NetworkManager.singleton as EllavioNetworkManager;
			m_networkManager.Restart();
		}

		m_debugState.text = "Connecting";
		m_debugId.text = Core.Utils.MonoSingleton<Kanga.Server>.Instance.AuthDetails.authGameEditionVersion;
	}

	/// <summary>
	/// The map message is only stored here; the flag is consumed later by TryToSetMap.
	/// </summary>
	void HandleMapInfoReceived(MapMessage message)
	{
		m_mapPositionReceived = true;
		m_ARmapInfo = message;
	}

	void HandleMapSyncDone()
	{
        m_userFeedback.text = string.Empty;
		GameReady();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		NetworkEvents.PlayerConnected -= NetworkPlayerConnected;
		NetworkEvents.GameReady -= NetworkGameReady;
		NetworkEvents.GameStart -= NetworkGameStart;
		NetworkEvents.MapTransformReceived -= HandleMapInfoReceived;
		NetworkEvents.MapSyncDone -= HandleMapSyncDone;

		AREvents.SurfaceLost -= HandleARSurfaceLost;
		AREvents.SurfaceDetected -= HandleARSurfaceDetected;

		// Removes only the transmitter handlers still attached, because MapReceived and MapSent
		// clear these flags when they unsubscribe.
		if(m_waitingMap)
        {
        	NetworkTransmitter.OnDataCompletelyReceived -= MapReceived;
			NetworkTransmitter.OnDataFragmentReceived -= MapFragmentReceived;
		}

		if(m_sendingMap)
		{
			NetworkTransmitter.OnDataCompletelySent -= MapSent;
			NetworkTransmitter.OnDataFragmentSent -= MapFragmentSent;
		}
	}

	private void NetworkGameStart()
	{		
		m_debugState.text = "Game started";
		StartCoroutine(StartGame());
	}

	private void NetworkGameReady()
	{
		m_debugState.text = "Ready";

		// The host chooses and maps the play area, and the other player waits to receive that map.
		if(m_networkManager.ImHost)
		{
			GoToStateARSearchLocation();
		}
		else
		{
			GoToWaitingFriendMappingState();
		}

		m_wifiTip.gameObject.SetActive(false);

		NetworkMessenger.SendNetworkMessage(NetworkMessenger.SHARE_PLAYER_ID,new MirroredMessage());
	}

	private void NetworkPlayerConnected()
	{
		m_debugState.text = "Connected";
	}

	/// <summary>
	/// Waits LOBBY_DELAY, then swaps to the multiplayer gameplay screen and sends an analytics
	/// event.
	/// </summary>
	IEnumerator StartGame()
	{
		yield return new WaitForSeconds(LOBBY_DELAY);

		PlankScreenManager.ReplaceScreen( ScreenID.MULTIPLAYER_GAMEPLAY_SCREEN, false);
		Core.Analytics.Dispatcher.SendEvent("ar_game_started");	
	}

	public void GameReady()
	{
		// A bot game starts locally. A network game sends PLAYER_READY instead and starts only
		// when the GameStart event reaches NetworkGameStart.
		if(m_playingVersusBot)
		{
			StartCoroutine(StartGame());
		}
		else
		{
			NetworkMessenger.SendNetworkMessage(NetworkMessenger.PLAYER_READY,null);
		}
	}

	void Update()
	{
		if(m_networkManager != null && m_debugData != null && m_debugData.gameObject.activeInHierarchy)
		{
			m_debugData.text = m_networkManager.GetUserCount() +" | "+ m_networkManager.GetMatchingServerData();
		}
	}

	/// <summary>
	/// Used by the host and by the versus-AI path on device. It starts AR play-area location and
	/// keeps the place button disabled until a surface is detected.
	/// </summary>
	void GoToStateARSearchLocation()
    {
    	Core.Utils.MonoSingleton<ARManager>.Instance.ActivateAR(true);
		Core.Utils.MonoSingleton<ARManager>.Instance.StartSession(null);
    	Core.Utils.MonoSingleton<ARManager>.Instance.StartPlayAreaLocation();
    	CheckCameraPermission();
        m_userFeedback.text = string.Empty;
		m_moveAroundText.text = TextManager.Get("ARLobby.MoveAround");
    	StartCoroutine(ShowMoveAroundDelayed());
    	m_chooseARGameAreaButton.interactable = false;
    }
    
    /// <summary>
    /// The prompt appears after 1 second and its text changes after 6 seconds in total, unless
    /// surface detection stops it first.
    /// </summary>
    IEnumerator ShowMoveAroundDelayed()
    {
    	yield return new WaitForSeconds(MOVE_AROUND_DELAY);
    	m_moveAround.SetActive(true);
    	yield return new WaitForSeconds(CHANGE_TEXT_DELAY);
    	m_moveAround.GetComponentInChildren<Text>().text = TextManager.Get("ARLobby.MapGreen");
    }

    void HandleARSurfaceLost()
    {
		m_chooseARGameAreaButton.interactable = false;
		m_chooseARGameAreaButtonText.text = TextManager.Get("ARLobby.ButtonSearch");
    }

    void HandleARSurfaceDetected()
	{
		// Stops every coroutine started on this component, which cancels the pending move-around
		// prompt.
		StopAllCoroutines();
		m_moveAround.SetActive(false);
        m_userFeedback.text = TextManager.Get("ARLobby.MapGreen");
		m_chooseARGameAreaButton.gameObject.SetActive (true);
		m_chooseARGameAreaButton.interactable = true;
		m_chooseARGameAreaButtonText.text = TextManager.Get("ARLobby.ButtonPlace");
    }

	/// <summary>
	/// Places the gameplay object at the located play area. It then either starts the AI game or
	/// begins sharing the map with the friend.
	/// </summary>
	public void OnSurfaceChoosedPressed()
	{
        m_userFeedback.text = string.Empty;
		Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE ,AudioChannels.CHANNEL_SFX,1f);
		m_colourText.gameObject.SetActive(true);
		m_colourText.text = TextManager.Get("ARLobbyScreen.HostYouAreColour");

		Core.Utils.MonoSingleton<ARManager>.Instance.StopPlayAreaLocation();
		m_chooseARGameAreaButton.gameObject.SetActive(false);

		GameObject gameplayLevel = Core.Utils.MonoSingleton<ARManager>.Instance.GetGameplayObject();
		gameplayLevel.SetActive(true);
		m_arStarter = gameplayLevel.GetComponent<ARGameplay>();

		Vector3 mapRoot = Core.Utils.MonoSingleton<ARManager>.Instance.GetPlayAreaLocation();
		Quaternion rotation = Core.Utils.MonoSingleton<ARManager>.Instance.GetPlayAreaRotation();
		gameplayLevel.transform.position = mapRoot;
		gameplayLevel.transform.rotation = rotation;

		float height = Core.Utils.MonoSingleton<ARManager>.Instance.GetDeviceHeight();

		// In a bot game, the game is set up with the device height and GameReady starts it after
		// LOBBY_DELAY.
		if(m_playingVersusBot)
		{
			m_userFeedback.gameObject.SetActive(false);
			m_arStarter.InitGameVersusAI(height);
			GameReady();
		}
		else
		{
			m_moveAround.SetActive(true);
			m_moveAroundText.text = TextManager.Get("ARLobby.MoveToMap");

			int levelId = m_arStarter.GetLevelID();
			m_arStarter.InitNetworkGame(levelId,true,height);

			// The client applies these values in TryToSetMap so both devices place the same level
			// at the same spot.
			MapMessage msg = new MapMessage();
			msg.position = mapRoot;
			msg.rotation = rotation;
			msg.levelId = levelId;
			msg.height = height;

			NetworkMessenger.SendNetworkMessage(NetworkMessenger.MAP_POSITION,msg);
			// Mapping progress reports to MapAreaCallback, and its DONE state sends the map.
			Core.Utils.MonoSingleton<ARManager>.Instance.MapArea(MapAreaCallback);
			m_debugState.text = "Start mapping";

		}
	}

	void MapAreaCallback(ARMapArea.MappingState state)
	{
		// Each state only updates debug text, except DONE, which starts sending the map.
		switch(state)
		{
			case ARMapArea.MappingState.MAPPING:
			m_debugState.text = "MAPPING AR MAP";
			break;
			
			case ARMapArea.MappingState.SAVING:
			m_debugState.text = "SAVINGF AR MAP";
			break;

			case ARMapArea.MappingState.DONE:
			GoToSendingMap();
			m_debugState.text = "MAPPED AR MAP";
			break;
		}
	}

	void GoToWaitingFriendMapSyncState()
	{
		m_userFeedback.text = TextManager.Get("ARLobby.WaitFriend");
		m_debugState.text = "Waiting friend";
	}

	void GoToWaitingFriendMappingState()
	{
		m_colourText.gameObject.SetActive(true);
		m_colourText.text = TextManager.Get("AR.LobbyScreen.ClientYouAreColour");
        m_userFeedback.text = TextManager.Get("ARLobby.WaitFriend");

        // The flag is set along with the subscriptions so OnDestroy knows to remove them.
        m_waitingMap = true;
		NetworkTransmitter.OnDataCompletelyReceived += MapReceived;
		NetworkTransmitter.OnDataFragmentReceived += MapFragmentReceived;
		m_debugState.text = "Waiting map";
	}

	void GoToSendingMap()
	{
		m_moveAround.SetActive(false);
		m_userFeedback.text = TextManager.Get("ARLobby.Sync");
		ARWorldMap map = Core.Utils.MonoSingleton<ARManager>.Instance.GetARMap();
		// The world map is serialized to bytes so it can travel through SendBytesToClients.
		byte[] data = map.SerializeToByteArray();

		m_networkManager.SendBytesToClients(0, data);
		
		// The flag marks that the sent handlers are attached, for OnDestroy.
		m_sendingMap = true;
		NetworkTransmitter.OnDataCompletelySent += MapSent;
		NetworkTransmitter.OnDataFragmentSent += MapFragmentSent;
		m_debugState.text = "Sending map...";
	}

	/// <summary>
	/// Flags recording which transmitter handlers are currently subscribed.
	/// </summary>
	bool m_waitingMap;
	bool m_sendingMap;

	/// <summary>
	/// Fires once the whole map is sent. It detaches both sent handlers before the host waits for
	/// the friend's sync.
	/// </summary>
	void MapSent(int transmissionId, byte[] data)
	{
		m_sendingMap = false;
		NetworkTransmitter.OnDataCompletelySent -= MapSent;
		NetworkTransmitter.OnDataFragmentSent -= MapFragmentSent;

		m_debugState.text="Map sent";
		GoToWaitingFriendMapSyncState();
	}

	void MapFragmentSent(int transmissionId, byte[] data)
	{
		m_debugState.text = "Map  fragemnt sent " + transmissionId;
	}

	void MapFragmentReceived(int transmissionId, byte[] data)
	{
		m_debugState.text = "received map fragment "+transmissionId;
	}

	/// <summary>
	/// Fires once the whole map is received. It detaches both handlers, re-enables AR and
	/// relocalizes against the host's map.
	/// </summary>
	void MapReceived(int transmissionId, byte[] data)
	{
		m_waitingMap = false;
		NetworkTransmitter.OnDataCompletelyReceived -= MapReceived;
		NetworkTransmitter.OnDataFragmentReceived -= MapFragmentReceived;
        
        m_userFeedback.text = string.Empty;

		m_moveAroundText.text = TextManager.Get("ARLobby.FindGameArea");
		m_moveAround.SetActive(true);

		m_standNextToFriend.SetActive(true);

		Core.Utils.MonoSingleton<ARManager>.Instance.ActivateAR(true);
		CheckCameraPermission();

		// In the editor the bytes are not deserialized; EditorSetMap places the level at the
		// origin instead.
		if(Application.isEditor)
		{
			EditorSetMap();
		}
		else
        {
	        ARWorldMap map = ARWorldMap.SerializeFromByteArray(data);
			Core.Utils.MonoSingleton<ARManager>.Instance.SyncMap(map, SyncMapCallback);

			m_debugState.text = "Map received "+transmissionId;
		}
	}

	void SyncMapCallback(ARLocationSync.RelocationState state)
	{
		switch(state)
		{
			case ARLocationSync.RelocationState.STARTED:
			m_debugState.text = "MAP SYNC STARTED";
			break;

			case ARLocationSync.RelocationState.RELOCATING:
			m_debugState.text = "MAP SYNC RELOCATING";
			break;

			case ARLocationSync.RelocationState.DONE:
			// Relocalization is done, but the level is placed only if the map message has also
			// arrived.
			m_mapReceived = true;
			TryToSetMap();
			m_debugState.text = "MAP SYNC DONE";
			break;
		}
	}

	void EditorSetMap()
	{
        m_userFeedback.text = string.Empty;
        m_moveAround.SetActive(false);
		GameObject gameplayLevel = Core.Utils.MonoSingleton<ARManager>.Instance.GetGameplayObject();
		gameplayLevel.SetActive(true);
		Core.Utils.MonoSingleton<ARManager>.Instance.SyncTransform(Vector3.zero, Quaternion.identity);
		m_arStarter = gameplayLevel.GetComponent<ARGameplay>();
		// Depends on m_ARmapInfo already holding the host's level id, and uses a fixed height of
		// 30.
		m_arStarter.InitNetworkGame(m_ARmapInfo.levelId,false, 30.0f);
		NetworkMessenger.SendNetworkMessage(NetworkMessenger.MAP_SYNC_DONE,null);
	}

	void TryToSetMap()
	{
		// If either flag is still false, this call does nothing.
		if(m_mapPositionReceived && m_mapReceived)
		{
            m_userFeedback.text = string.Empty;
            m_moveAround.SetActive(false);
			GameObject gameplayLevel = Core.Utils.MonoSingleton<ARManager>.Instance.GetGameplayObject();
			gameplayLevel.SetActive(true);
			// Aligns the client's world to the host's play-area position and rotation.
			Core.Utils.MonoSingleton<ARManager>.Instance.SyncTransform(m_ARmapInfo.position, m_ARmapInfo.rotation);
			m_arStarter = gameplayLevel.GetComponent<ARGameplay>();
			m_arStarter.InitNetworkGame(m_ARmapInfo.levelId,false, m_ARmapInfo.height);
			// Tells the peer that this device's map sync is complete.
			NetworkMessenger.SendNetworkMessage(NetworkMessenger.MAP_SYNC_DONE,null);
		}
		
	}

	public void OnPlayVersusAI()
	{
		Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE ,AudioChannels.CHANNEL_SFX,1f);
		m_chooseMode.SetActive(false);
		m_playingVersusBot = true;

		// In the editor there is no surface detection: the AI game is set up with height 2.0 and
		// started directly.
		if(Application.isEditor)
		{
			Core.Utils.MonoSingleton<ARManager>.Instance.ActivateAR(true);
			Core.Utils.MonoSingleton<ARManager>.Instance.StartSession(null);
			GameObject gameplayLevel = Core.Utils.MonoSingleton<ARManager>.Instance.GetGameplayObject();
			m_arStarter = gameplayLevel.GetComponent<ARGameplay>();
			m_arStarter.InitGameVersusAI(2.0f);
			StartCoroutine(StartGame());
		}
		else
		{
			GoToStateARSearchLocation();
		}
	}
	
	public void CheckCameraPermission()
	{
		StartCoroutine(DelayedCameraCheck());
	}
	
	IEnumerator DelayedCameraCheck()
	{
		// Waits a tenth of a second before asking for the permission state.
		yield return new WaitForSeconds(0.1f);
		iOSCameraPermission.VerifyPermission( this.name, "CameraPermissionCallback" );
	}
	
	public void OnPlayVersusFriend()
	{
        Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE ,AudioChannels.CHANNEL_SFX,1f);
        
        // Friend mode requires local area network reachability; otherwise a popup asks for Wi-Fi
        // and the lobby stays on mode choice.
        if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
        	m_wifiTip.gameObject.SetActive(true);
			m_chooseMode.SetActive(false);
	        GoToStateSearchOpponent();
        }
        else
        {
            ARConnectionInterruptedPopup popup = Core.Utils.PopupBase.ShowPopup<ARConnectionInterruptedPopup>("Prefabs/PopUps/ARConnectionInterruptedPopup", null);
			popup.Init(TextManager.Get("ARLobby.WifiRequired"),TextManager.Get("ARLobby.Ok"));
        }
	}

	public void OnPressBackButton()
	{
		Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_BACK ,AudioChannels.CHANNEL_SFX,1f);
		// Leaving the lobby closes the AR game.
		PlankARManager.CloseARGame(true);
	}
}

/*
 * Builds the AR half of the scene in code. BuildAR assembles the AR rig (camera, surface detection
 * and the find-player arrow) and the AR gameplay board, then hands both, along with the non-AR
 * root, to one manager component. ARLevel and Pawn<T> make the level and pawn prefabs that the
 * board component receives. LobbyScreen, NetworkManagerPrefab, ARGamePlayScreen and
 * ARGameOverScreen build screen prefabs that Scene.Build registers with the screen manager. Every
 * value is written through Add and Set, so each field name string here must match a serialized
 * field name on the target component exactly.
 */
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The AR part of the scene: the AR manager with its camera, surface detection and mapping,
    /// the AR gameplay board with its levels and pawns, and the AR screens.
    /// </summary>
    public static partial class Scene
    {
        /// <summary>
        /// Scene.Build calls this after the characters exist, because the pawns take the first two
        /// entries of characters. It also needs the non-AR root, which the manager holds next to
        /// the AR root.
        /// </summary>
        private static void BuildAR(GameObject root, Canvas canvas, List<PlayerModelAccessor> characters, GameObject nonAR)
        {
            // Registers fixed lengths for the two countdown animations: 3 seconds for the first
            // countdown and 2 seconds for the respawn countdown.
            EngineHost.SetAnimationLength("ARCountdown", 3f);
            EngineHost.SetAnimationLength("ARCountdownRespawn", 2f);

            var ar = Child(root, "AR");
            var arCamera = Child(ar, "ARCamera");
            // Both this camera and the non-AR camera carry the MainCamera tag. At start only the
            // non-AR one is live, because the AR root is deactivated below.
            arCamera.tag = "MainCamera";
            var arrow = Child(ar, "FindPlayerArrow");
            var surface = Child(ar, "SurfaceDetection");
            var plane = Child(surface, "Plane");
            // Places the four corners of a 0.5 by 0.5 square, centred on the plane, in order
            // around its edge on x and z: (-0.25, -0.25), (0.25, -0.25), (0.25, 0.25), (-0.25,
            // 0.25). They become the children Corner0 to Corner3.
            var corners = new[] { new Vector3(-0.25f, 0, -0.25f), new Vector3(0.25f, 0, -0.25f), new Vector3(0.25f, 0, 0.25f), new Vector3(-0.25f, 0, 0.25f) }
                .Select((corner, i) => { var go = Child(plane, "Corner" + i); go.transform.localPosition = corner; return go; }).ToArray();
            var surfaceRenderer = plane.AddComponent<MeshRenderer>();
            surfaceRenderer.sharedMaterial = Material("Surface");
            // The detector receives the plane's renderer, its transform, the four corners, and the
            // two colours green and red.
            Add<ARSurfaceDetection>(surface, "m_renderer", surfaceRenderer, "m_plane", plane.transform, "m_planeCorners", corners,
                "m_enabledColor", Color.green, "m_fordbiddenColor", Color.red);
            // The AR root starts inactive, so the non-AR objects are what shows when the scene
            // root is activated.
            ar.SetActive(false);

            var gameplay = Child(root, "ARGameplay");
            var container = Child(gameplay, "Container");
            // Anything placed under this container shows at one twentieth of its size. For
            // example, a 2-unit tower box would measure 0.1.
            container.transform.localScale = Vector3.one * 0.05f;
            var bridge = EngineHost.CreatePrefab("ARBridge");
            // The bridge starts with zero y scale. Its collider spans local y 0 to 1 and x -0.1 to
            // 0, so the collider's height follows whatever y scale the bridge is given. It is set
            // up the same way as the non-AR bridge in Build.
            bridge.transform.localScale = new Vector3(1, 0, 1);
            bridge.AddComponent<Rigidbody>();
            var bridgeCollider = bridge.AddComponent<BoxCollider>();
            bridgeCollider.center = new Vector3(-0.05f, 0.5f, 0);
            bridgeCollider.size = new Vector3(0.1f, 1, 0.5f);
            // Two separate audio sources are added, one for each of the two fields.
            Add<ARBridge>(bridge, "m_audioSource", bridge.AddComponent<AudioSource>(), "m_audioSourcePitchup", bridge.AddComponent<AudioSource>());
            // LevelA has rows of 5 towers spaced 6 apart; LevelB has rows of 4 towers spaced 5
            // apart. Each of the three pawn prefabs carries a different controller type.
            Add<ARGameplay>(gameplay, "m_gameplayContainer", container.transform, "m_bridgePrefab", bridge.GetComponent<ARBridge>(),
                "m_levels", new[] { ARLevel("LevelA", 6, 5), ARLevel("LevelB", 5, 4) },
                "m_localPlayerPrefab", Pawn<ARLocalPlayerController>(characters), "m_aiPlayerPrefab", Pawn<ARAIPlayerController>(characters),
                "m_networkPlayerPrefab", Pawn<ARNetworkPlayerController>(characters));

            var arrowVisuals = Child(arrow, "Visuals");
            // The map-area and location-sync components are added to the AR root itself. The
            // arrow's renderer sits on its Visuals child, which is also passed as the arrow's
            // visuals.
            Add<PlankARManager>(Child(root, "ARManager"), "m_ARCamera", arCamera.AddComponent<Camera>(), "m_arObjects", ar, "m_nonArObjects", nonAR,
                "m_arGameplay", gameplay, "m_arMapArea", ar.AddComponent<ARMapArea>(), "m_locationSync", ar.AddComponent<ARLocationSync>(),
                "m_surfaceDetection", surface, "m_planePrefab", EngineHost.CreatePrefab("PlanePrefab"), "m_canvas", canvas,
                "m_findPlayerArrow", Add<ARFindPlayerArrow>(arrow, "m_visuals", arrowVisuals, "m_renderer", arrowVisuals.AddComponent<MeshRenderer>()));
        }

        /// <summary>
        /// A board of two rows of towers, one row a player, along z.
        /// </summary>
        private static ARLevel ARLevel(string name, float spacing, int towers)
        {
            var level = EngineHost.CreatePrefab(name);
            // row builds one row of towers at the given x. Each call adds new Tower children to
            // the level, so row(-3) and row(3) make two separate rows. For LevelA, spacing 6 and 5
            // towers puts them at z 0, 6, 12, 18 and 24.
            System.Func<float, List<ARPlatform>> row = x => Enumerable.Range(0, towers).Select(i =>
            {
                var tower = Child(level, "Tower");
                tower.transform.localPosition = new Vector3(x, 0, i * spacing);
                // The box is 2 by 2 across and 1 tall, centred half a unit down, so its top face
                // lies at the tower's origin, y 0.
                var box = tower.AddComponent<BoxCollider>();
                box.center = new Vector3(0, -0.5f, 0);
                box.size = new Vector3(2, 1, 2);
                // Each tower gets three score zones on their own children: PERFECT 0.15 wide,
                // GREAT 0.4 and GOOD 0.7.
                var markers = new[] { Add<ScoreMarker>(Child(tower, "Perfect"), "m_width", 0.15f, "m_grade", ScoreMarker.Grade.PERFECT),
                    Add<ScoreMarker>(Child(tower, "Great"), "m_width", 0.4f, "m_grade", ScoreMarker.Grade.GREAT),
                    Add<ScoreMarker>(Child(tower, "Good"), "m_width", 0.7f, "m_grade", ScoreMarker.Grade.GOOD) };
                return Add<ARPlatform>(tower, "m_renderers", new[] { tower.AddComponent<MeshRenderer>() }, "m_scoreMarkers", markers,
                    "m_bounceCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
            }).ToList();
            // Player 1's towers are the row at x -3, and player 2's the row at x 3.
            return Add<ARLevel>(level, "m_player1Material", Material("Player1"), "m_player2Material", Material("Player2"),
                "m_player1Towers", row(-3), "m_player2Towers", row(3));
        }

        /// <summary>
        /// Names the prefab after T with "PlayerController" removed, so ARLocalPlayerController
        /// gives "PawnARLocal". characters needs at least two entries: the first becomes the host
        /// model and the second the client model.
        /// </summary>
        private static ARPlayerPawn Pawn<T>(List<PlayerModelAccessor> characters) where T : ARPlayerController
        {
            var pawn = EngineHost.CreatePrefab("Pawn" + typeof(T).Name.Replace("PlayerController", ""));
            return Add<ARPlayerPawn>(pawn, "m_controller", pawn.AddComponent<T>(), "m_hostAccessor", characters[0], "m_clientAccessor", characters[1],
                "m_modelContainer", Child(pawn, "Model").transform, "m_animCurve", AnimationCurve.Linear(0, 0, 1, 1), "m_jumpTurnSpeed", 4f,
                "m_audioSource", pawn.AddComponent<AudioSource>());
        }

        private static UI.Screen LobbyScreen()
        {
            var screen = Prefab<LobbyScreen>("LobbyScreen", "screen");
            var go = screen.gameObject;
            var chooseMode = Child(go, "ChooseMode");
            Button(chooseMode, "VersusAI", screen, "OnPlayVersusAI");
            Button(chooseMode, "VersusFriend", screen, "OnPlayVersusFriend");
            Button(go, "Back", screen, "OnPressBackButton");
            // Button returns the animator; the screen field takes the Button component that sits
            // on the same object. The PlaceText label is created but not stored.
            var place = Button(go, "PlaceButton", screen, "OnSurfaceChoosedPressed").GetComponent<Button>();
            Label(place.gameObject, "PlaceText");
            var moveAround = Child(go, "MoveAround");
            // Each call builds its own network manager prefab for the screen's network model
            // field.
            return Set(screen, "m_netWorkModel", NetworkManagerPrefab(), "m_debugState", Label(go, "DebugState"), "m_debugData", Label(go, "DebugData"), "m_debugId", Label(go, "DebugId"),
                "m_userFeedback", Label(go, "Feedback"), "m_chooseARGameAreaButton", place, "m_chooseMode", chooseMode, "m_moveAround", moveAround,
                "m_moveAroundText", Label(moveAround, "MoveAroundText"), "m_standNextToFriend", Child(go, "StandNextToFriend"),
                "m_wifiTip", Label(go, "WifiTip"), "m_colourText", Label(go, "Colour"));
        }

        /// <summary>
        /// The friend game's network manager, with its discovery and the transmitter it spawns.
        /// </summary>
        private static GameObject NetworkManagerPrefab()
        {
            var net = EngineHost.CreatePrefab("NetworkManager");
            // The transmitter prefab gets its component before the manager takes a reference to
            // it. It is then added to the manager's spawnPrefabs list, Unity networking's list of
            // prefabs that can be spawned over the network.
            var transmitter = EngineHost.CreatePrefab("NetworkTransmitter");
            transmitter.AddComponent<NetworkTransmitter>();
            net.AddComponent<NetworkMessenger>();
            // The discovery client and server sit on separate children of the manager object.
            Add<EllavioNetworkManager>(net, "m_discoveryClient", Child(net, "DiscoveryClient").AddComponent<EllavioNetworkDiscoveryClient>(),
                "m_discoveryServer", Child(net, "DiscoveryServer").AddComponent<EllavioNetworkDiscoveryServer>(),
                "m_networkTransmitterModel", transmitter.GetComponent<NetworkTransmitter>()).spawnPrefabs.Add(transmitter);
            return net;
        }

        private static UI.Screen ARGamePlayScreen()
        {
            var screen = Prefab<ARGamePlayScreen>("ARGamePlayScreen", "screen");
            var go = screen.gameObject;
            var flavour = EngineHost.CreatePrefab("ScoringFlavour");
            // The scoring flavour is a separate prefab whose text has a lifespan of 1.
            Add<ScoringFlavour>(flavour, "m_text", Label(flavour, "Flavour"), "m_lifeSpan", 1f);
            Button(go, "Home", screen, "OnHomePressed");
            Button(go, "Resume", screen, "OnResumePressed");
            // score builds a widget child with a label of the same name inside it. Every widget
            // gets blue as the host colour and red as the client colour.
            System.Func<string, ARPlayerScoreWidget> score = name =>
            {
                var widget = Child(go, name);
                return Add<ARPlayerScoreWidget>(widget, "hostColor", Color.blue, "clientColor", Color.red, "m_scoreText", Label(widget, name));
            };
            var countDown = Child(go, "Countdown");
            // Each countdown object gets an Animator before the UIAnimator that the screen field
            // takes.
            countDown.AddComponent<Animator>();
            var respawn = Child(go, "RespawnCountdown");
            respawn.AddComponent<Animator>();
            return Set(screen, "m_flavour", flavour.GetComponent<ScoringFlavour>(), "m_countDown", countDown.AddComponent<UIAnimator>(),
                "m_respawnCountdownAnim", respawn.AddComponent<UIAnimator>(), "m_hostScore", score("HostScore"), "m_clientScore", score("ClientScore"));
        }

        private static UI.Screen ARGameOverScreen()
        {
            var screen = Prefab<ARGameOverScreen>("ARGameOverScreen", "screen");
            var go = screen.gameObject;
            Button(go, "Rematch", screen, "OnRematchPressed");
            Button(go, "Home", screen, "OnHomePressed");
            var result = Child(go, "Result");
            // The result object gets an Animator before its UIAnimator, as the countdowns do.
            result.AddComponent<Animator>();
            return Set(screen, "m_gameOver", result.AddComponent<UIAnimator>(), "m_rematchRequested", Child(go, "RematchRequested"));
        }
    }
}

/*
 * Builds in code the full game scene under one inactive root, then activates it. Build creates, in
 * order, the managers, materials and themes, the canvas and popups, the gameplay objects, the
 * screens, the tutorials, the debug panel and the AR half. Add and Set write serialized fields by
 * name through EngineHost.SetField. Prefab, Message and Button attach the Shown and Binding
 * components that the host uses to filter text and to press buttons. The static clips and
 * materials must be filled before the helpers that read them run, which fixes the order of several
 * steps in Build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Audio;
using Core.Utils;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds in code what the game's Unity scene and prefabs hold: the managers, the gameplay
    /// objects, the screens and popups, with their [SerializeField] values. Art is blank.
    /// </summary>
    public static partial class Scene
    {
        /// <summary>
        /// Order matters: the first four names are the default characters, and the AR pawns take
        /// the first two as host and client models.
        /// </summary>
        private static readonly string[] s_characters = { "worker", "panda", "duck", "kid", "fox", "owl", "trex", "triceratops", "santa" };
        /// <summary>
        /// Index 0 is always the "NONE" clip, which Clips treats the same as a missing name.
        /// </summary>
        private static List<AudioClip> s_clips;
        /// <summary>
        /// The shared materials are assigned in Build before any Theme call, since every theme
        /// instruction targets one of them.
        /// </summary>
        private static Material s_platformMaterial;
        private static Material s_skyMaterial;

        /// <summary>
        /// Builds the scene under an inactive root, then activates it, so every Awake sees its
        /// fields set. Returns the touch area.
        /// </summary>
        public static GameObject Build()
        {
            var root = new GameObject("Scene");
            root.SetActive(false);

            // Managers
            var managers = Child(root, "Managers");
            // One clip named "NONE", then one per public field name of AudioClips. Each clip is
            // 4410 samples of mono at 44100 Hz, which is 0.1 second long.
            s_clips = new[] { "NONE" }.Concat(typeof(AudioClips).GetFields().Select(f => f.Name))
                .Select(name => AudioClip.Create(name, 4410, 1, 44100, false)).ToList();
            Add<AudioManager>(managers, "m_clips", s_clips);
            Add<PlankGameSettingsManager>(managers);
            Add<Evrario.GameSettingsManager>(managers);
            Add<ABGameSettings>(managers);
            Add<FTUEABGameSettings>(managers);
            Add<LevelManager>(managers);
            Add<Core.XP.XPManager>(managers);
            Add<ScoreManager>(managers);
            // Prefab already adds a UIAnimator to the widget, and that animator is what m_anim
            // receives.
            var widget = Prefab<AnimalNotificationWidget>("AnimalNotification", "widget");
            Set(widget, "m_anim", widget.GetComponent<UIAnimator>(), "m_numberText", Label(widget.gameObject, "PlatformsLeft"), "m_image", Child(widget.gameObject, "Animal").AddComponent<Image>());
            Add<TrailController>(managers, "m_container", Child(root, "Trail").transform, "m_notificationPrefab", widget);
            Add<InventoryItemManager>(managers);
            Add<MutationHistoryManager>(managers);
            Add<RateAppManager>(managers);
            Add<PlankPlayerHandler>(managers);
            Add<Kanga.Server>(managers);
            Add<Core.Ads.AdsManager>(managers);
            Add<Evrario.Market.ProductManager>(managers);
            Add<Evrario.CrossPromotionManager>(managers);

            // The characters are built after s_clips is filled, because Character looks up its
            // sounds through Clips.
            var characters = s_characters.Select(Character).ToList();
            Add<InventoryItemThemeManager>(managers, "m_accessors", characters);

            // These are assigned before Platforms and Theme run, since both read them.
            s_platformMaterial = Material("Platform");
            s_skyMaterial = Material("Sky");
            // Builds two platform sets, plain and with the "Prehistoric" prefix. Each set gets its
            // own cage, animal, key and prize prefabs.
            var worldManager = Add<WorldManager>(managers, "m_platforms", Platforms("", s_platformMaterial),
                "m_prehistoricPlatforms", Platforms("Prehistoric", s_platformMaterial));
            // Two theme lists of three themes each. ThemeList wraps each group in the manager's
            // non-public nested list type.
            Add<ThemeManager>(managers, "m_themeLists", new[]
            {
                ThemeList(Theme("Meadow", new Color(0.4f, 0.8f, 0.3f), new Color(0.5f, 0.8f, 1f), 0.1f, "Clouds"),
                    Theme("Desert", new Color(0.9f, 0.7f, 0.3f), new Color(1f, 0.8f, 0.5f), 0.3f, "Dunes"),
                    Theme("Snow", new Color(0.95f, 0.95f, 1f), new Color(0.7f, 0.7f, 0.8f), 0.6f, "Flakes")),
                ThemeList(Theme("Jungle", new Color(0.2f, 0.5f, 0.2f), new Color(0.6f, 0.9f, 0.6f), 0.4f, "Leaves"),
                    Theme("Volcano", new Color(0.3f, 0.2f, 0.2f), new Color(0.9f, 0.4f, 0.2f), 0.8f, "Smoke"),
                    Theme("Swamp", new Color(0.4f, 0.4f, 0.2f), new Color(0.5f, 0.6f, 0.4f), 0.7f, "Mist"))
            });

            // Canvas, screens and popups
            var canvasObject = Child(root, "Canvas");
            // The canvas is 1080 by 1920.
            canvasObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
            var canvas = canvasObject.AddComponent<Canvas>();
            var gameplayCanvas = Child(canvasObject, "GameplayCanvas").AddComponent<Canvas>();
            // Each popup is registered as a resource under its full path, and its prefab name is
            // the last path segment.
            Popup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection", "OnOkPressed");
            Popup<UI.Popups.PopupHelperLineTutorial>("Prefabs/Popups/PopupHelperLineTutorial", "OnClosePressed");
            Popup<UI.Popups.PopupRetentionItemLocked>("Prefabs/Popups/RetentionItemLockedPopup", "OnOkPressed", "m_itemNameText");
            Popup<ARConnectionInterruptedPopup>("Prefabs/PopUps/ARConnectionInterruptedPopup", "OnClosePressed", "m_contentText", "m_buttonText");
            EngineHost.RegisterResource("LandingVFX", EngineHost.CreatePrefab("LandingVFX"));

            // Gameplay
            var nonAR = Child(root, "NonAR");
            var cameraObject = Child(nonAR, "Camera");
            cameraObject.tag = "MainCamera";
            // The camera sits 17 up and 16 back, pitched 45 degrees down, with an orthographic
            // half-height of 8 units.
            cameraObject.transform.position = new Vector3(0, 17, -16);
            cameraObject.transform.eulerAngles = new Vector3(45, 0, 0);
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 8;
            // This listener watches the sky material's colour. The added handler copies each
            // colour to RenderSettings.ambientLight, so ambient light follows the sky colour of
            // every theme.
            var ambient = Add<ThemeListener>(cameraObject, "m_type", ThemeProperty.Type.COLOR, "m_property", new ThemeProperty { material = s_skyMaterial, name = "_Color" });
            ((ThemeListener.ThemeColorChangeEvent)EngineHost.GetField(ambient, "m_onPropertyColorChange")).AddListener(colour => RenderSettings.ambientLight = colour);

            var pawnObject = Child(root, "Player");
            pawnObject.tag = "Player";
            var modelContainer = Child(pawnObject, "Model");
            var heart = EngineHost.CreatePrefab("Heart");
            var keyOverHead = EngineHost.CreatePrefab("KeyOverHead");
            var pawn = Add<PlayerPawn>(pawnObject, "m_modelContainer", modelContainer.transform, "m_animCurve", AnimationCurve.Linear(0, 0, 1, 1),
                "m_jumpTurnSpeed", 4f, "m_heartAnim", heart, "m_keyOverHeadPrefab", keyOverHead, "m_throwPower", 1f, "m_spinPower", 1f);

            var tapeObject = Child(root, "TapeMeasure");
            var tape = Add<TapeMeasure>(tapeObject, "m_text", Child(tapeObject, "Length").AddComponent<TextMesh>());
            // Same bridge setup as the AR bridge: zero y scale, and a collider spanning local y 0
            // to 1 and x -0.1 to 0.
            var bridge = EngineHost.CreatePrefab("Bridge");
            bridge.transform.localScale = new Vector3(1, 0, 1);
            bridge.AddComponent<Rigidbody>();
            var bridgeCollider = bridge.AddComponent<BoxCollider>();
            bridgeCollider.center = new Vector3(-0.05f, 0.5f, 0);
            bridgeCollider.size = new Vector3(0.1f, 1, 0.5f);
            var bridgeComponent = bridge.AddComponent<Bridge>();

            // The reward screen is built first because the start screen's bonus prize references
            // it. The same instance is also registered as the XP reward screen entry.
            var rewardScreen = RewardScreen();
            var gameplay = Add<Gameplay>(Child(root, "Gameplay"), "m_bridgePrefab", bridgeComponent, "m_tapeMeasure", tape, "m_camera", camera,
                "m_gameplayCanvas", gameplayCanvas, "m_player", pawn);

            // The screen manager component exists before its screen list is built, because the
            // customise screen's Back button binds to it.
            var screenManager = managers.AddComponent<PlankScreenManager>();
            Set(screenManager, "m_canvas", canvas, "m_screenPrefabs", new[]
            {
                ScreenEntry(ScreenID.START_SCREEN, StartScreen(gameplay, worldManager, rewardScreen)),
                ScreenEntry(ScreenID.GAMEOVER_SCREEN, GameOverScreen()),
                ScreenEntry(ScreenID.LEVEL_COMPLETE_SCREEN, LevelCompleteScreen()),
                ScreenEntry(ScreenID.CUSTOMISE_SCREEN, CustomiseScreen(screenManager)),
                ScreenEntry(ScreenID.LOBBY_SCREEN, LobbyScreen()),
                ScreenEntry(ScreenID.MULTIPLAYER_GAMEPLAY_SCREEN, ARGamePlayScreen()),
                ScreenEntry(ScreenID.MULTIPLAYER_GAMEOVER_SCREEN, ARGameOverScreen()),
                ScreenEntry(ScreenID.GAMEPLAY_SCREEN, GameplayScreen()),
                ScreenEntry(ScreenID.XP_REWARD_SCREEN, rewardScreen),
            });

            // Tutorials, over the gameplay canvas
            var ftueObject = Child(canvasObject, "FTUE");
            var ftue1 = Child(ftueObject, "FTUE1");
            var content1 = Child(ftue1, "Content");
            // With fog 0, the tutorial theme's wind vector is (0, 0, 1, 0).
            var tutorialTheme = Theme("Tutorial", new Color(0.6f, 0.6f, 0.6f), new Color(0.9f, 0.9f, 0.9f), 0f, "Plain");
            // The Let's Play button is animated, so its animator's look decides whether it can be
            // pressed.
            var letsPlay = Button(content1, "LetsPlayButton", ftue1.AddComponent<FTUE1>(), "OnLetsPlayPressed", true);
            Set(ftue1.GetComponent<FTUE1>(), "m_letsPlayButton", letsPlay, "m_ftueHand", Child(content1, "Hand").AddComponent<UIAnimator>(),
                "m_ftueContent", content1, "m_ftueTheme", tutorialTheme);
            var ftue2 = Child(ftueObject, "FTUE2");
            var content2 = Child(ftue2, "Content");
            // Each message is an inactive label carrying Shown, so the host never prints its text
            // as a text change.
            var messages = new[] { "Hold to grow the plank", "Let go!", "Keep holding", "Too short! Hold again to get it right" }
                .Select(message => Message(content2, message)).ToArray();
            Add<FTUE2>(ftue2, "m_ftueHand", Child(content2, "Hand").AddComponent<UIAnimator>(), "m_ftueContent", content2,
                "m_text_messages", messages, "m_ftueTheme", tutorialTheme);
            // Both tutorial steps start inactive; the FTUE component on their parent holds both.
            ftue1.SetActive(false);
            ftue2.SetActive(false);
            Add<FTUE>(ftueObject, "m_ftue1", ftue1, "m_ftue2", ftue2);

            var debug = Child(canvasObject, "DebugPanel");
            var panel = Add<DebuggingGUI>(debug, "m_mainToggle", Child(debug, "Toggle").AddComponent<Image>(), "m_mainToggleText", Label(debug, "ToggleText"),
                "m_versionText", Label(debug, "Version"), "m_playerIdText", Label(debug, "PlayerId"), "m_abGroupText", Label(debug, "ABGroup"), "m_debugVersionText", Label(debug, "EditorVersion"));
            // Each name serves both as the button child's name and as the debug panel method it
            // calls.
            foreach (var method in new[] { "ToggleState", "OnLevelInputFieldChanged", "OnThemeInputFieldChanged", "GiveXP", "UnlockAllItems", "UnlockAllButOneItem",
                "GetPerfect", "TriggerRateUsPopup", "ShowDebugIMGUI", "UnlockAllLevels" })
                Button(debug, method, panel, method);

            // The AR half comes after the characters and the non-AR root exist, since it needs
            // both.
            BuildAR(root, canvas, characters, nonAR);

            var touchArea = Child(canvasObject, "TouchArea");
            touchArea.AddComponent<InputTouchArea>();

            // Activation happens last, so every Awake runs with all fields already set. The touch
            // area is what Game presses.
            root.SetActive(true);
            return touchArea;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            return EngineHost.CreateChild(parent, name);
        }

        /// <summary>
        /// Adds a component and sets its serialized fields from name and value pairs.
        /// </summary>
        private static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            // The component is added first, then the pairs are written onto it.
            return Set(go.AddComponent<T>(), fields);
        }

        private static T Set<T>(T target, params object[] fields)
        {
            // fields must alternate name and value and have an even length. For example, Set(x,
            // "m_a", 1, "m_b", 2) writes two fields. Returns target, so calls can be chained.
            for (int i = 0; i < fields.Length; i += 2)
                EngineHost.SetField(target, (string)fields[i], fields[i + 1]);
            return target;
        }

        private static Material Material(string name)
        {
            // Every material uses the same shader and starts with a white _Color, so only theme
            // instructions change its colour.
            var material = new Material(Shader.Find("Plank/Gradient"));
            material.name = name;
            material.SetColor("_Color", Color.white);
            return material;
        }

        private static object ThemeList(params Theme[] themes)
        {
            // The nested type is non-public, so Activator is called with nonPublic true. The list
            // is returned as object because the type is not accessible here.
            return Set(Activator.CreateInstance(typeof(ThemeManager).GetNestedType("ThemeList", BindingFlags.NonPublic), true), "m_themes", themes);
        }

        /// <summary>
        /// A theme setting each kind of property: the platform and sky colours, the sky's fog
        /// (a float and, as the wind, a vector) and its texture.
        /// </summary>
        private static Theme Theme(string name, Color ground, Color sky, float fog, string texture)
        {
            // Five instructions, one per property kind. For example, Meadow with fog 0.1 gets the
            // wind vector (0.1, 0, 0.9, 0), and its texture is a 1 by 1 texture named "Clouds".
            var theme = ScriptableObject.CreateInstance<Theme>();
            theme.name = name;
            Instruction(theme, s_platformMaterial, "_Color", ThemeProperty.Type.COLOR).color = ground;
            Instruction(theme, s_skyMaterial, "_Color", ThemeProperty.Type.COLOR).color = sky;
            Instruction(theme, s_skyMaterial, "_FogDensity", ThemeProperty.Type.FLOAT).floatValue = fog;
            Instruction(theme, s_skyMaterial, "_Wind", ThemeProperty.Type.VECTOR).vector = new Vector4(fog, 0, 1 - fog, 0);
            Instruction(theme, s_skyMaterial, "_MainTex", ThemeProperty.Type.TEXTURE).texture = new Texture2D(1, 1) { name = texture };
            return theme;
        }

        private static ThemeInstruction Instruction(Theme theme, Material material, string property, ThemeProperty.Type type)
        {
            // Each instruction gets exactly one target, whose type matches the instruction's type.
            // The instruction is added to the theme before its value is set by the caller.
            var instruction = new ThemeInstruction { type = type, targets = { new ThemeProperty { material = material, name = property, type = type } } };
            theme.instructions.Add(instruction);
            return instruction;
        }

        private static PlayerModelAccessor Character(string name)
        {
            var model = EngineHost.CreatePrefab(name);
            // The box is 0.6 by 0.6 across and 1 tall, centred half a unit up, so its bottom sits
            // at the model's origin.
            var collider = model.AddComponent<BoxCollider>();
            collider.center = new Vector3(0, 0.5f, 0);
            collider.size = new Vector3(0.6f, 1, 0.6f);
            model.AddComponent<Rigidbody>();
            model.AddComponent<Animator>();
            var mesh = Child(model, "Mesh").AddComponent<SkinnedMeshRenderer>();
            mesh.sharedMaterials = new[] { Material(name + "Body"), Material(name + "Shade") };
            var playerModel = Add<PlayerModel>(model, "m_anim", model.AddComponent<UIAnimator>(), "m_renderer", mesh);

            var accessor = ScriptableObject.CreateInstance<PlayerModelAccessor>();
            accessor.name = name;
            accessor.clientID = "player_model_" + name;
            accessor.category = PlayerPawn.PLAYER_MODEL_CATEGORY;
            accessor.localisationKey = "Character." + name;
            // True only for the first four names: worker, panda, duck and kid.
            accessor.isDefault = Array.IndexOf(s_characters, name) < 4;
            accessor.displayImage = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero);
            accessor.displayImage.name = name;
            accessor.playerModel = playerModel;
            // Only the owl is marked as a flyer.
            accessor.isFlyer = name == "owl";
            var upper = name.ToUpper();
            // For example, "trex" looks up TREX_TURN, TREX_TURN_1 and TREX_TURN_2, keeping those
            // that exist in that order. If none exists, HUMAN_TURN_1 is used instead.
            accessor.turningSounds = Clips("HUMAN_TURN_1", upper + "_TURN", upper + "_TURN_1", upper + "_TURN_2");
            accessor.nonVocalTurningSounds = Clips("GENERIC_TURN_1", "GENERIC_TURN_1", "GENERIC_TURN_2");
            accessor.fallingSounds = Clips("MAN_FALL_1", upper + "_FALL", upper + "_FALL_1", upper + "_FALL_2");
            return accessor;
        }

        /// <summary>
        /// The clips of these names (AudioClips' names) that exist, or the fallback when none does.
        /// </summary>
        private static AudioClipReference[] Clips(string fallback, params string[] names)
        {
            // FindIndex gives -1 for a missing name and 0 for "NONE", and the > 0 filter drops
            // both. Each kept index is paired with its clip.
            var found = names.Select(name => s_clips.FindIndex(clip => clip.name == name)).Where(index => index > 0).ToList();
            return (found.Count > 0 ? found : new List<int> { s_clips.FindIndex(clip => clip.name == fallback) })
                .Select(index => new AudioClipReference(index, s_clips[index])).ToArray();
        }

        private static Platform[] Platforms(string world, Material material)
        {
            // The cage, animal, key and prize prefabs are created once per call and shared by all
            // five platforms of this world.
            var cage = EngineHost.CreatePrefab("Cage");
            var follower = EngineHost.CreatePrefab("Animal");
            var followerModel = Child(follower, "Model");
            Trigger(follower);
            var controller = Add<FollowController>(follower, "m_modelContainer", followerModel.transform, "m_spawnCurve", AnimationCurve.EaseInOut(0, 0, 0.3f, 1));
            Add<Cage>(cage, "m_anim", cage.AddComponent<UIAnimator>(), "m_cagedControllerPrefab", controller);

            var key = EngineHost.CreatePrefab("Key");
            Trigger(key);
            Add<Key>(key, "m_anim", key.AddComponent<UIAnimator>());
            var prize = EngineHost.CreatePrefab("Prize");
            Trigger(prize);
            var prizeComponent = prize.AddComponent<Prize>();

            // Platform widths by index, so the second platform is the narrowest at 1.6.
            var widths = new[] { 3f, 1.6f, 2.4f, 3.2f, 3f };
            // Takes the first five PlatformID names, in enum declaration order. Each name becomes
            // part of a prefab name, such as "PrehistoricPlatform" followed by the ID.
            return Enum.GetNames(typeof(Gameplay.PlatformID)).Take(5).Select((id, i) =>
            {
                var go = EngineHost.CreatePrefab(world + "Platform" + id);
                var box = go.AddComponent<BoxCollider>();
                box.center = new Vector3(0, -0.5f, 0);
                box.size = new Vector3(widths[i], 1, widths[i]);
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
                // Only the first platform is the start platform. It is turned -45 degrees and
                // carries the level number display.
                if (i == 0)
                {
                    go.transform.eulerAngles = new Vector3(0, -45, 0);
                    var display = Child(go, "LevelDisplay");
                    Add<LevelDisplay>(display, "m_levelNumber", Child(display, "Number").AddComponent<TextMesh>(), "m_level", Child(display, "Label").AddComponent<TextMesh>());
                }
                // The PERFECT and GREAT zones are fixed at 0.15 and 0.4, while GOOD is 0.3 of the
                // platform width. For example, width 1.6 gives 0.48 and width 3.2 gives 0.96.
                var markers = new[] { Tuple.Create(0.15f, ScoreMarker.Grade.PERFECT), Tuple.Create(0.4f, ScoreMarker.Grade.GREAT), Tuple.Create(widths[i] * 0.3f, ScoreMarker.Grade.GOOD) }
                    .Select(marker => Add<ScoreMarker>(Child(go, marker.Item2.ToString()), "m_width", marker.Item1, "m_grade", marker.Item2)).ToArray();
                // Only the fifth platform gets a flag; the others get an empty flag array.
                var flags = i == 4 ? new[] { Child(go, "Flag").AddComponent<UIAnimator>() } : new UIAnimator[0];
                return Add<Platform>(go, "m_isStartPlatform", i == 0, "m_bounceCurve", AnimationCurve.EaseInOut(0, 0, 1, 1),
                    "m_goDownCurve", AnimationCurve.EaseInOut(0, 0, 1, 1), "m_comeUpCurve", AnimationCurve.EaseInOut(0, 0, 1, 1),
                    "m_scoreMarkers", markers, "m_prizePrefab", prizeComponent, "m_cagePrefab", cage.GetComponent<Cage>(), "m_keyPrefab", key, "m_flags", flags);
            }).ToArray();
        }

        private static void Trigger(GameObject go)
        {
            // A 1-unit trigger cube resting on the object's origin: centre 0.5 up, bottom at y 0.
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0, 0.5f, 0);
            box.size = Vector3.one;
        }

        private static object ScreenEntry(ScreenID id, UI.Screen prefab)
        {
            // Pairs a screen ID with its prefab as the screen manager's nested entry type.
            return new PlankScreenManager.ScreenPrefab { id = id, prefab = prefab };
        }

        private static T Prefab<T>(string name, string kind) where T : Component
        {
            // Every screen and popup root gets Shown with its kind and a UIAnimator before the
            // requested component is added. The host skips texts on objects carrying Shown.
            var go = EngineHost.CreatePrefab(name);
            Add<Shown>(go, "kind", kind);
            go.AddComponent<UIAnimator>();
            return go.AddComponent<T>();
        }

        private static UI.Screen StartScreen(Gameplay gameplay, WorldManager worldManager, UI.Screen rewardScreen)
        {
            var screen = Prefab<StartScreen>("StartScreen", "screen");
            var bar = Child(screen.gameObject, "XPBar");
            var xpBar = Add<PlankXpBar>(bar, "m_XPText", Label(bar, "XP"), "m_xpBarText", Label(bar, "NextLevelXP"));
            var freePrize = Child(screen.gameObject, "FreePrize");
            var timer = Label(freePrize, "Timer");
            // The free prize button uses the player model category and gets the start screen's XP
            // bar.
            Add<FreePrizeButton>(freePrize, "m_anim", freePrize.AddComponent<UIAnimator>(), "m_category", "playermodel", "m_timerText", timer,
                "m_xpBar", xpBar, "m_videoIcon", Child(freePrize, "VideoIcon"), "m_shortenTimerText", false);
            Button(freePrize, "Button", freePrize.GetComponent<FreePrizeButton>(), "OnActivePressed");
            var bonus = Child(screen.gameObject, "BonusPrize");
            // The BonusPrize is added inside the argument list, so it exists before Button binds
            // to it. Its m_activeObject is set afterwards, once the button object exists.
            var bonusButton = Button(bonus, "Button", Add<BonusPrize>(bonus, "m_rewardScreen", rewardScreen, "m_category", "playermodel", "m_videoIcon", Child(bonus, "VideoIcon")), "OnActivePressed");
            EngineHost.SetField(bonus.GetComponent<BonusPrize>(), "m_activeObject", bonusButton.gameObject);
            var noAds = Child(screen.gameObject, "NoAds");
            Button(noAds, "Button", noAds.AddComponent<NoAdsButton>(), "OnNoAdsPressed");
            var promotion = Child(screen.gameObject, "CrossPromotion");
            Add<CrossPromotion>(promotion, "m_image", Child(promotion, "Video").AddComponent<RawImage>(), "m_visualContainer", Child(promotion, "Visual"));
            promotion.AddComponent<CrossPromotionAmbient>();
            var counter = Child(screen.gameObject, "AnimalCounter");
            Add<CagedAnimalCounter>(counter, "m_text", Label(counter, "Freed"), "m_container", counter, "m_animalIcon", Child(counter, "AnimalIcon"), "m_dinosaurIcon", Child(counter, "DinosaurIcon"));
            Button(screen.gameObject, "Play", screen, "OnPlayPressed");
            Button(screen.gameObject, "Sound", gameplay, "ToggleAudio");
            Button(screen.gameObject, "Customise", screen, "OnCustomisePressed");
            Button(screen.gameObject, "AR", screen, "OnARPressed");
            var world = Child(screen.gameObject, "NewWorld");
            var worldButton = Child(world, "Button");
            world.AddComponent<Animator>();
            var newWorld = Add<NewWorldButton>(world, "m_activeObject", worldButton, "m_canvasGroup", world.AddComponent<CanvasGroup>(),
                "m_buttonComponent", worldButton.AddComponent<Button>(), "m_newWorldText", Label(worldButton, "NewWorld"), "m_oldWorldText", Label(worldButton, "OldWorld"),
                "m_newWorldImage", Child(worldButton, "NewWorldImage"), "m_oldWorldImage", Child(worldButton, "OldWorldImage"), "m_requiredLevelText", Label(worldButton, "RequiredLevel"));
            // The new-world button gets three bindings, added in this order: swap the world,
            // update this button's usability, refresh the animal counter.
            Bind(worldButton, worldManager, "SwapWorld");
            Bind(worldButton, newWorld, "UpdateButtonUsabilityState");
            Bind(worldButton, counter.GetComponent<CagedAnimalCounter>(), "Refresh");
            return screen;
        }

        private static UI.Screen CustomiseScreen(PlankScreenManager screenManager)
        {
            var screen = Prefab<MonoCategoryCustomiseScreen>("CustomiseScreen", "screen");
            Button(screen.gameObject, "Back", screenManager, "PopScreen");
            var cell = EngineHost.CreatePrefab("Cell");
            // The unlocked, locked and silhouette images start inactive and carry Shown with kind
            // "cell".
            var images = new[] { "Unlocked", "Locked", "Silhouette" }.Select(name =>
            {
                var image = Child(cell, name);
                Add<Shown>(image, "kind", "cell");
                image.SetActive(false);
                return image.AddComponent<Image>();
            }).ToArray();
            Button(cell, "Button", Add<PlankInventoryItemCell>(cell, "m_image", images[0], "m_lockedImage", images[1], "m_freeCellSilouhetteImage", images[2],
                "m_freeForRetentionObject", Message(cell, "Free for coming back")), "OnPressed");
            return Set(screen, "m_cellPrefab", cell.GetComponent<PlankInventoryItemCell>());
        }

        private static UI.Screen LevelCompleteScreen()
        {
            var screen = Prefab<LevelCompleteScreen>("LevelCompleteScreen", "screen");
            Button(screen.gameObject, "Continue", screen, "OnContinuePressed");
            return screen;
        }

        private static UI.Screen GameOverScreen()
        {
            var screen = Prefab<GameOverScreen>("GameOverScreen", "screen");
            Button(screen.gameObject, "Continue", screen, "OnContinuePressed");
            Button(screen.gameObject, "PlayAgain", screen, "OnPlayAgainPressed");
            return screen;
        }

        private static UI.Screen GameplayScreen()
        {
            var screen = Prefab<LevelsScreenWrapper>("GameplayScreen", "screen");
            var bar = Child(screen.gameObject, "XPBar");
            Add<PlankXpBar>(bar, "m_XPText", Label(bar, "XP"), "m_xpBarText", Label(bar, "NextLevelXP"));
            // The XP bar starts hidden on the gameplay screen.
            bar.SetActive(false);
            var progress = EngineHost.CreatePrefab("LevelProgressBar");
            var fill = Child(progress, "Fill");
            // The Animator on Fill is the m_barAnim field that Game.Wait reads to report the bar's
            // fill.
            Add<LevelProgressBar>(progress, "m_levelFrom", Label(progress, "LevelFrom"), "m_levelTo", Label(progress, "LevelTo"),
                "m_fillBar", fill.AddComponent<Image>(), "m_barAnim", fill.AddComponent<Animator>());
            return Set(screen, "m_xpBar", bar, "m_levelProgressBar", progress);
        }

        private static UI.Screen RewardScreen()
        {
            var screen = Prefab<XPRewardScreen>("RewardScreen", "screen");
            var boxes = new[] { Child(screen.gameObject, "YellowBox"), Child(screen.gameObject, "PinkBox") };
            Button(boxes[0], "Open", screen, "OnBoxPressed");
            Button(boxes[1], "Open", screen, "OnBoxPressed");
            Button(screen.gameObject, "Equip", screen, "OnEquipPressed");
            Button(screen.gameObject, "Close", screen, "OnClosePressed");
            return Set(screen, "m_boxes", boxes, "m_itemName", Label(screen.gameObject, "ItemName"), "m_itemImage", Child(screen.gameObject, "ItemImage").AddComponent<Image>());
        }

        private static void Popup<T>(string path, string closeMethod, params string[] labels) where T : Component
        {
            // The prefab is named after the last path segment, so
            // "Prefabs/PopUps/PopUpNoConnection" gives "PopUpNoConnection". The double cast
            // requires T to be a MonoBehaviour at run time.
            var popup = Prefab<T>(path.Substring(path.LastIndexOf('/') + 1), "popup");
            Button(popup.gameObject, "Button", (MonoBehaviour)(object)popup, closeMethod);
            foreach (var label in labels)
                EngineHost.SetField(popup, label, Label(popup.gameObject, label.Substring(2)));
            EngineHost.RegisterResource(path, popup.gameObject);
        }

        private static Text Label(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<Text>();
        }

        private static GameObject Message(GameObject parent, string text)
        {
            // Every message object is named "Message"; only its text tells it apart.
            var label = Label(parent, "Message");
            label.text = text;
            Add<Shown>(label.gameObject, "kind", "message");
            label.gameObject.SetActive(false);
            return label.gameObject;
        }

        /// <summary>
        /// A button bound to target.method; with animated, its animator's look decides whether it
        /// can be pressed. Returns the button's animator.
        /// </summary>
        private static UIAnimator Button(GameObject parent, string name, MonoBehaviour target, string method, bool animated = false)
        {
            // Each button gets a UIAnimator, a Button, and a Binding to target.method. The Binding
            // receives the animator as its look only when animated is true.
            var go = Child(parent, name);
            var look = go.AddComponent<UIAnimator>();
            go.AddComponent<Button>();
            Add<Binding>(go, "target", target, "method", method, "look", animated ? look : null);
            return look;
        }

        /// <summary>
        /// One more listener on the button of go.
        /// </summary>
        private static void Bind(GameObject go, MonoBehaviour target, string method)
        {
            // Adds another Binding to an existing object without creating a new button; here it is
            // used for the new-world button.
            Add<Binding>(go, "target", target, "method", method);
        }
    }
}

/*
 * Holds the game's sound-effect clip references and a debug panel that drives gameplay, scoring,
 * themes, XP and inventory through shared singletons. AudioClips resolves each named sound once,
 * by its fixed index, from the AudioManager singleton into a static field. DebuggingGUI reacts to
 * UI callbacks by finding scene objects or singletons and calling them directly. It also listens
 * for settings updates to recolor its A/B group toggle. The panel subscribes in Awake, schedules
 * its own destruction in Start and unsubscribes in OnDestroy, so the event handler stays
 * registered only between those calls.
 */
using System.Collections.Generic;
using Core.Audio;
using Core.Utils;
using Core.XP;
using Evrario;
using Evrario.Market;
using Evrario.Utils;
using LanneVik;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static lookup table mapping readable names to AudioManager clip slots. The static initializers
/// call MonoSingleton&lt;AudioManager&gt;.Instance, so the audio manager must be reachable before
/// any field of this class is first read. The index values are a contract with the manager's clip
/// list, and any reordering there changes which sound each name plays.
/// </summary>
public class AudioClips
{
	public AudioClips()
	{
	}

	/// <summary>
	/// Each field calls GetClipAtIndex once, during type initialization, and keeps the returned
	/// reference. The clip is not looked up again on every play. The indices run consecutively from
	/// 1 to 129, and no field here reads index 0.
	/// </summary>
	public static AudioClipReference AUDIO_SFX_PRESSED_STAR = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(1);

	public static AudioClipReference AUDIO_SFX_NOT_NOW = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(2);

	public static AudioClipReference AUDIO_SFX_CONFIRM = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(3);

	public static AudioClipReference AUDIO_SFX_LEAVE_FEEDBACK = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(4);

	public static AudioClipReference AUDIO_XP_CUSTOMIZE_ITEM_EQUIPPED = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(5);

	public static AudioClipReference AUDIO_XP_AUDIO_BACK = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(6);

	public static AudioClipReference AUDIO_XP_REROLL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(7);

	public static AudioClipReference AUDIO_XP_EQUIP_PRESSED = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(8);

	public static AudioClipReference BUTTON_BACK = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(9);

	public static AudioClipReference BUTTON_POSITIVE = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(10);

	public static AudioClipReference MENU_SELECT = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(11);

	public static AudioClipReference double_xp = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(12);

	public static AudioClipReference GIFT_BOX_FALLS = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(13);

	public static AudioClipReference GIFT_BOX_SQUEEZE = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(14);

	public static AudioClipReference GIFT_BOX_OPEN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(15);

	public static AudioClipReference BOX_FALLS_TO_GROUND = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(16);

	public static AudioClipReference LADDER = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(17);

	public static AudioClipReference NEW_PLATFORM = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(18);

	public static AudioClipReference PERFECT = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(19);

	public static AudioClipReference INGAME_ANIMAL_WALKS = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(20);

	public static AudioClipReference INGAME_ANIMAL_FALLS = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(21);

	public static AudioClipReference INGAME_BONUS_UNLOCKED = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(22);

	public static AudioClipReference INGAME_GOOD = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(23);

	public static AudioClipReference INGAME_GREAT = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(24);

	public static AudioClipReference INGAME_PERFECT_COMBO_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(25);

	public static AudioClipReference INGAME_PERFECT_COMBO_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(26);

	public static AudioClipReference INGAME_PLANK_FALLS = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(27);

	public static AudioClipReference INGAME_PLANK_LANDS = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(28);

	public static AudioClipReference INGAME_PLANK_WHOOSH = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(29);

	public static AudioClipReference INGAME_PLANK_BUMP = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(30);

	public static AudioClipReference MENU_START = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(31);

	/// <summary>
	/// Uses a different slot (32) from BOX_FALLS_TO_GROUND (16) despite the similar name, so the
	/// two fields can resolve to different clips.
	/// </summary>
	public static AudioClipReference BoxFallsToGround = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(32);

	public static AudioClipReference BoxMovesDown = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(33);

	public static AudioClipReference BoxBurstsOpen = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(34);

	public static AudioClipReference MENU_TOGGLE_ON = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(35);

	public static AudioClipReference MENU_TOGGLE_OFF = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(36);

	public static AudioClipReference INVENTORY_ITEM_SELECTED = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(37);

	public static AudioClipReference TICKING_LOOP = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(38);

	public static AudioClipReference TICKING_FINISHED = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(39);

	public static AudioClipReference MENU_CANCEL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(40);

	public static AudioClipReference LADDER_PITCHUP = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(41);

	public static AudioClipReference BONUS_GIFT_COLLECTED = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(42);

	public static AudioClipReference NEW_HIGH_SCORE = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(43);

	public static AudioClipReference BEAR_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(44);

	public static AudioClipReference BEAR_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(45);

	public static AudioClipReference BIRD_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(46);

	public static AudioClipReference BIRD_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(47);

	public static AudioClipReference BOY_FALL_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(48);

	public static AudioClipReference BOY_FALL_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(49);

	public static AudioClipReference BOY_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(50);

	public static AudioClipReference BOY_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(51);

	public static AudioClipReference BUNNY_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(52);

	public static AudioClipReference BUNNY_SNIFF = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(53);

	public static AudioClipReference BUNNY_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(54);

	public static AudioClipReference BUNNY_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(55);

	public static AudioClipReference CAT_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(56);

	public static AudioClipReference CAT_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(57);

	public static AudioClipReference DEER_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(58);

	public static AudioClipReference DEER_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(59);

	public static AudioClipReference DOG_BARK = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(60);

	public static AudioClipReference DOG_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(61);

	public static AudioClipReference DOG_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(62);

	public static AudioClipReference DUCK_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(63);

	public static AudioClipReference DUCK_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(64);

	public static AudioClipReference ELF_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(65);

	public static AudioClipReference ELF_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(66);

	public static AudioClipReference FOX_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(67);

	public static AudioClipReference FOX_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(68);

	public static AudioClipReference GIRL_FALL_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(69);

	public static AudioClipReference GIRL_FALL_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(70);

	public static AudioClipReference GIRL_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(71);

	public static AudioClipReference GIRL_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(72);

	public static AudioClipReference GOAT_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(73);

	public static AudioClipReference GOAT_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(74);

	public static AudioClipReference HORSE_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(75);

	public static AudioClipReference HORSE_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(76);

	public static AudioClipReference LION_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(77);

	public static AudioClipReference LION_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(78);

	public static AudioClipReference LIZARD_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(79);

	public static AudioClipReference LIZARD_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(80);

	public static AudioClipReference MAN_FALL_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(81);

	public static AudioClipReference MAN_FALL_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(82);

	public static AudioClipReference MAN_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(83);

	public static AudioClipReference MAN_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(84);

	public static AudioClipReference MAN_TURN_3 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(85);

	public static AudioClipReference MAN_TURN_4 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(86);

	public static AudioClipReference OWL_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(87);

	public static AudioClipReference OWL_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(88);

	public static AudioClipReference PANDA_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(89);

	public static AudioClipReference PANDA_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(90);

	public static AudioClipReference PANDA_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(91);

	public static AudioClipReference PIG_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(92);

	public static AudioClipReference PIG_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(93);

	public static AudioClipReference SANTA_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(94);

	public static AudioClipReference SANTA_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(95);

	public static AudioClipReference SANTA_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(96);

	public static AudioClipReference SHEEP_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(97);

	public static AudioClipReference SHEEP_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(98);

	public static AudioClipReference TURTLE_FALL_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(99);

	public static AudioClipReference TURTLE_FALL_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(100);

	public static AudioClipReference TURTLE_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(101);

	public static AudioClipReference TURTLE_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(102);

	public static AudioClipReference WOLF_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(103);

	public static AudioClipReference WOLF_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(104);

	public static AudioClipReference WOMAN_FALL_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(105);

	public static AudioClipReference WOMAN_FALL_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(106);

	public static AudioClipReference WOMAN_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(107);

	public static AudioClipReference WOMAN_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(108);

	public static AudioClipReference WOMAN_TURN_3 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(109);

	public static AudioClipReference WOMAN_TURN_4 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(110);

	public static AudioClipReference ZEBRA_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(111);

	public static AudioClipReference ZEBRA_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(112);

	public static AudioClipReference CHICK_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(113);

	public static AudioClipReference CHICK_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(114);

	public static AudioClipReference CHICKEN_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(115);

	public static AudioClipReference CHICKEN_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(116);

	public static AudioClipReference COW_FALL = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(117);

	public static AudioClipReference COW_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(118);

	public static AudioClipReference GENERIC_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(119);

	public static AudioClipReference GENERIC_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(120);

	public static AudioClipReference HOOF_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(121);

	public static AudioClipReference HOOF_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(122);

	public static AudioClipReference HUMAN_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(123);

	public static AudioClipReference HUMAN_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(124);

	public static AudioClipReference PAW_TURN_1 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(125);

	public static AudioClipReference PAW_TURN_2 = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(126);

	public static AudioClipReference WING_FLAP_LOOP = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(127);

	public static AudioClipReference WING_FLAP_TURN = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(128);

	/// <summary>
	/// The last and highest index read here (129), so the manager's clip list needs at least 130
	/// entries for every field to resolve.
	/// </summary>
	public static AudioClipReference LEVEL_COMPLETE = MonoSingleton<AudioManager>.Instance.GetClipAtIndex(129);
}

/// <summary>
/// Debug panel whose public methods are wired to UI buttons and input fields. Each one acts
/// immediately on the current scene or on a singleton manager, and none of them keeps state of its
/// own beyond the serialized UI references.
/// </summary>
public class DebuggingGUI : MonoBehaviour
{
	/// <summary>
	/// Start runs after Awake, so the handler is already subscribed at this point. Destroy takes
	/// effect at the end of the frame, and OnDestroy then removes the subscription.
	/// </summary>
	private void Start()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Subscribing here pairs with the unsubscribe in OnDestroy. Without that pairing, the static
	/// event would keep calling into a destroyed component.
	/// </summary>
	private void Awake()
	{
		EvrarioEvents.GameSettingsUpdated += HandleGameSettingsUpdated;
	}

	/// <summary>
	/// Must remove exactly the handler added in Awake, so the static event holds no reference to
	/// this component after destruction.
	/// </summary>
	private void OnDestroy()
	{
		EvrarioEvents.GameSettingsUpdated -= HandleGameSettingsUpdated;
	}

	/// <summary>
	/// Returns the static s_lastInstance field as it stands; it neither searches the scene nor
	/// creates an instance.
	/// </summary>
	public static DebuggingGUI GetInstance()
	{
		return DebuggingGUI.s_lastInstance;
	}

	/// <summary>
	/// Only the "on" transition refreshes the panel, by coloring the toggle first and then filling
	/// in the info texts. Passing false changes nothing.
	/// </summary>
	public void ToggleState(bool isOn)
	{
		if (isOn)
		{
			this.SetABTestColors();
			this.SetInitialInfo();
		}
	}

	/// <summary>
	/// Fills the info labels from PlankGameSettingsManager, PlayerHandler and
	/// Core.Utils.Application. The A/B group shown here comes from PlankGameSettingsManager, while
	/// SetABTestColors reads GameSettingsManager, so the two displays reflect whichever manager
	/// each one queries.
	/// </summary>
	private void SetInitialInfo()
	{
		GameSettings currentSettings = PlankGameSettingsManager.Instance.GetGameSettings();
		// The saved-version part of this label is left empty; only the fixed build string is
		// shown.
		this.m_versionText.text = "Version: 1.0.11.2486| SavedVersion: ";
		this.m_playerIdText.text = "PlayerID: " + MonoSingleton<PlayerHandler>.Instance.GetPlayerID();
		this.m_abGroupText.text = "ABGroup: " + currentSettings.abGroup;
		this.m_debugVersionText.text = " Editor Version: " + Core.Utils.Application.GetApplicationVersion();
	}

	/// <summary>
	/// Writes the group name onto the toggle label and picks its color from the group, reading from
	/// GameSettingsManager. The method is called both on toggle-on and on every GameSettingsUpdated
	/// event, so the color follows settings changes while subscribed.
	/// </summary>
	private void SetABTestColors()
	{
		GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
		this.m_mainToggleText.text = gameSettings.abGroup;
		// The comparison is case-insensitive through ToLower, so "a" and "A" both give red and any
		// other group gives green. For example, abGroup "B" becomes "b", which is not equal to
		// "a", so the negated test is true and the color is green.
		this.m_mainToggle.color = ((!(gameSettings.abGroup.ToLower() == "a")) ? Color.green : Color.red);
	}

	public void UnlockAllLevels()
	{
	}

	/// <summary>
	/// Called with the input field's text. An empty or null string is ignored. Any other text must
	/// parse as an integer, or int.Parse throws.
	/// </summary>
	public void OnLevelInputFieldChanged(string level)
	{
		if (!string.IsNullOrEmpty(level))
		{
			// Requires a Gameplay component in the loaded scene, because the result is used
			// without a null check.
			Gameplay gameplay = UnityEngine.Object.FindObjectOfType(typeof(Gameplay)) as Gameplay;
			// The same parsed number sets both the platform count and the score. For example,
			// typing "25" sets 25 platforms and a score of 25, which keeps the two in step.
			gameplay.SetNumPlatforms(int.Parse(level));
			MonoSingleton<ScoreManager>.Instance.Score = int.Parse(level);
		}
	}

	/// <summary>
	/// The text is used as a zero-based index into ThemeManager.themes. It must parse as an integer
	/// and lie within the array's bounds, or the call throws before any theme change starts.
	/// </summary>
	public void OnThemeInputFieldChanged(string index)
	{
		if (!string.IsNullOrEmpty(index))
		{
			ThemeManager themeManager = UnityEngine.Object.FindObjectOfType(typeof(ThemeManager)) as ThemeManager;
			Theme theme = themeManager.themes[int.Parse(index)];
			// GoToTheme is a coroutine, so it is started on this component with a duration
			// argument of 0. Because Start destroys this object at the end of its first frame, a
			// coroutine started here stops with it.
			base.StartCoroutine(themeManager.GoToTheme(theme, 0f));
		}
	}

	/// <summary>
	/// Each call grants a fixed 100 XP through XPManager; repeated presses add up, so three presses
	/// give 300.
	/// </summary>
	public void GiveXP()
	{
		MonoSingleton<XPManager>.Instance.GiveXP(100);
	}

	/// <summary>
	/// Walks every accessor from InventoryItemThemeManager and maps its clientID to an inventory
	/// item. It then records a transaction of quantity 1 for each match. Accessors with no matching
	/// item are skipped silently. Calling the method again issues another round of transactions for
	/// the same items.
	/// </summary>
	public void UnlockAllItems()
	{
		List<InventoryItemAccessor> allAccessors = MonoSingleton<InventoryItemThemeManager>.Instance.GetAllAccessors();
		for (int i = 0; i < allAccessors.Count; i++)
		{
			// The mapping goes by clientID, but the transaction below uses the item's code, so the
			// lookup is needed to turn one identifier into the other.
			InventoryItem inventoryItemWithClientID = MonoSingleton<InventoryItemManager>.Instance.GetInventoryItemWithClientID(allAccessors[i].clientID);
			if (inventoryItemWithClientID != null)
			{
				// The grant goes through MutationHistoryManager rather than editing the inventory
				// directly, so it follows the same transaction path as other inventory changes.
				MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(inventoryItemWithClientID.code, 1);
			}
		}
	}

	/// <summary>
	/// Switches on the immediate-mode debug overlay by passing true; nothing here switches it off
	/// again.
	/// </summary>
	public void ShowDebugIMGUI()
	{
		Core.Debugging.Debugger.TurnOnImGuiDebug(true);
	}

	/// <summary>
	/// Only raises the show-rate-app event on RateAppManager. Whether a popup actually appears
	/// depends on that manager's handling.
	/// </summary>
	public void TriggerRateUsPopup()
	{
		MonoSingleton<RateAppManager>.Instance.SendShowRateAppEvent();
	}

	/// <summary>
	/// Same grant loop as UnlockAllItems, except the loop bound is Count - 1, so the last accessor
	/// in the list is left out.
	/// </summary>
	public void UnlockAllButOneItem()
	{
		List<InventoryItemAccessor> allAccessors = MonoSingleton<InventoryItemThemeManager>.Instance.GetAllAccessors();
		// With 5 accessors, indices 0 to 3 are granted and index 4 is skipped. With one accessor
		// the bound is 0, and with none it is -1, so the loop body never runs in either case.
		for (int i = 0; i < allAccessors.Count - 1; i++)
		{
			InventoryItem inventoryItemWithClientID = MonoSingleton<InventoryItemManager>.Instance.GetInventoryItemWithClientID(allAccessors[i].clientID);
			if (inventoryItemWithClientID != null)
			{
				MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(inventoryItemWithClientID.code, 1);
			}
		}
	}

	/// <summary>
	/// Requires a Gameplay object in the scene and only calls SetFTUEMouseDown(true) on it. Any
	/// effect on the outcome comes from Gameplay.
	/// </summary>
	public void GetPerfect()
	{
		Gameplay gameplay = UnityEngine.Object.FindObjectOfType(typeof(Gameplay)) as Gameplay;
		gameplay.SetFTUEMouseDown(true);
	}

	/// <summary>
	/// Event callback for EvrarioEvents.GameSettingsUpdated; it re-runs only the color and label
	/// update, not the info texts.
	/// </summary>
	private void HandleGameSettingsUpdated()
	{
		this.SetABTestColors();
	}

	/// <summary>
	/// The serialized UI references are assigned in the Inspector and are read without null checks
	/// by the methods that fill them.
	/// </summary>
	[SerializeField]
	private Image m_mainToggle;

	[SerializeField]
	private Text m_mainToggleText;

	[SerializeField]
	private Text m_versionText;

	[SerializeField]
	private Text m_playerIdText;

	[SerializeField]
	private Text m_abGroupText;

	[SerializeField]
	private Text m_debugVersionText;

	private static DebuggingGUI s_lastInstance;
}
